// Part of the small working replacement of the Cloud.Public data framework (see README).
using System.Text;

namespace Cloud.Public.Entity
{
    /// <summary>
    /// Builds a batch; @@dblabel in it stands for the label database, CloudHelper.BaseDB() + "_Label".
    /// </summary>
    public class SqlBuilderEntity
    {
        private readonly DbBase db;
        private readonly StringBuilder sql = new StringBuilder();

        public SqlBuilderEntity(DbBase db)
        {
            this.db = db;
        }

        public void Append(string text)
        {
            sql.Append(text);
        }

        public void AppendFormat(string format, params object[] args)
        {
            sql.AppendFormat(format, args);
        }

        public void Execute()
        {
            db.Execute(Text());
        }

        public DbArray Query(object param)
        {
            return db.Query(Text(), param);
        }

        private string Text()
        {
            return sql.ToString().Replace("@@dblabel", CloudHelper.BaseDB() + "_Label");
        }
    }
}
