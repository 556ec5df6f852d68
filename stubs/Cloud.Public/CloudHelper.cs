// Part of the small working replacement of the Cloud.Public data framework (see README).
using System;

namespace Cloud.Public
{
    public static class CloudHelper
    {
        /// <summary>
        /// The base database's name: the setting CLOUD_BASEDB (an environment variable), else "Cloud".
        /// </summary>
        public static string BaseDB()
        {
            string name = Environment.GetEnvironmentVariable("CLOUD_BASEDB");
            return string.IsNullOrEmpty(name) ? "Cloud" : name;
        }
    }
}
