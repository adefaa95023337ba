// A stand-in for the Jet OLE DB provider (System.Data.OleDb) on SQLite: the forward-only reader.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Reads the rows of a query; with CommandBehavior.CloseConnection, Close also closes the connection.
    /// </summary>
    public sealed class OleDbDataReader
    {
        private readonly SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public object this[int ordinal]
        {
            get { return reader[ordinal]; }
        }

        public object this[string name]
        {
            get { return reader[name]; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public void Close()
        {
            reader.Close();
        }
    }
}
