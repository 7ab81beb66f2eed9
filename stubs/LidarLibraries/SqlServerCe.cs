// Stand-in for Microsoft SQL Server Compact's System.Data.SqlServerCe (not served by NuGet here):
// the connection and its builder only carry the connection string and its data file.
using System;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string DataSource
        {
            get { return (string)Get("Data Source"); }
            set { this["Data Source"] = value; }
        }

        /// <summary>In megabytes.</summary>
        public int MaxDatabaseSize
        {
            get { return Convert.ToInt32(Get("Max Database Size")); }
            set { this["Max Database Size"] = value; }
        }

        /// <summary>In megabytes.</summary>
        public int TempFileMaxSize
        {
            get { return Convert.ToInt32(Get("Temp File Max Size")); }
            set { this["Temp File Max Size"] = value; }
        }

        private object Get(string keyword)
        {
            object value;
            return TryGetValue(keyword, out value) ? value : null;
        }
    }

    public class SqlCeConnection : IDisposable
    {
        public SqlCeConnection()
        {
        }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public string DataSource
        {
            get { return new SqlCeConnectionStringBuilder { ConnectionString = ConnectionString }.DataSource; }
        }

        public void Dispose()
        {
        }
    }
}
