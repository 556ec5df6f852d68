using System;
using System.Data;
using BRARINO.TmLabel.DataAccess;
using Cloud.Public;

// Makes a personal label table, puts two barcodes in through a key list and generates their barcodes,
// on the SQL Server stand-in, then prints every batch that reached it with its parameters.
SqlServerStandIn server = new SqlServerStandIn();
DbFactory db = new DbFactory(server);

string usertable = new DATmlabelPublic().createUserTmTable(db, "u1");
DataTable keys = new DataTable();
keys.Columns.Add("value");
keys.Rows.Add("c1");
keys.Rows.Add("c2");
new DATmlabelPublic().addBatchTable(db, usertable, keys);
new DABarCode().updateLabel(db, usertable);

foreach (SqlServerStandIn.Batch batch in server.Batches)
{
    Console.WriteLine("-- batch");
    Console.WriteLine(batch.Sql);
    foreach (var parameter in batch.Parameters)
    {
        string value = parameter.Value is DataTable table ? table.Rows.Count + " key rows" : Convert.ToString(parameter.Value);
        Console.WriteLine("-- " + parameter.Key + " = " + value);
    }
}
