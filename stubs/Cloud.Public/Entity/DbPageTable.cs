// Part of the small working replacement of the Cloud.Public data framework (see README).
namespace Cloud.Public.Entity
{
    /// <summary>
    /// A paged query: its statement and sort order, the page asked for, and what DbBase.PageQuery fills.
    /// </summary>
    public class DbPageTable
    {
        public string Sql { get; set; }
        public string PrimaryKey { get; set; }
        public int PageIndex { get; set; } = 1;
        public int PageSize { get; set; } = 20;
        public int Total { get; set; }
        public DbArray Rows { get; set; }
    }
}
