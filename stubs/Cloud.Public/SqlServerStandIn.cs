// Plain stand-in for SQL Server, which does not run on these machines and which no package can replace.
// It runs no SQL: it keeps every batch that reaches it, in order, and answers each batch with the next
// table of Answers, or with no rows when none is left.
using System.Collections.Generic;
using System.Data;

namespace Cloud.Public
{
    public class SqlServerStandIn
    {
        /// <summary>A batch as sent: its text, and its parameters by name with their @.</summary>
        public class Batch
        {
            public string Sql { get; set; }
            public Dictionary<string, object> Parameters { get; set; }
        }

        public List<Batch> Batches { get; } = new List<Batch>();

        public Queue<DataTable> Answers { get; } = new Queue<DataTable>();

        public DataTable Run(string sql, Dictionary<string, object> parameters)
        {
            Batches.Add(new Batch { Sql = sql, Parameters = parameters });
            return Answers.Count > 0 ? Answers.Dequeue() : new DataTable();
        }
    }
}
