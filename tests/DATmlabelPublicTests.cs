using System;
using System.Data;
using Cloud.Public;
using Xunit;

namespace BRARINO.TmLabel.DataAccess.Tests
{
    public class DATmlabelPublicTests : StandInTest
    {
        private readonly DATmlabelPublic dal = new DATmlabelPublic();
        private readonly DateTime crdate = new DateTime(2026, 12, 13);

        /// <summary>
        /// Each string becomes one row of the value column; passing no strings gives an empty
        /// table.
        /// </summary>
        private static DataTable Keys(params string[] values)
        {
            DataTable table = new DataTable();
            table.Columns.Add("value");
            foreach (string value in values) { table.Rows.Add(value); }
            return table;
        }

        [Fact]
        public void MakesEmptiesAndRemakesAPersonalLabelTable()
        {
            // For u1, both create methods return tm_label_u1. The first drops any existing table
            // and copies tm_style_list's empty structure; the second creates the table only when
            // it is missing.
            Assert.Equal("tm_label_u1", dal.createUserTmTable(db, "u1"));
            Assert.Equal("tm_label_u1", dal.createUserTmTable2(db, "u1"));
            dal.clearUserTable(db, "tm_label_u1");

            Assert.Contains("IF OBJECT_ID('Cloud_Label.dbo.tm_label_u1') <> 0 DROP TABLE Cloud_Label.dbo.tm_label_u1;", Batch(0).Sql);
            Assert.Contains("SELECT TOP 0 * INTO Cloud_Label.dbo.tm_label_u1 FROM Cloud_Label.[dbo].[tm_style_list];", Batch(0).Sql);
            Assert.Contains("IF OBJECT_ID('Cloud_Label.dbo.tm_label_u1') IS NULL", Batch(1).Sql);
            Assert.DoesNotContain("DROP TABLE", Batch(1).Sql);
            Assert.Contains("TRUNCATE TABLE Cloud_Label.dbo.tm_label_u1;", Batch(2).Sql);
            // Every @@dblabel must be replaced before the batch is sent.
            Assert.All(server.Batches, batch => Assert.DoesNotContain("@@dblabel", batch.Sql));
        }

        [Fact]
        public void MakesTheUserTableWhenItIsMissing()
        {
            // A null object id means the table is missing, so it is created from tm_style_list and
            // nothing else is sent.
            Answer("_table_id", new object[] { DBNull.Value });

            dal.appyUsertableStruct(db, "tm_label_u1", true);

            Assert.Equal("SELECT OBJECT_ID('tm_label_u1') AS _table_id", Batch(0).Sql);
            Assert.Contains("SELECT TOP 0 * INTO tm_label_u1 FROM [dbo].[tm_style_list];", Batch(1).Sql);
            Assert.Equal(2, server.Batches.Count);
        }

        [Fact]
        public void EmptiesTheUserTableAndRunsEachColumnScript()
        {
            Answer("_table_id", new object[] { "5" });
            // Of the three scripts only the non-empty one appears in the third batch; the empty
            // one and the null one add nothing.
            Answer("创建字段脚本", new object[] { "ALTER TABLE tm_label_u1 ADD a int;" }, new object[] { "" }, new object[] { DBNull.Value });

            dal.appyUsertableStruct(db, "tm_label_u1", true);

            Assert.Equal("SELECT * FROM view_table_columns WHERE 表名='tm_style_list'", Batch(1).Sql);
            Assert.Equal("TRUNCATE TABLE tm_label_u1;\nALTER TABLE tm_label_u1 ADD a int;\n", Batch(2).Sql.Replace("\r", ""));
            Assert.Equal("tm_label_u1", Batch(2).Parameters["@usertable"]);
        }

        [Fact]
        public void SendsNothingMoreWhenNotClearingAndNoColumnScriptIsGiven()
        {
            Answer("_table_id", new object[] { "5" });
            Answer("创建字段脚本", new object[] { "" });

            // When not clearing and given only an empty script, no third batch is sent.
            dal.appyUsertableStruct(db, "tm_label_u1", false);

            Assert.Equal(2, server.Batches.Count);
        }

