/*
 * Data access for label print bills made of one u_prnstylelab main row and detail rows in
 * u_prnstylelabsub, where each detail row's code holds the main id and its clothing_id points to a
 * b_clothing row (style, colour, size). Every method runs its SQL through the DbBase or DbFactory
 * it is given, and the class keeps no state between calls. Lookup methods return clothing rows
 * ready to become detail lines and summarise a bill by style, colour and size. The print path
 * first copies the main row into a named table, then pivots detail quantities into up to fifteen
 * size columns in a second named table.
 */
using System;
using System.Text;

namespace BRARINO.TmLabel.DataAccess
{
    public class DALabelByStyle
    {
        /// <summary>
        /// 新增
        /// </summary>
        public void add(Cloud.Public.DbBase db, object data)
        {
            // data goes to DbBase.Insert unchanged, so nothing here fills in an id or default
            // values.
            db.Insert("u_prnstylelab", data);
        }
        /// <summary>
        /// 修改
        /// </summary>
        public void edit(Cloud.Public.DbBase db, object data, string id)
        {
            // Only the main row is updated, and detail rows stay linked because their code column
            // still holds the same id.
            db.Update("u_prnstylelab", data, new { id = id });
        }
        /// <summary>
        /// 删除
        /// </summary>
        public void del(Cloud.Public.DbBase db, string id)
        {
            // Detail rows are matched on code, not id, because code holds the main id. The two
            // deletes run one after the other, and nothing in this method groups them together.
            db.Delete("u_prnstylelab", new { id = id });
            db.Delete("u_prnstylelabsub", new { code = id });
        }
        public void delclothing(Cloud.Public.DbBase db, string id)
        {
            // This removes a row from the b_clothing master table, not from the label bill tables.
            db.Delete("b_clothing", new { id = id });
        }

