// Part of the small working replacement of the Cloud.Public data framework (see README).
// GetStyle is a plain stand-in: sign-in and user rights are not rebuilt, so it allows every style
// that exists in dbo.b_style.
using System.Collections.Generic;

namespace Cloud.Public
{
    /// <summary>
    /// A request's named values and its posted data (JSON text).
    /// </summary>
    public class CloudParamEntity
    {
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public string Data { get; set; }

        public KeyValuePair<string, string> Get(string name)
        {
            return new KeyValuePair<string, string>(name, Values.TryGetValue(name, out string value) ? value : null);
        }

        /// <summary>
        /// The subquery, for exists(...), that limits the styles in column to those the user may see.
        /// </summary>
        public string GetStyle(int type, string column)
        {
            return "SELECT 1 FROM dbo.b_style WHERE id=" + column;
        }
    }
}
