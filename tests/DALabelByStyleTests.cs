using System.Linq;
using Cloud.Public;
using Cloud.Public.Entity;
using Xunit;

namespace BRARINO.TmLabel.DataAccess.Tests
{
    public class DALabelByStyleTests : StandInTest
    {
        /// <summary>
        /// One instance serves each test, and xUnit builds a fresh test class per test, so the
        /// server and its batches also start empty every time.
        /// </summary>
        private readonly DALabelByStyle dal = new DALabelByStyle();

        [Fact]
        public void KeepsAJobAndDeletesItWithItsLines()
        {
            dal.add(db, new { id = "7", code = "P01" });
            dal.edit(db, new { code = "P02" }, "7");
            dal.del(db, "7");

            // Deleting a job takes two batches: the header by id, then its lines by code, and both
            // are given the same id value.
            Assert.Equal(new[]
            {
                "INSERT INTO u_prnstylelab(id,code) VALUES(@id,@code)",
                "UPDATE u_prnstylelab SET code=@code WHERE id=@where_id",
                "DELETE FROM u_prnstylelab WHERE id=@where_id",
                "DELETE FROM u_prnstylelabsub WHERE code=@where_code"
            }, server.Batches.Select(batch => batch.Sql));
            Assert.Equal("P01", Batch(0).Parameters["@code"]);
            Assert.Equal("P02", Batch(1).Parameters["@code"]);
            Assert.Equal("7", Batch(1).Parameters["@where_id"]);
            Assert.Equal("7", Batch(3).Parameters["@where_code"]);
        }

        [Fact]
        public void DeletesABarcodeById()
        {
            dal.delclothing(db, "c9");

            Assert.Equal("DELETE FROM b_clothing WHERE id=@where_id", Batch(0).Sql);
            Assert.Equal("c9", Batch(0).Parameters["@where_id"]);
        }

        [Fact]
        public void PagesJobsByDayBoundsNewestFirst()
        {
            CloudParamEntity p = new CloudParamEntity();
            p.Values["filter_begdate"] = "2026-01-02";
            p.Values["filter_enddate"] = "2026-01-03";
            Answer("total", new object[] { 3 });
            Answer("id", new object[] { "8" });

            // Page 2 of size 2 gives page_offset (2-1)*2 = 2. The first queued table answers the
            // count batch and the second supplies the page rows.
            DbPageTable pt = dal.pageQuery(db, new DbPageTable { PageIndex = 2, PageSize = 2 }, p);

            Assert.StartsWith("SELECT COUNT(*) AS total FROM (SELECT * FROM dbo.u_prnstylelab where cr_date between @filter_begdate and @filter_enddate", Batch(0).Sql);
            Assert.Contains("ORDER BY cr_date desc,code OFFSET @page_offset ROWS FETCH NEXT @page_size ROWS ONLY", Batch(1).Sql);
            // Both batches must carry the widened day bounds. The start moves to 00:00:00.001 and
            // the end to 23:59:59.997, so the whole last day is covered.
            foreach (var batch in server.Batches)
            {
                Assert.Equal("2026-01-02 00:00:00.001", batch.Parameters["@filter_begdate"]);
                Assert.Equal("2026-01-03 23:59:59.997", batch.Parameters["@filter_enddate"]);
            }
            Assert.Equal(2, Batch(1).Parameters["@page_offset"]);
            Assert.Equal(3, pt.Total);
            Assert.Equal("8", Assert.Single(pt.Rows).GetString("id"));
        }

        [Fact]
        public void GetsAJobsStateOrNull()
        {
            // Only one table is queued, so the second getBill reads an empty answer and must
            // return null rather than an empty object.
            Answer("id,chk_sure", new object[] { "7", "1" });

            Assert.Equal("1", dal.getBill(db, "7").GetString("chk_sure"));
            Assert.Equal("select id,chk_sure from u_prnstylelab where id=@id", Batch(0).Sql);
            Assert.Equal("7", Batch(0).Parameters["@id"]);
            Assert.Null(dal.getBill(db, "8"));
        }