        /// <summary>
        /// 结果查询
        /// </summary>
        public Cloud.Public.Entity.DbPageTable pageQuery(Cloud.Public.DbBase db, Cloud.Public.Entity.DbPageTable pt, Cloud.Public.CloudParamEntity p)
        {
            StringBuilder sb = new StringBuilder();
            // The two filter values are days. The suffixes below turn the first into the start of
            // that day and the second into just before its midnight, so both end days are
            // included.
            sb.AppendLine("SELECT * FROM dbo.u_prnstylelab where cr_date between @filter_begdate and @filter_enddate");
            pt.Sql = sb.ToString();
            // This ordering puts the newest rows first and breaks ties on equal cr_date by code.
            pt.PrimaryKey = "cr_date desc,code";
            return db.PageQuery(pt, new
            {
                filter_begdate = p.Get("filter_begdate").Value + " 00:00:00.001",
                filter_enddate = p.Get("filter_enddate").Value + " 23:59:59.997"
            });
        }
        /// <summary>
        /// 查询单据信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public Cloud.Public.DbObject getBill(Cloud.Public.DbBase db, string id)
        {
            // Only id and chk_sure are read, so any other column a caller looks for is absent from
            // the returned object.
            return db.Single("select id,chk_sure from u_prnstylelab where id=@id", new { id = id });
        }
        /// <summary>
        /// 查询服装条码单列
        /// </summary>
        public Cloud.Public.DbArray getclothing(Cloud.Public.DbBase db, string nums, string style_id, string color_id, string sizeid)
        {
            // The requested quantity is echoed back as a constant nums column. Each clothing row
            // then carries the clothing_id and nums pair that detail rows use.
            return db.Query(@"SELECT id AS clothing_id,
       style_id,
       color_id,
       size_id,
	   @nums AS nums
FROM b_clothing
WHERE style_id = @style_id AND color_id = @color_id AND sizeid=@sizeid", new { nums = nums, style_id = style_id, color_id = color_id, sizeid = sizeid });
        }
        public Cloud.Public.DbArray getbatchclothing(Cloud.Public.DbBase db, string nums, string style_id, string color_id, string sizeid, string type)
        {
            string sql = "";
            // "所有" selects every clothing row of the style whose colour entry in b_stylesubc and
            // size entry in b_stylesubs both have states=1. "行" selects one colour across all
            // sizes, and "列" selects one size across all colours.
            if (type == "所有")
            {
                sql = @"
SELECT a.id AS clothing_id,
       a.style_id,
       a.color_id,
       a.size_id,
	   @nums AS nums
FROM b_clothing a 
INNER JOIN b_stylesubc b ON a.style_id=b.style_id AND a.color_id=b.color_id
INNER JOIN b_stylesubs c ON a.style_id=c.style_id AND a.size_id=c.size_id
WHERE a.style_id = @style_id and b.states=1 AND c.states=1";
            }
            if (type == "行")
            {
                sql = @"SELECT id AS clothing_id,
       style_id,
       color_id,
       size_id,
	   @nums AS nums
FROM b_clothing
WHERE style_id = @style_id AND color_id = @color_id";
            }
            if (type == "列")
            {
                sql = @"SELECT id AS clothing_id,
       style_id,
       color_id,
       size_id,
	   @nums AS nums
FROM b_clothing
WHERE style_id = @style_id AND sizeid=@sizeid";
            }
            // When type matches none of the three values, sql stays an empty string when it
            // reaches Query. All four parameters are bound whichever query was chosen.
            return db.Query(sql, new { nums = nums, style_id = style_id, color_id = color_id, sizeid = sizeid });
        }
        /// <summary>
        /// 主表行列数和数量
        /// </summary>
        public Cloud.Public.DbArray getPrnstylelab(Cloud.Public.DbBase db, string code)
        {
            // The CTE gives one row per style on the bill with its summed quantity, and the outer
            // select counts those rows. For example, two styles with 3 and 5 pieces give zcount 2
            // and znums 8. An empty bill gives zcount 0 and a NULL znums.
            return db.Query(@"WITH sub AS (
SELECT d.id as style_id,d.styleid,d.s_name,d.j_price,d.x_price,SUM(a.nums) AS nums 
FROM  u_prnstylelabsub a,u_prnstylelab b,dbo.b_clothing c,dbo.b_style d
WHERE a.code=@code
AND a.code=b.id AND a.clothing_id=c.id AND c.style_id=d.id
GROUP BY a.code,d.id,d.styleid,d.s_name,d.j_price,d.x_price
)
SELECT COUNT(*) AS zcount,SUM(nums) AS znums FROM sub", new { code = code });
        }
        /// <summary>
        /// 查询条码子表
        /// </summary>
        public Cloud.Public.DbArray GetsubList(Cloud.Public.DbBase db, string code)
        {
            // The join to u_prnstylelab means detail rows only show up when their main row exists.
            // Quantities are summed over every colour and size of each style.
            string sql = @"SELECT d.id as style_id,d.styleid,d.s_name,d.j_price,d.x_price,SUM(a.nums) AS nums FROM  u_prnstylelabsub a,u_prnstylelab b,dbo.b_clothing c,dbo.b_style d
WHERE a.code=@code
AND a.code=b.id AND a.clothing_id=c.id AND c.style_id=d.id
GROUP BY d.id,d.styleid,d.s_name,d.j_price,d.x_price
";
            return db.Query(sql, new { code = code });
        }
        /// <summary>
        /// 根据style_id查询款式明细
        /// </summary>
        public Cloud.Public.DbArray Getstyle(Cloud.Public.DbBase db, string code)
        {
            // This returns a row shaped like GetsubList rows with nums 0, so a style can be added
            // to the list. The inner join to b_clothing means a style with no clothing rows
            // returns nothing, and GROUP BY folds its many clothing rows into one.
            string sql = @"SELECT b.id as style_id,b.styleid,b.s_name,b.j_price,b.x_price,0 AS nums FROM dbo.b_clothing a,dbo.b_style b
WHERE b.id=@code
AND a.style_id=b.id
GROUP BY b.id,b.styleid,b.s_name,b.j_price,b.x_price
";
            return db.Query(sql, new { code = code });
        }

        /// <summary>
        /// 删除一个款式
        /// </summary>
        public Cloud.Public.DbArray Delstyle(Cloud.Public.DbBase db, string code, string style_id)
        {
            // Only this bill's detail lines for the given style are removed, and other styles on
            // the same bill are left in place.
            string sql = @"DELETE u_prnstylelabsub WHERE code=@code AND clothing_id IN (
SELECT id FROM dbo.b_clothing WHERE style_id=@style_id)
";
            return db.Query(sql, new { code = code, style_id = style_id });
        }
        /// <summary>
        /// 查询颜色
        /// </summary>
        public System.Data.DataTable GetColor(Cloud.Public.DbBase db, string style_id, string code)
        {
            // ROW_NUMBER runs over the whole result, so every row gets its own number in size
            // display order. The same size in two colours therefore gets two different showorder
            // values.
            return db.QueryTable(@"SELECT c.color_id,e.colorid,e.colorname,d.sizeid,d.sizename,a.nums AS snum
,ROW_NUMBER()OVER(ORDER BY d.showorder,d.sizeid) AS showorder
FROM  u_prnstylelabsub a,dbo.b_clothing c,dbo.b_size d,dbo.b_color e
WHERE c.style_id=@style_id  AND a.code=@code
AND a.clothing_id=c.id AND c.size_id=d.id  AND c.color_id=e.id", new
            {
                style_id = style_id,
                code = code
            });
        }
        /// <summary>
        /// 查询尺码
        /// </summary>
        public System.Data.DataTable GetSize(Cloud.Public.DbBase db, string style_id)
        {
            // No bill code is applied here, so rows come from the detail lines of every bill that
            // holds the style.
            return db.QueryTable(@"SELECT d.sizeid,d.sizename,a.nums AS snum
,ROW_NUMBER()OVER(ORDER BY d.showorder,d.sizeid) AS showorder
FROM  u_prnstylelabsub a,dbo.b_clothing c,dbo.b_size d
WHERE c.style_id=@style_id
AND a.clothing_id=c.id AND c.size_id=d.id;", new
            {
                style_id = style_id
            });
        }