        [Fact]
        public void FillsAUserTableWithBarcodes()
        {
            DataTable keys = Keys("c1", "c2");
            dal.addBatchTable(db, "tm_label_u1", keys);
            DataTable priced = Keys("c1", "c2");
            priced.Columns.Add("s_price");
            priced.Rows[0]["s_price"] = "9.5";
            // addBatchTableback sends one insert per row and takes x_price from s_price, so rows
            // c1 and c2 give batches 1 and 2; c2 has no price set.
            dal.addBatchTableback(db, "tm_label_u1", priced);
            dal.addBatchTablerecords(db, "tm_label_u1", keys, "ann", crdate);

            Assert.StartsWith("insert into Cloud_Label.dbo.tm_label_u1(clothing_id)\nselect a.value \nfrom @table a", Batch(0).Sql.Replace("\r", ""));
            Assert.Same(keys, Batch(0).Parameters["@table"]);
            // The key list bound to batch 0 is gone by batch 1, because DbBase clears key lists
            // after each send.
            Assert.False(Batch(1).Parameters.ContainsKey("@table"));
            Assert.Equal("insert into Cloud_Label.dbo.tm_label_u1(clothing_id,x_price)\nselect @clothing_id,@x_price", Batch(1).Sql.Replace("\r", ""));
            Assert.Equal("9.5", Batch(1).Parameters["@x_price"]);
            Assert.Equal("c2", Batch(2).Parameters["@clothing_id"]);
            Assert.Equal("insert into Cloud_Label.dbo.tm_label_u1(clothing_id,cr_name,cr_date)select *,@crname,@crdate from @tablerecords;", Batch(3).Sql);
            Assert.Same(keys, Batch(3).Parameters["@tablerecords"]);
            Assert.Equal("ann", Batch(3).Parameters["@crname"]);
            Assert.Equal(crdate, Batch(3).Parameters["@crdate"]);
        }

        [Fact]
        public void RecordsWhatWasPrinted()
        {
            dal.addBatchTablerecords1(db, "tm_label_u1", Keys(), "ann", crdate);

            Assert.StartsWith("insert into Cloud_Label.dbo.tm_style_label_records(", Batch(0).Sql);
            Assert.EndsWith("@crname as cr_name,\n    @crdate as cr_date\n\t FROM Cloud_Label.dbo.tm_label_u1;", Batch(0).Sql.Replace("\r", ""));
            Assert.Equal("ann", Batch(0).Parameters["@crname"]);
            Assert.Equal(crdate, Batch(0).Parameters["@crdate"]);
        }

        [Fact]
        public void ImportsRowsByHeaderColumnsWithQuotesDoubled()
        {
            DataTable rows = Keys("c1", "O'B");
            rows.Columns.Add("x_price");
            DbObject column = new DbObject { { "value1", "clothing_id" }, { "value2", "x_price" } };

            dal.addBatchTableByColumn(db, "tm_label_u1", rows, column);
            dal.addBatchTableByColumnrecords(db, "tm_label_u1", rows, column, "ann", crdate);

            // Values are written into the statement rather than bound, with single quotes doubled,
            // so O'B becomes 'O''B' and an unset cell becomes ''.
            Assert.Equal("insert into Cloud_Label.dbo.tm_label_u1(clothing_id,x_price)\nselect 'c1','' union all\nselect 'O''B',''",
                Batch(0).Sql.Replace("\r", ""));
            // The records variant puts cr_name and cr_date first and binds them as @crname and
            // @crdate in every row.
            Assert.Equal("insert into Cloud_Label.dbo.tm_label_u1(cr_name,cr_date,clothing_id,x_price)\nselect @crname,@crdate,'c1','' union all\nselect @crname,@crdate,'O''B',''",
                Batch(1).Sql.Replace("\r", ""));
            Assert.Equal("ann", Batch(1).Parameters["@crname"]);
        }
    }
}
