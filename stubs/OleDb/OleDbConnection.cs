// A stand-in for the Jet OLE DB provider (System.Data.OleDb) on SQLite: the connection.
// Mono's OleDb only throws NotImplementedException and no Jet engine exists here, so the site's
// database is a SQLite file reached through Mono.Data.Sqlite.
using System;
using System.Data;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// A connection to the database file named by Data Source in a Jet connection string.
    /// </summary>
    public sealed class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection Sqlite;
        /// <summary>The database file, with the Windows-shaped path turned into a Unix one.</summary>
        internal readonly string FilePath;

        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(JetVar));
            SqliteFunction.RegisterFunction(typeof(JetStDevP));
        }

        /// <param name="connectionString">e.g. Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\site\db\zenteren5.mdb;Jet OLEDB:Database Password=</param>
        public OleDbConnection(string connectionString)
        {
            // Only Data Source is read. Provider and the Jet password are ignored, unlike a real
            // OleDb connection.
            FilePath = Regex.Match(connectionString, @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim().Replace('\\', '/');
            // Like Jet, a missing file is an error rather than a new empty database.
            SqliteConnectionStringBuilder csb = new SqliteConnectionStringBuilder();
            csb.DataSource = FilePath;
            csb.FailIfMissing = true;
            Sqlite = new SqliteConnection(csb.ToString());
        }

        public ConnectionState State
        {
            get { return Sqlite.State; }
        }

        public void Open()
        {
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Close();
        }

        public void Dispose()
        {
            Sqlite.Dispose();
        }
    }
}
