using System.Data;
using Cloud.Public;

namespace BRARINO.TmLabel.DataAccess.Tests
{
    /// <summary>
    /// A DbFactory over the SQL Server stand-in, as the back end passes one in.
    /// </summary>
    public abstract class StandInTest
    {
        protected readonly SqlServerStandIn server = new SqlServerStandIn();
        protected readonly DbFactory db;

        protected StandInTest()
        {
            db = new DbFactory(server);
        }

        protected SqlServerStandIn.Batch Batch(int index)
        {
            return server.Batches[index];
        }

        /// <summary>Queues the answer to the next batch: columns separated by commas, then its rows.</summary>
        protected DataTable Answer(string columns, params object[][] rows)
        {
            DataTable table = new DataTable();
            foreach (string column in columns.Split(',')) { table.Columns.Add(column); }
            foreach (object[] row in rows) { table.Rows.Add(row); }
            server.Answers.Enqueue(table);
            return table;
        }
    }
}