        [Fact]
        public void GetsTheBarcodesOfOneStyleColourAndSize()
        {
            Answer("clothing_id,style_id,color_id,size_id,nums", new object[] { "c1", "s1", "k1", "z1", "3" });

            DbArray rows = dal.getclothing(db, "3", "s1", "k1", "M");

            Assert.Equal("c1", Assert.Single(rows).GetString("clothing_id"));
            Assert.EndsWith("WHERE style_id = @style_id AND color_id = @color_id AND sizeid=@sizeid", Batch(0).Sql);
            // The four arguments bind to @nums, @style_id, @color_id and @sizeid, in call order.
            Assert.Equal(new object[] { "3", "s1", "k1", "M" },
                new[] { "@nums", "@style_id", "@color_id", "@sizeid" }.Select(name => Batch(0).Parameters[name]));
        }

        [Theory]
        [InlineData("所有", "WHERE a.style_id = @style_id and b.states=1 AND c.states=1")]
        [InlineData("行", "WHERE style_id = @style_id AND color_id = @color_id")]
        [InlineData("列", "WHERE style_id = @style_id AND sizeid=@sizeid")]
        public void GetsBarcodesInBatchByType(string type, string where)
        {
            // Two rows are queued so the count shows that every row comes back; each type value
            // changes only how the statement ends.
            Answer("clothing_id", new object[] { "c1" }, new object[] { "c2" });

            DbArray rows = dal.getbatchclothing(db, "1", "s1", "k1", "M", type);

            Assert.Equal(2, rows.Count);
            Assert.EndsWith(where, Batch(0).Sql);
            // Four parameters are sent whichever type is chosen, even when the WHERE uses only
            // some of them.
            Assert.Equal(4, Batch(0).Parameters.Count);
        }

        [Fact]
        public void GetsAJobsTotals()
        {
            Answer("zcount,znums", new object[] { "2", "5" });

            // The totals come back as a one-row list, and GetInt32 turns the text "5" into 5.
            DbObject totals = Assert.Single(dal.getPrnstylelab(db, "7"));

            Assert.Equal(5, totals.GetInt32("znums"));
            Assert.EndsWith("SELECT COUNT(*) AS zcount,SUM(nums) AS znums FROM sub", Batch(0).Sql);
            Assert.Equal("7", Batch(0).Parameters["@code"]);
        }

        [Fact]
        public void GetsAJobsLinesSummedAndRaw()
        {
            Answer("style_id,nums", new object[] { "s1", "4" });

            Assert.Equal(4, Assert.Single(dal.GetsubList(db, "7")).GetInt32("nums"));
            Assert.Contains("SUM(a.nums) AS nums", Batch(0).Sql);
            Assert.Contains("GROUP BY d.id,", Batch(0).Sql);

            // Nothing is left queued for the raw read, so its empty answer gives an empty list.
            // Both reads pass the job id as @code.
            Assert.Empty(dal.queryPrnstylelabSub(db, "7"));
            Assert.Equal("select * from u_prnstylelabsub where code = @code", Batch(1).Sql);
            Assert.All(server.Batches, batch => Assert.Equal("7", batch.Parameters["@code"]));
        }

        [Fact]
        public void GetsOneStylesGridRow()
        {
            Answer("style_id,nums", new object[] { "s1", "0" });

            Assert.Equal("s1", Assert.Single(dal.Getstyle(db, "s1")).GetString("style_id"));
            Assert.StartsWith("SELECT b.id as style_id,b.styleid,b.s_name,b.j_price,b.x_price,0 AS nums", Batch(0).Sql);
            Assert.Equal("s1", Batch(0).Parameters["@code"]);
        }

        [Fact]
        public void RemovesOnlyThatStylesLinesFromAJob()
        {
            dal.Delstyle(db, "7", "s1");

            // Only the job's lines whose barcode belongs to that style are removed, not the whole
            // job.
            Assert.StartsWith("DELETE u_prnstylelabsub WHERE code=@code AND clothing_id IN (\nSELECT id FROM dbo.b_clothing WHERE style_id=@style_id)", Batch(0).Sql.Replace("\r", ""));
            Assert.Equal("7", Batch(0).Parameters["@code"]);
            Assert.Equal("s1", Batch(0).Parameters["@style_id"]);
        }

        [Fact]
        public void GetsTheColourAndSizeGrid()
        {
            var colours = Answer("color_id,snum", new object[] { "k1", "2" });
            var sizes = Answer("sizeid,snum", new object[] { "M", "2" });

            // GetColor and GetSize must return the very DataTable objects that were queued.
            Assert.Same(colours, dal.GetColor(db, "s1", "7"));
            Assert.Same(sizes, dal.GetSize(db, "s1"));
            Assert.Contains("WHERE c.style_id=@style_id  AND a.code=@code", Batch(0).Sql);
            Assert.Equal("7", Batch(0).Parameters["@code"]);
            Assert.Equal("s1", Batch(1).Parameters["@style_id"]);
        }

