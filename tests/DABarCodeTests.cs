/*
 * Checks that updateLabel sends exactly two batches against the user table, with @@dblabel
 * resolved to Cloud_Label, which holds only while CLOUD_BASEDB is unset.
 */
using Xunit;

namespace BRARINO.TmLabel.DataAccess.Tests
{
    public class DABarCodeTests : StandInTest
    {
        [Fact]
        public void FillsTheUserTableThenGivesEachRowItsTmidAndKeepsTheMaxNumber()
        {
            new DABarCode().updateLabel(db, "tm_label_u1");

            Assert.Equal(2, server.Batches.Count);
            Assert.Contains("FROM Cloud_Label.dbo.tm_label_u1 a,dbo.b_clothing b,b_style c", Batch(0).Sql);
            // Removing carriage returns lets the multi-line expectation match whichever line
            // endings the built text carries.
            Assert.Contains("SET a.tmid = a.clothingid + RIGHT('00000'+LTRIM(b.r_num),4)\nFROM Cloud_Label.dbo.tm_label_u1 a,sub b", Batch(1).Sql.Replace("\r", ""));
            Assert.Contains("MERGE INTO Cloud_Label.dbo.[tm_clothing_list] AS a", Batch(1).Sql);
            Assert.Contains("LEFT JOIN Cloud_Label.[dbo].[tm_clothing_list] b ON a.clothing_id = b.clothing_id", Batch(1).Sql);
        }
    }
}