        /// <summary>
        /// 查询尺码
        /// </summary>
        public Cloud.Public.DbObject Sizes(Cloud.Public.DbBase db, Cloud.Public.CloudParamEntity param, string id)
        {
            Cloud.Public.Entity.SqlBuilderEntity builder = new Cloud.Public.Entity.SqlBuilderEntity(db);
            Cloud.Public.DbObject obj = Cloud.Public.JsonHelper.JsonToDbObject(param.Data);
            // TOP 30 caps the size list, and only sizes marked active for the style (states=1) are
            // included.
            builder.Append(@"
SELECT TOP 30 a.size_id,b.sizeid,b.sizename,
	ROW_NUMBER()OVER(ORDER BY b.showorder,b.sizeid) AS showorder
FROM dbo.b_stylesubs a,dbo.b_size b
WHERE a.size_id=b.id and a.style_id=@id and a.states=1;");

            var sizelist = builder.Query(new { id = id });
            StringBuilder sizeCreateSql = new StringBuilder();
            StringBuilder sizeSelectSql = new StringBuilder();
            StringBuilder sizePivotSql = new StringBuilder();

            // Each size id is lowercased and bracketed. For example, sizes S and M give ", [s]
            // int, [m] int" for both create and select and " [s], [m]," for pivot.
            foreach (Cloud.Public.DbObject size in sizelist)
            {
                sizeCreateSql.Append($", [{size.GetString("sizeid").ToLower()}] int");
                sizeSelectSql.Append($", [{size.GetString("sizeid").ToLower()}] int");
                sizePivotSql.Append($" [{size.GetString("sizeid").ToLower()}],");
            }
            return new Cloud.Public.DbObject
            {
                {  "sb_createz",sizeCreateSql.ToString()},
                {  "sb_selectz",sizeSelectSql.ToString()},
                {  "sb_pivot",sizePivotSql.Length > 0 ? sizePivotSql.ToString().Substring(0,sizePivotSql.ToString().Length-1) : ""},
                {"list",sizelist }
            };
        }
        /// <summary>
        /// 查询标签字表
        /// </summary>
        public Cloud.Public.DbArray queryPrnstylelabSub(Cloud.Public.DbFactory db, string code)
        {
            return db.Query("select * from u_prnstylelabsub where code = @code", new { code = code });
        }
        /// <summary>
        /// 查询款式标签明细
        /// </summary>
        public Cloud.Public.DbArray querylabeldetail(Cloud.Public.DbFactory db, string temptable)
        {
            // A table name cannot be bound as a parameter, so temptable is placed directly into
            // the SQL text.
            return db.Query($"select * from {temptable}");
        }
        /// <summary>
        /// 查询款式标签明细
        /// </summary>
        public Cloud.Public.DbArray GetprnstylelabsubTable(Cloud.Public.DbBase db, Cloud.Public.CloudParamEntity p, string data)
        {
            StringBuilder sql = new StringBuilder();
            // With no ids given, every style that passes the EXISTS condition built by p.GetStyle
            // is returned with nums 0.
            if (data == "")
            {
                sql.AppendFormat(@"SELECT b.id as style_id,b.styleid,b.s_name,b.j_price,b.x_price,0 AS nums FROM dbo.b_clothing a,dbo.b_style b
WHERE a.style_id=b.id AND exists({0})
GROUP BY b.id,b.styleid,b.s_name,b.j_price,b.x_price;",p.GetStyle(1,"b.id"));
            }
            else
            {
                // Spaces and single quotes are stripped from each item, so "'5', '7'" becomes
                // "5,7".
                string ids = string.Join(",", Array.ConvertAll(data.Split(','), s => s.Trim().Trim('\'').Trim()));
                // Both sides are wrapped in commas so that only whole ids match. With data "5,7",
                // style 5 is found and left out, while style 57 does not match ",57," and is kept.
                sql.AppendFormat(@"SELECT b.id as style_id,b.styleid,b.s_name,b.j_price,b.x_price,0 AS nums FROM dbo.b_clothing a,dbo.b_style b
WHERE a.style_id=b.id AND CHARINDEX(',' + CAST(b.id AS NVARCHAR(100)) + ',', ',' + @data + ',') = 0  AND exists({0})
GROUP BY b.id,b.styleid,b.s_name,b.j_price,b.x_price;", p.GetStyle(1, "b.id"));
                return db.Query(sql.ToString(), new { data = ids });
            }

            return db.Query(sql.ToString());
        }



        private string GetPrintSellMainSql(string company)
        {
            // The {0} placeholder takes the target table name, and SELECT INTO creates that table,
            // so it must not already exist.
            return @"SELECT  * 
INTO {0}
FROM    dbo.u_prnstylelab
where id=@id";
        }

        private string GetPrintSellSubSql()
        {
            // #TempSize numbers the sizes used on this bill from 1 in showorder via IDENTITY.
            // #Temp1 then gives each non-zero detail line readable style and colour fields plus
            // its size's KeyID, using 11 when no size match is found.
            return @"IF OBJECT_ID('tempdb..#TempSize')<>0 DROP TABLE #TempSize;	   
IF OBJECT_ID('tempdb..#Temp1')<>0 DROP TABLE #Temp1;	
IF OBJECT_ID('tempdb..#Temp2')<>0 DROP TABLE #Temp2;	    
DECLARE @BillID VARCHAR(50)
SELECT @BillID=@id
SELECT IDENTITY(INT, 1, 1) AS KeyID, sub.sizeid, sub.sizename
INTO #TempSize
FROM b_size AS sub
INNER JOIN
(
	SELECT b.size_id
	FROM dbo.u_prnstylelabsub AS a
    INNER JOIN dbo.b_clothing b ON a.clothing_id=b.id
	WHERE a.code = @BillID
	GROUP BY b.size_id
) AS b ON sub.id =  b.size_id
ORDER BY sub.showorder

SELECT  b.styleid AS 款式编号,
        b.s_name AS 款式名称,
        b.helpid AS 助记码,
        b.style_label AS 款式说明,
        c.colorid AS 颜色编号,
        c.colorname AS 颜色名称,
        '[' + c.colorid + '] '+c.colorname AS 颜色,
        d.sizeid AS 尺码,
        a.nums AS 数量,  
        CASE WHEN e.KeyID IS NOT NULL THEN e.KeyID ELSE 11 END AS KeyID
INTO #Temp1
FROM    dbo.u_prnstylelabsub a
        LEFT JOIN b_clothing f on a.clothing_id=f.id
        LEFT JOIN dbo.b_style b ON f.style_id = b.id
        LEFT JOIN dbo.b_color c ON f.color_id = c.id
        LEFT JOIN dbo.b_size d ON f.size_id = d.id
        LEFT JOIN dbo.#TempSize AS e ON e.sizeid = d.sizeid
WHERE ISNULL(a.nums,0)!=0 AND a.code=@BillID"
            ;
        }

        public void GetPrintSellFifteenSizeTable(Cloud.Public.DbBase db, string main_table, string sub_table, string id, string company)
        {
            // The main row copy has to be formatted and run on its own, because its SQL uses a
            // separate {0} table name.
            string sql = GetPrintSellMainSql(company);
            db.Execute(string.Format(sql, main_table), new { id = id });
            //十五码
            sql = GetPrintSellSubSql();
            // Columns 尺码1 to 尺码15 hold the size names for KeyID 1 to 15, and size1 to size14 sum
            // quantities per KeyID. size15 is the total minus KeyIDs 1 to 14, so it also takes any
            // KeyID above 15. For example, KeyID 3 with 2, 15 with 1 and 17 with 4 gives size3 2,
            // size15 5 and 小计 7.
            sql += @"
SELECT A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=1) AS 尺码1,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=2) AS 尺码2,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=3) AS 尺码3,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=4) AS 尺码4,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=5) AS 尺码5,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=6) AS 尺码6,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=7) AS 尺码7,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=8) AS 尺码8,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=9) AS 尺码9,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=10) AS 尺码10,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=11) AS 尺码11,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=12) AS 尺码12,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=13) AS 尺码13,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=14) AS 尺码14,
(SELECT MAX(sizename) FROM #TempSize WHERE KeyID=15) AS 尺码15,
SUM(CASE WHEN KeyID = 1 THEN A.数量 ELSE null END) AS size1,
SUM(CASE WHEN KeyID = 2 THEN A.数量 ELSE null END) AS size2,
SUM(CASE WHEN KeyID = 3 THEN A.数量 ELSE null END) AS size3,
SUM(CASE WHEN KeyID = 4 THEN A.数量 ELSE null END) AS size4,
SUM(CASE WHEN KeyID = 5 THEN A.数量 ELSE null END) AS size5,
SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE null END) AS size6,
SUM(CASE WHEN KeyID = 7 THEN A.数量 ELSE null END) AS size7,
SUM(CASE WHEN KeyID = 8 THEN A.数量 ELSE null END) AS size8,
SUM(CASE WHEN KeyID = 9 THEN A.数量 ELSE null END) AS size9,
SUM(CASE WHEN KeyID = 10 THEN A.数量 ELSE null END) AS size10,
SUM(CASE WHEN KeyID = 11 THEN A.数量 ELSE null END) AS size11,
SUM(CASE WHEN KeyID = 12 THEN A.数量 ELSE null END) AS size12,
SUM(CASE WHEN KeyID = 13 THEN A.数量 ELSE null END) AS size13,
SUM(CASE WHEN KeyID = 14 THEN A.数量 ELSE null END) AS size14,
SUM(A.数量)
-SUM(CASE WHEN KeyID = 1 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 2 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 3 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 4 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 5 THEN A.数量 ELSE 0 END)
-SUM(CASE WHEN KeyID = 6 THEN A.数量 ELSE 0 END) 
-SUM(CASE WHEN KeyID = 7 THEN A.数量 ELSE 0 END) 
-SUM(CASE WHEN KeyID = 8 THEN A.数量 ELSE 0 END) 
-SUM(CASE WHEN KeyID = 9 THEN A.数量 ELSE 0 END) 
-SUM(CASE WHEN KeyID = 10 THEN A.数量 ELSE 0 END) 
-SUM(CASE WHEN KeyID = 11 THEN A.数量 ELSE 0 END) 
-SUM(CASE WHEN KeyID = 12 THEN A.数量 ELSE 0 END) 
-SUM(CASE WHEN KeyID = 13 THEN A.数量 ELSE 0 END) 
-SUM(CASE WHEN KeyID = 14 THEN A.数量 ELSE 0 END) AS size15,
        SUM(A.数量) AS 小计
INTO {0}
FROM #Temp1 AS A
GROUP BY A.款式编号,A.款式名称,A.助记码,A.款式说明,A.颜色编号,A.颜色名称,A.颜色
ORDER BY A.款式编号";

            // The detail pivot is written into sub_table through the final INTO {0}, and the bill
            // id is bound to @id as in the main-row copy.
            db.Execute(string.Format(sql, sub_table), new { id = id });
        }

    }
}
