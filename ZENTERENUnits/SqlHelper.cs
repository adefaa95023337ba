using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
namespace ZENTERENUnits
{
    /// <summary>
    /// Runs SQL on the database of connectionStrings "Connection", one connection per call.
    /// </summary>
    public static class SqlHelper
    {
        private static string connectionString
        {
            // Read on every call. A missing "Connection" entry makes the indexer return null, and
            // this line throws NullReferenceException.
            get { return ConfigurationManager.ConnectionStrings["Connection"].ConnectionString; }
        }

        /// <summary>
        /// Runs the SQL and returns the rows affected.
        /// </summary>
        public static int ExecuteSql(string SQLString)
        {
            return ExecuteSql(SQLString, new OleDbParameter[0]);
        }

        /// <summary>
        /// Runs SQL that names one parameter (@Content), bound to content.
        /// </summary>
        public static int ExecuteSql(string SQLString, string content)
        {
            // The parameter name's case differs from @Content in the SQL. OleDb binds by position,
            // so the single parameter fills the single placeholder. null is sent as DBNull.
            return ExecuteSql(SQLString, new OleDbParameter[] { new OleDbParameter("@content", (object)content ?? DBNull.Value) });
        }

        /// <summary>
        /// Runs the SQL with its parameters (bound by position) and returns the rows affected.
        /// </summary>
        public static int ExecuteSql(string SQLString, OleDbParameter[] cmdParms)
        {
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                OleDbCommand cmd = prepareCommand(connection, SQLString, cmdParms);
                // The command is built before Open. The using block closes the connection even
                // when ExecuteNonQuery throws.
                connection.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The first value of the first row, or null when there is no row or the value is NULL.
        /// </summary>
        public static object GetSingle(string SQLString)
        {
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                OleDbCommand cmd = new OleDbCommand(SQLString, connection);
                connection.Open();
                object obj = cmd.ExecuteScalar();
                // DBNull is folded into null so callers test one value. Convert.ToString then
                // gives "" for both cases.
                return (obj == null || obj is DBNull) ? null : obj;
            }
        }

        public static DataSet Query(string SQLString)
        {
            return Query(SQLString, new OleDbParameter[0]);
        }

        public static DataSet Query(string SQLString, OleDbParameter[] cmdParms)
        {
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                DataSet ds = new DataSet();
                // Fill opens and closes the connection itself when it finds it closed. The rows
                // stay in the DataSet after the using block ends.
                new OleDbDataAdapter(prepareCommand(connection, SQLString, cmdParms)).Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// The values of the first row, in column order; empty when there is no row.
        /// </summary>
        public static ArrayList QueryData(string SQLString)
        {
            return QueryData(SQLString, new OleDbParameter[0]);
        }

        public static ArrayList QueryData(string SQLString, OleDbParameter[] cmdParms)
        {
            ArrayList al = new ArrayList();
            // Tables[0] assumes the SQL returns a result set.
            DataTable dt = Query(SQLString, cmdParms).Tables[0];
            if (dt.Rows.Count > 0)
                al.AddRange(dt.Rows[0].ItemArray);
            return al;
        }

        /// <summary>
        /// An open reader; closing it closes its connection.
        /// </summary>
        public static OleDbDataReader ExecuteReader(string SQLString)
        {
            OleDbConnection connection = new OleDbConnection(connectionString);
            OleDbCommand cmd = new OleDbCommand(SQLString, connection);
            connection.Open();
            // The connection is not in a using block. It stays open until the caller closes or
            // disposes the reader.
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }

        private static OleDbCommand prepareCommand(OleDbConnection connection, string SQLString, OleDbParameter[] cmdParms)
        {
            OleDbCommand cmd = new OleDbCommand(SQLString, connection);
            // An OleDbParameter may belong to one command only, so each call needs fresh parameter
            // objects. An empty array adds nothing.
            cmd.Parameters.AddRange(cmdParms);
            return cmd;
        }
    }
}
