// A stand-in for the Jet OLE DB provider (System.Data.OleDb) on SQLite: the command.
// It carries out the Jet SQL the pages send by turning it into SQLite SQL (see Translate).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// A Jet SQL text with its parameters, run on a connection.
    /// </summary>
    public sealed class OleDbCommand
    {
        private readonly OleDbConnection connection;
        private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            this.connection = connection;
        }

        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Runs the text and returns the rows affected. BACKUP DATABASE [x] TO DISK='p' copies the
        /// database file to p.
        /// </summary>
        public int ExecuteNonQuery()
        {
            Match backup = Regex.Match(CommandText, @"^\s*BACKUP\s+DATABASE\s+.+?\s+TO\s+DISK\s*=\s*'((?:[^']|'')*)'\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (backup.Success)
            {
                File.Copy(connection.FilePath, backup.Groups[1].Value.Replace("''", "'").Replace('\\', '/'), true);
                return -1;
            }
            using (SqliteCommand cmd = ToSqlite())
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand cmd = ToSqlite())
            {
                return cmd.ExecuteScalar();
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new OleDbDataReader(ToSqlite().ExecuteReader(behavior));
        }

        /// <summary>
        /// The SQLite command: the translated text, the parameters bound to the markers by position.
        /// </summary>
        internal SqliteCommand ToSqlite()
        {
            // A real OleDbCommand hands its text to the provider unchanged. This one rewrites it
            // into SQLite SQL first.
            SqliteCommand cmd = new SqliteCommand(Translate(CommandText), connection.Sqlite);
            for (int i = 0; i < parameters.Count; i++)
            {
                cmd.Parameters.Add(new SqliteParameter("@p" + i, parameters[i].Value ?? DBNull.Value));
            }
            return cmd;
        }

        /// <summary>
        /// Turns Jet SQL into SQLite SQL. String literals are set aside first, so nothing inside
        /// them changes; [bracketed] names SQLite reads as they are.
        /// </summary>
        internal static string Translate(string sql)
        {
            List<string> literals = new List<string>();
            string s = Regex.Replace(sql, "'(?:[^']|'')*'", m => { literals.Add(m.Value); return "'" + (literals.Count - 1) + "'"; });
            // string joins next to a literal: ','+F3+',' -> ','||F3||','
            s = Regex.Replace(s, @"('\d+')\s*\+|\+\s*('\d+')", "$1||$2");
            // Rnd(x), ordering at random
            s = Regex.Replace(s, @"\bRnd\s*\([^()]*\)", "random()", RegexOptions.IgnoreCase);
            // several INSERTs in one text become separate statements
            s = Regex.Replace(s, @"(?<=\S)\s+(?=INSERT\s+INTO\b)", ";", RegexOptions.IgnoreCase);
            // @name and ? markers are numbered in order, as OLE DB binds them by position
            int n = 0;
            s = Regex.Replace(s, @"@\w+|\?", m => "@p" + n++);
            if (Regex.IsMatch(s, @"^\s*(CREATE|ALTER)\s+TABLE\b", RegexOptions.IgnoreCase))
            {
                s = Regex.Replace(s, @"\bCOUNTER\b", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
                // dates stay text, so they read back as the code wrote them
                s = Regex.Replace(s, @"\b(DATETIME|MEMO)\b", "TEXT", RegexOptions.IgnoreCase);
                s = Regex.Replace(s, @"\bIMAGE\b", "BLOB", RegexOptions.IgnoreCase);
                s = Regex.Replace(s, @"^(\s*ALTER\s+TABLE\s+\S+\s+ADD)\s+(?!COLUMN\b)", "$1 COLUMN ", RegexOptions.IgnoreCase);
            }
            // SELECT TOP n ... -> SELECT ... LIMIT n, the LIMIT going where that SELECT ends:
            // at the ')' closing its level, a ';' on its level, or the end of the text.
            Match top;
            while ((top = Regex.Match(s, @"\bSELECT(\s+DISTINCT)?\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase)).Success)
            {
                int start = top.Index + top.Length, end = start, depth = 0;
                for (; end < s.Length; end++)
                {
                    if (s[end] == '(')
                        depth++;
                    else if (s[end] == ')')
                    {
                        if (depth == 0)
                            break;
                        depth--;
                    }
                    else if (s[end] == ';' && depth == 0)
                        break;
                }
                s = s.Substring(0, top.Index) + "SELECT" + top.Groups[1].Value + " " + s.Substring(start, end - start)
                    + " LIMIT " + top.Groups[2].Value + s.Substring(end);
            }
            return Regex.Replace(s, @"'(\d+)'", m => literals[int.Parse(m.Groups[1].Value)]);
        }
    }
}
