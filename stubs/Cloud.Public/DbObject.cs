// Part of the small working replacement of the Cloud.Public data framework (see README).
using System;
using System.Collections.Generic;

namespace Cloud.Public
{
    /// <summary>
    /// A row or record, keyed by column name (as SQL Server, without regard to case).
    /// </summary>
    public class DbObject : Dictionary<string, object>
    {
        public DbObject() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>"" when the column is missing or null.</summary>
        public string GetString(string name)
        {
            return TryGetValue(name, out object value) && value != null ? Convert.ToString(value) : "";
        }

        /// <summary>0 when the column is missing or null.</summary>
        public int GetInt32(string name)
        {
            return TryGetValue(name, out object value) && value != null ? Convert.ToInt32(value) : 0;
        }
    }

    /// <summary>
    /// The rows of a query.
    /// </summary>
    public class DbArray : List<DbObject> { }
}
