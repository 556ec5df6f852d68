/*
 * Fills a per-user label table with product details, then gives each row a barcode made of its
 * clothing code and a running number. The details come from joining the clothing, style, brand
 * view, color and size tables. A shared counter table in the label database keeps the highest
 * number used per clothing item, so each run continues from where the last one stopped.
 */
using Cloud.Public;

namespace BRARINO.TmLabel.DataAccess
{
    /// <summary>
    /// 标签条码
    /// </summary>
    public class DABarCode
    {
        #region ==生成标签条码==

        /// <summary>
        /// The first statement must run before the second, because the barcode is built from the
        /// clothingid column that the first statement fills in.
        /// </summary>
        public void updateLabel(DbBase db, string usertable)
        {
            // Target table is qualified as <base database>_Label.dbo.<usertable>, so usertable
            // must exist in that label database.
            string labelTable = CloudHelper.BaseDB() + "_Label.dbo." + usertable;

            string sql;
            //更新标签
            sql = string.Format(
@"--更新条码库
UPDATE A
SET a.clothingid = b.clothingid,a.styleid = b.styleid,a.colorid = b.colorid,a.sizeid = b.sizeid,
	a.style_name = c.s_name,a.st_year = c.st_year,a.st_month = c.st_month,
	a.st_dl=c.st_dl,a.st_xl =c.st_xl,a.st_cloth=c.st_xz,a.st_type=c.st_type,
	a.st_sex = c.st_sex,a.st_pitch = c.st_pitch,a.st_patern = c.st_patern,
	a.st_bd = c.st_bd,a.st_selltype = c.st_selltype,a.st_form=c.st_form,a.st_stylist = c.st_stylist,
	a.st_price = c.st_price,a.brand_name = d.name,
	a.color_name=c1.colorname,a.size_name=s1.sizename,
	a.x_price = c.x_price,a.j_price = c.j_price,
	a.style_id = c.id,a.oldclothing = b.oldclothing,
    a.st_ages = c.st_ages,a.style_helpid = c.helpid
FROM {0} a,dbo.b_clothing b,b_style c,dbo.view_brand d,
	b_color c1,b_size s1
WHERE a.clothing_id = b.id AND b.style_id = c.id AND c.brand_id = d.id
	AND b.color_id = c1.id AND b.size_id = s1.id;", labelTable);
            // The joins are inner joins in the WHERE clause, so a row whose clothing_id has no
            // match in any one of the joined tables is left unchanged.
            db.Execute(sql);


            //生成条码
            sql = string.Format(@"WITH sub AS
(
	SELECT a.boxid,ROW_NUMBER()OVER(PARTITION BY a.clothing_id ORDER BY a.boxid) + ISNULL(b.max_number,0) AS r_num
	FROM {0} a
	LEFT JOIN " + CloudHelper.BaseDB() + @"_Label.[dbo].[tm_clothing_list] b ON a.clothing_id = b.clothing_id
	)
UPDATE a
--取4位置流水号（默认）
SET a.tmid = a.clothingid + RIGHT('00000'+LTRIM(b.r_num),4)
FROM {0} a,sub b 
WHERE a.boxid = b.boxid;

WITH sub AS
(
	SELECT a.clothing_id,ROW_NUMBER()OVER(PARTITION BY a.clothing_id ORDER BY a.boxid) + ISNULL(b.max_number,0) AS r_num
	FROM {0} a
	LEFT JOIN " + CloudHelper.BaseDB() + @"_Label.[dbo].[tm_clothing_list] b ON a.clothing_id = b.clothing_id
	)
MERGE INTO " + CloudHelper.BaseDB() + @"_Label.dbo.[tm_clothing_list] AS a
USING
(
	SELECT clothing_id,MAX(r_num) AS max_number
	FROM sub
	GROUP BY sub.clothing_id
	) b ON a.clothing_id = b.clothing_id
WHEN MATCHED THEN UPDATE SET a.max_number=b.max_number
WHEN NOT MATCHED THEN INSERT(clothing_id,max_number)
VALUES(b.clothing_id,b.max_number);", labelTable);
            // Each row's number is its ROW_NUMBER within its clothing_id, ordered by boxid, plus
            // the stored max_number (0 if there is no counter row); e.g. stored 12 and three rows
            // give 13, 14, 15, and RIGHT('00000'+'13',4) yields tmid = clothingid + "0013". The
            // MERGE then saves the MAX per clothing_id (15) so the next run starts at 16; it runs
            // after the UPDATE so both see the same old counter.
            db.Execute(sql);
        }
        #endregion
    }
}
