// A stand-in for the Jet OLE DB provider (System.Data.OleDb) on SQLite: parameters.
// They are bound by position, as OLE DB does; names, types and sizes are not used.
using System;
using System.Collections.Generic;

namespace System.Data.OleDb
{
    /// <summary>The OLE DB types the pages name.</summary>
    public enum OleDbType
    {
        Integer = 3,
        Date = 7,
        TinyInt = 16,
        VarChar = 200,
        VarWChar = 202
    }

    /// <summary>
    /// A value for the next parameter marker (@name or ?) of the command text.
    /// </summary>
    public sealed class OleDbParameter
    {
        public OleDbParameter(string name, object value)
        {
            // Only the value is kept. A real OleDbParameter also keeps its name.
            Value = value;
        }

        /// <summary>The type, size and source column only matter to a real provider; SQLite takes the value as it is.</summary>
        public OleDbParameter(string name, OleDbType dataType, int size, string srcColumn)
        {
        }

        public object Value { get; set; }
    }

    /// <summary>
    /// The parameters of a command, in the order of the markers in its text.
    /// </summary>
    public sealed class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            OleDbParameter p = new OleDbParameter(parameterName, value);
            Add(p);
            return p;
        }
    }
}
