// Part of the small working replacement of the Cloud.Public data framework (see README).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Cloud.Public.Entity;

namespace Cloud.Public
{
    /// <summary>
    /// Builds statements and their parameters and hands each batch to the database. Values are
    /// passed as an anonymous object or a DbObject; each member becomes the parameter @name.
    /// </summary>
    public abstract class DbBase
    {
        // Table-valued parameters bound for the next batch only.
        private readonly Dictionary<string, object> keyLists = new Dictionary<string, object>();

        protected abstract DataTable Send(string sql, Dictionary<string, object> parameters);

        public void AddParameterKeyList(string name, DataTable table)
        {
            keyLists[name] = table;
        }

        public DataTable QueryTable(string sql, object param = null)
        {
            Dictionary<string, object> parameters = ToDbObject(param).ToDictionary(item => "@" + item.Key, item => item.Value);
            foreach (var keyList in keyLists) { parameters[keyList.Key] = keyList.Value; }
            keyLists.Clear();
            return Send(sql, parameters);
        }

        public void Execute(string sql, object param = null)
        {
            QueryTable(sql, param);
        }

        public DbArray Query(string sql, object param = null)
        {
            DbArray rows = new DbArray();
            foreach (DataRow row in QueryTable(sql, param).Rows)
            {
                DbObject obj = new DbObject();
                foreach (DataColumn column in row.Table.Columns)
                {
                    obj[column.ColumnName] = row.IsNull(column) ? null : row[column];
                }
                rows.Add(obj);
            }
            return rows;
        }

        /// <summary>The first row, or null.</summary>
        public DbObject Single(string sql, object param = null)
        {
            return Query(sql, param).FirstOrDefault();
        }

        /// <summary>The first row, or an empty DbObject.</summary>
        public DbObject QueryItem(string sql, object param = null)
        {
            return Single(sql, param) ?? new DbObject();
        }

        public void Insert(string table, object data)
        {
            DbObject values = ToDbObject(data);
            Execute(string.Format("INSERT INTO {0}({1}) VALUES({2})", table,
                string.Join(",", values.Keys), string.Join(",", values.Keys.Select(key => "@" + key))), values);
        }

        public void Update(string table, object data, object where)
        {
            DbObject values = ToDbObject(data);
            string set = string.Join(",", values.Keys.Select(key => key + "=@" + key));
            Execute(string.Format("UPDATE {0} SET {1} WHERE {2}", table, set, Where(where, values)), values);
        }

        public void Delete(string table, object where)
        {
            DbObject values = new DbObject();
            Execute(string.Format("DELETE FROM {0} WHERE {1}", table, Where(where, values)), values);
        }

        /// <summary>
        /// Sends the count of pt.Sql's rows, then the page pt.PageIndex (from 1) of pt.PageSize
        /// rows ordered by pt.PrimaryKey, and fills pt.Total and pt.Rows.
        /// </summary>
        public DbPageTable PageQuery(DbPageTable pt, object param)
        {
            pt.Total = QueryItem(string.Format("SELECT COUNT(*) AS total FROM ({0}) AS t", pt.Sql), param).GetInt32("total");
            DbObject values = ToDbObject(param);
            values["page_offset"] = (pt.PageIndex - 1) * pt.PageSize;
            values["page_size"] = pt.PageSize;
            pt.Rows = Query(string.Format("SELECT * FROM ({0}) AS t ORDER BY {1} OFFSET @page_offset ROWS FETCH NEXT @page_size ROWS ONLY",
                pt.Sql, pt.PrimaryKey), values);
            return pt;
        }

        // The where values join the parameters as @where_name, apart from any column being set.
        private static string Where(object where, DbObject parameters)
        {
            DbObject keys = ToDbObject(where);
            foreach (var key in keys) { parameters["where_" + key.Key] = key.Value; }
            return string.Join(" AND ", keys.Keys.Select(key => key + "=@where_" + key));
        }

        private static DbObject ToDbObject(object param)
        {
            DbObject values = new DbObject();
            if (param is IDictionary<string, object> dictionary)
            {
                foreach (var item in dictionary) { values[item.Key] = item.Value; }
            }
            else if (param != null)
            {
                foreach (var property in param.GetType().GetProperties()) { values[property.Name] = property.GetValue(param); }
            }
            return values;
        }
    }

    /// <summary>
    /// The database connection that callers create and pass in; here it connects to the SQL Server stand-in.
    /// </summary>
    public class DbFactory : DbBase
    {
        private readonly SqlServerStandIn server;

        public DbFactory(SqlServerStandIn server)
        {
            this.server = server;
        }

        protected override DataTable Send(string sql, Dictionary<string, object> parameters)
        {
            return server.Run(sql, parameters);
        }
    }
}
