// A stand-in for the Jet OLE DB provider (System.Data.OleDb) on SQLite: fills a DataSet.
using System;
using System.Data;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Fills a DataSet with the rows of its select command.
    /// </summary>
    public sealed class OleDbDataAdapter
    {
        private readonly OleDbCommand selectCommand;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        public int Fill(DataSet dataSet)
        {
            using (SqliteCommand cmd = selectCommand.ToSqlite())
            {
                return new SqliteDataAdapter(cmd).Fill(dataSet);
            }
        }
    }
}
