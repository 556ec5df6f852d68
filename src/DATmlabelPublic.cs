/*
 * Creates, empties and fills per-user label work tables in the label database. Each table is a
 * copy of tm_style_list's columns, with a primary key and a clustered index on boxid added. The
 * insert methods load rows from a DataTable in several ways: as a table parameter, one
 * parameterised row at a time, or as generated SELECT ... UNION ALL text whose column names come
 * from a DbObject. The "records" variants also stamp a creator name and date on each row.
 * Statements built with SqlBuilderEntity reach the label database through the @@dblabel token,
 * while the others spell it out as BaseDB() + "_Label".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;

namespace BRARINO.TmLabel.DataAccess
{
    public class DATmlabelPublic
    {
        #region ==创建个人标签表==
        /// <summary>
        /// Drops any table of the same name and rebuilds it empty, so earlier rows are lost; SELECT
        /// TOP 0 INTO copies only the columns, which is why the key and index are added separately.
        /// For example, userid "u1" gives "tm_label_u1".
        /// </summary>
        public string createUserTmTable(DbFactory db, string userid)
        {
            string tablename = "tm_label_" + userid;

            SqlBuilderEntity sbl = new SqlBuilderEntity(db);
            sbl.AppendFormat(@"--删除用户表
IF OBJECT_ID('@@dblabel.dbo.{0}') <> 0 DROP TABLE @@dblabel.dbo.{0};
--生成用户表
SELECT TOP 0 * INTO @@dblabel.dbo.{0} FROM @@dblabel.[dbo].[tm_style_list];
ALTER TABLE @@dblabel.dbo.{0} ADD  CONSTRAINT [PK_{0}] PRIMARY KEY NONCLUSTERED([boxid] ASC);
CREATE CLUSTERED INDEX [IX_{0}_n1] ON @@dblabel.dbo.{0}([boxid] ASC);
TRUNCATE TABLE @@dblabel.dbo.{0};",tablename);
            sbl.Execute();

            return tablename ;
        }

        /// <summary>
        /// The name is used unqualified, so the table is created in db's current database rather
        /// than the label database.
        /// </summary>
        private void createUserTmLabelTable(DbFactory db,string tablename)
        {
            string sql = string.Format(@"
SELECT TOP 0 * INTO {0} FROM [dbo].[tm_style_list];
ALTER TABLE {0} ADD CONSTRAINT[PK_{0}] PRIMARY KEY NONCLUSTERED([boxid] ASC);
CREATE CLUSTERED INDEX[IX_{0}_n1] ON {0} ([boxid] ASC);", tablename);
            db.Execute(sql);
        }
        #endregion

        #region=====================LabelNetFrame（已用）==================

        
        /// <summary>
        /// Unlike createUserTmTable, an existing table is kept together with its rows; the table is
        /// created only when OBJECT_ID returns NULL.
        /// </summary>
        public string createUserTmTable2(DbFactory db, string userid)
        {
            string tablename = "tm_label_" + userid;

            SqlBuilderEntity sbl = new SqlBuilderEntity(db);
            sbl.AppendFormat(@"--删除用户表
IF OBJECT_ID('@@dblabel.dbo.{0}') IS NULL
BEGIN
    --生成用户表
    SELECT TOP 0 * INTO @@dblabel.dbo.{0} FROM @@dblabel.[dbo].[tm_style_list];
    ALTER TABLE @@dblabel.dbo.{0} ADD  CONSTRAINT [PK_{0}] PRIMARY KEY NONCLUSTERED([boxid] ASC);
    CREATE CLUSTERED INDEX [IX_{0}_n1] ON @@dblabel.dbo.{0}([boxid] ASC);
END;", tablename);
            sbl.Execute();

            return tablename;
        }

        //私有临时表（清空私有表）
        public void clearUserTable(DbFactory db, string usertable)
        {
            // For a missing table, OBJECT_ID is NULL and NULL <> 0 is not true, so nothing is
            // truncated and no error is raised.
            SqlBuilderEntity sbl = new SqlBuilderEntity(db);
            sbl.AppendFormat(@"--删除用户表
IF OBJECT_ID('@@dblabel.dbo.{0}') <> 0
BEGIN
    TRUNCATE TABLE @@dblabel.dbo.{0};
END;", usertable);
            sbl.Execute();
        }

        //创建并清空用户表
        public void appyUsertableStruct(DbFactory db, string usertable, bool cleardata)
        {
            string sql;
            sql = string.Format("SELECT OBJECT_ID('{0}') AS _table_id", usertable);
            DbObject tableInfo = db.QueryItem(sql);

            // A result of 0 leads to creating the table; otherwise the table is optionally
            // truncated and the column scripts are run on it.
            if (tableInfo.GetInt32("_table_id") == 0)
            {
                createUserTmLabelTable(db, usertable);
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                if (cleardata)
                { sb.AppendLine(string.Format("TRUNCATE TABLE {0};", usertable)); }

                //修改字段结构
                DbArray columnScripts = db.Query( //创建字段
                       @"SELECT * FROM view_table_columns WHERE 表名='tm_style_list'");
                // Each row of the view for tm_style_list may carry a column-creation script, and
                // only the non-empty ones are collected.
                foreach (DbObject row in columnScripts)
                {
                    if (row.GetString("创建字段脚本") != "") { sb.AppendLine(row.GetString("创建字段脚本")); }
                }

                // The scripts run with usertable passed as a parameter, so they can name the
                // target through it; if cleardata is false and there are no scripts, nothing is
                // executed.
                if (sb.Length > 0) { db.Execute(sb.ToString(), new { usertable = usertable }); }
            }
        }
        #endregion =====
        #region =====================

        public void addBatchTable(DbFactory db, string usertable, DataTable dt)
        {
            string sql;
            // Only clothing_id is inserted, one row per value in @table; the left joins exist only
            // to order the inserts by style code, color code, size show order and size id, and
            // they keep values that have no clothing match.
            sql = string .Format(@"insert into {0}(clothing_id)
select a.value 
from @table a 
left join b_clothing b on a.value = b.id
left join b_style c on b.style_id = c.id
left join b_color d on b.color_id = d.id
left join b_size e on b.size_id = e.id
order by c.styleid,d.colorid,e.showorder,e.sizeid;", CloudHelper.BaseDB() + "_Label.dbo." + usertable);
            db.AddParameterKeyList("@table", dt);
            db.Execute(sql);
        }


        public void addBatchTableback(DbFactory db, string usertable, DataTable dt)
        {
            // dt must have columns "value" and "s_price"; each row is a separate INSERT round
            // trip.
            foreach(DataRow dr in dt.Rows)
            {
                string sql;
                sql = string.Format(@"insert into {0}(clothing_id,x_price)
select @clothing_id,@x_price", CloudHelper.BaseDB() + "_Label.dbo." + usertable);
                db.Execute(sql, new { clothing_id = dr["value"], x_price = dr["s_price"] });
            }
        }

        public void addBatchTablerecords(DbFactory db, string usertable, DataTable dt,string crname,DateTime crdate)
        {
            string sql;
            // SELECT * from @tablerecords must yield exactly one column, because the target lists
            // clothing_id followed by the two stamped values.
            sql = string.Format(@"insert into {0}(clothing_id,cr_name,cr_date)select *,@crname,@crdate from @tablerecords;", CloudHelper.BaseDB() + "_Label.dbo." + usertable);
            db.AddParameterKeyList("@tablerecords", dt);
            db.Execute(sql,new { crname = crname, crdate = crdate });
        }
        public void addBatchTablerecords1(DbFactory db, string usertable, DataTable dt, string crname, DateTime crdate)
        {
            string recordsTable= CloudHelper.BaseDB() + "_Label.dbo.tm_style_label_records";
            string labelTable= CloudHelper.BaseDB() + "_Label.dbo." + usertable;
            string sql;
            // Copies every row of the user label table into tm_style_label_records, with cr_name
            // and cr_date taken from the parameters. The two column lists are matched by position,
            // so any column added to one list must be added to the other at the same place.
            sql = string.Format(
@"insert into {0}(
    tmid,
    clothing_id,
    cz_id,
    clothingid,
    oldclothing,
    styleid,
    style_helpid,
    colorid,
    sizeid,
    style_id,
    style_name,
    color_name,
    size_name,
    j_price,
    x_price,
    brand_name,
    st_year,
    st_month,
    st_dl,
    st_xl,
    st_cloth,
    st_xz,
    st_type,
    st_sex,
    st_pitch,
    st_patern,
    st_bd,
    st_selltype,
    st_form,
    st_stylist,
    st_price,
    st_ages,
    label_1,
    label_2,
    label_3,
    label_4,
    label_5,
    label_6,
    label_7,
    label_8,
    label_9,
    label_10,
    label_11,
    label_12,
    label_13,
    label_14,
    label_15,
    label_16,
    label_17,
    label_18,
    label_19,
    label_20,
    label_21,
    label_22,
    label_23,
    label_24,
    label_25,
    label_26,
    label_27,
    label_28,
    label_29,
    label_30,
    label_31,
    label_32,
    label_33,
    label_34,
    label_35,
    label_36,
    label_37,
    label_38,
    label_39,
    label_40,
    label_41,
    label_42,
    label_43,
    label_44,
    label_45,
    label_46,
    label_47,
    label_48,
    label_49,
    label_50,
    st_material,
    cr_name,
    cr_date
)SELECT 
    tmid,
    clothing_id,
    cz_id,
    clothingid,
    oldclothing,
    styleid,
    style_helpid,
    colorid,
    sizeid,
    style_id,
    style_name,
    color_name,
    size_name,
    j_price,
    x_price,
    brand_name,
    st_year,
    st_month,
    st_dl,
    st_xl,
    st_cloth,
    st_xz,
    st_type,
    st_sex,
    st_pitch,
    st_patern,
    st_bd,
    st_selltype,
    st_form,
    st_stylist,
    st_price,
    st_ages,
    label_1,
    label_2,
    label_3,
    label_4,
    label_5,
    label_6,
    label_7,
    label_8,
    label_9,
    label_10,
    label_11,
    label_12,
    label_13,
    label_14,
    label_15,
    label_16,
    label_17,
    label_18,
    label_19,
    label_20,
    label_21,
    label_22,
    label_23,
    label_24,
    label_25,
    label_26,
    label_27,
    label_28,
    label_29,
    label_30,
    label_31,
    label_32,
    label_33,
    label_34,
    label_35,
    label_36,
    label_37,
    label_38,
    label_39,
    label_40,
    label_41,
    label_42,
    label_43,
    label_44,
    label_45,
    label_46,
    label_47,
    label_48,
    label_49,
    label_50,
    st_material,
    @crname as cr_name,
    @crdate as cr_date
	 FROM {1};", recordsTable, labelTable);
            db.Execute(sql, new { crname = crname, crdate = crdate });
        }
        /// <summary>
        /// 通过表头字段把DataTable插入到数据库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="usertable"></param>
        /// <param name="dt"></param>
        /// <param name="column"></param>
        public void addBatchTableByColumn(DbFactory db, string usertable, DataTable dt, DbObject column)
        {
            string columns = "";
            // Column names are read from keys value1 through valueN, where N is column.Count, and
            // the i-th name pairs with DataTable column i-1 by position; e.g.
            // value1="clothing_id", value2="x_price" gives "clothing_id,x_price".
            for (int i = 1; i <= column.Count; i++)
            {
                columns += column.GetString("value" + i) + ",";
            }
            // When column.Count is 0, LastIndexOf returns -1 and Remove throws.
            columns = columns.Remove(columns.LastIndexOf(","), 1);
            StringBuilder sb=new StringBuilder ();
            sb.AppendLine("insert into " + CloudHelper.BaseDB()  + "_Label.dbo." + usertable + "(" + columns + ")");
            //遍历datatable所有行
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string rows = "";
                //遍历所有行所有列，拼接字符串
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    // Every value is sent as a quoted string literal with its single quotes
                    // doubled (O'Neil becomes 'O''Neil'), leaving the type conversion to SQL
                    // Server; DBNull becomes ''.
                    rows += "'" + Convert.ToString(dt.Rows[i][j]).Replace("'", "''") + "',";
                }
                rows = rows.Remove(rows.LastIndexOf(","), 1);
                rows = "select " + rows + " union all";
                sb.AppendLine(rows);
            }
            //没有行时不插入
            if (dt.Rows.Count == 0) return;
            //去掉最后一个union all
            string sql = sb.ToString().Substring(0,sb.ToString().Length -11);
            db.Execute(sql);
        }

        public void addBatchTableByColumnrecords(DbFactory db, string usertable, DataTable dt,DbObject column, string crname, DateTime crdate)
        {
            string columns = "";
            for (int i = 1; i <= column.Count; i++)
            {
                columns += column.GetString("value" + i) + ",";
            }
            columns = columns.Remove(columns.LastIndexOf(","), 1);
            StringBuilder sb = new StringBuilder();
            // Same as addBatchTableByColumn, except that cr_name and cr_date come first and each
            // SELECT row starts with the @crname and @crdate parameters.
            sb.AppendLine("insert into " + CloudHelper.BaseDB()  + "_Label.dbo." + usertable + "(cr_name,cr_date," + columns + ")");
            //遍历datatable所有行
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string rows = "";
                //遍历所有行所有列，拼接字符串
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    rows += "'" + Convert.ToString(dt.Rows[i][j]).Replace("'", "''") + "',";
                }
                rows = rows.Remove(rows.LastIndexOf(","), 1);
                rows = "select @crname,@crdate," + rows + " union all";
                sb.AppendLine(rows);
            }
            //没有行时不插入
            if (dt.Rows.Count == 0) return;
            //去掉最后一个union all
            string sql = sb.ToString().Substring(0, sb.ToString().Length - 11);
            db.Execute(sql, new { crname = crname, crdate = crdate });
        }
        #endregion
    }
}