        [Fact]
        public void BuildsPivotFragmentsFromTheStylesSizes()
        {
            Answer("size_id,sizeid", new object[] { "z1", "S" }, new object[] { "z2", "XL" });

            DbObject view = dal.Sizes(db, new CloudParamEntity { Data = "{\"a\":1}" }, "s1");

            // Each size name becomes a lower-cased bracketed column: S and XL give [s] and [xl].
            // These are typed int in the create and select fragments and left bare in the pivot
            // list.
            Assert.Equal(", [s] int, [xl] int", view["sb_createz"]);
            Assert.Equal(", [s] int, [xl] int", view["sb_selectz"]);
            Assert.Equal(" [s], [xl]", view["sb_pivot"]);
            Assert.Equal(2, ((DbArray)view["list"]).Count);
            // At most 30 sizes are read, tied to the style through @id.
            Assert.Contains("SELECT TOP 30 a.size_id", Batch(0).Sql);
            Assert.Equal("s1", Batch(0).Parameters["@id"]);
        }

        [Fact]
        public void GivesEmptyPivotFragmentsForAStyleWithoutSizes()
        {
            // With nothing queued the size read is empty, and each fragment must then be an empty
            // string, not null.
            DbObject view = dal.Sizes(db, new CloudParamEntity(), "s1");

            Assert.Equal("", view["sb_createz"]);
            Assert.Equal("", view["sb_selectz"]);
            Assert.Equal("", view["sb_pivot"]);
        }

        [Fact]
        public void ListsEveryAllowedStyleWhenNoIdsArePassed()
        {
            Answer("style_id", new object[] { "s1" });

            Assert.Single(dal.GetprnstylelabsubTable(db, new CloudParamEntity(), ""));
            // With no ids the filter is only the GetStyle subquery, and @data is neither used nor
            // bound.
            Assert.Contains("WHERE a.style_id=b.id AND exists(SELECT 1 FROM dbo.b_style WHERE id=b.id)", Batch(0).Sql);
            Assert.DoesNotContain("@data", Batch(0).Sql);
            Assert.Empty(Batch(0).Parameters);
        }

        [Fact]
        public void ListsTheAllowedStylesNotAmongThePassedIds()
        {
            // The id list is cleaned before binding: quotes and the spaces around each item are
            // stripped and inner spaces are kept, giving 12,a b,3.
            dal.GetprnstylelabsubTable(db, new CloudParamEntity(), " '12', 'a b' ,3");

            // Adding commas on both sides makes CHARINDEX match whole ids only, so 1 cannot match
            // inside 12.
            Assert.Contains("CHARINDEX(',' + CAST(b.id AS NVARCHAR(100)) + ',', ',' + @data + ',') = 0  AND exists(SELECT 1 FROM dbo.b_style WHERE id=b.id)", Batch(0).Sql);
            Assert.Equal("12,a b,3", Batch(0).Parameters["@data"]);
        }

        [Fact]
        public void ReadsALabelDetailTable()
        {
            Answer("tmid", new object[] { "t1" }, new object[] { "t2" });

            // The table name goes into the statement as given, so a temporary table such as
            // #detail can be read.
            Assert.Equal(2, dal.querylabeldetail(db, "#detail").Count);
            Assert.Equal("select * from #detail", Batch(0).Sql);
        }

        [Fact]
        public void PutsFifteenSizePrintDataIntoMainAndSubTables()
        {
            dal.GetPrintSellFifteenSizeTable(db, "#main", "#sub", "7", "c");

            Assert.Contains("INTO #main\nFROM    dbo.u_prnstylelab", Batch(0).Sql.Replace("\r", ""));
            // The passed main and sub table names are the insert targets, and each batch binds the
            // job id as @id.
            Assert.Contains("AS 小计\nINTO #sub\nFROM #Temp1 AS A", Batch(1).Sql.Replace("\r", ""));
            Assert.All(server.Batches, batch => Assert.Equal("7", batch.Parameters["@id"]));
        }
    }
}
