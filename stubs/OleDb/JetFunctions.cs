// A stand-in for the Jet OLE DB provider (System.Data.OleDb) on SQLite: the Jet aggregates
// VAR (sample variance) and STDEVP (population standard deviation), which SQLite lacks.
// Like Jet they skip NULLs and give NULL when there are too few values.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Collects count, mean and sum of squared deviations (Welford) over the non-null values.
    /// </summary>
    internal abstract class JetSpread : SqliteFunction
    {
        public override void Step(object[] args, int stepNumber, ref object contextData)
        {
            if (args[0] == null || args[0] is DBNull)
                return;
            double[] a = contextData as double[] ?? new double[3];
            double x = Convert.ToDouble(args[0], CultureInfo.InvariantCulture);
            a[0]++;
            double d = x - a[1];
            a[1] += d / a[0];
            a[2] += d * (x - a[1]);
            contextData = a;
        }
    }

    [SqliteFunction(Name = "VAR", Arguments = 1, FuncType = FunctionType.Aggregate)]
    internal sealed class JetVar : JetSpread
    {
        public override object Final(object contextData)
        {
            double[] a = contextData as double[];
            return (a == null || a[0] < 2) ? (object)DBNull.Value : a[2] / (a[0] - 1);
        }
    }

    [SqliteFunction(Name = "STDEVP", Arguments = 1, FuncType = FunctionType.Aggregate)]
    internal sealed class JetStDevP : JetSpread
    {
        public override object Final(object contextData)
        {
            double[] a = contextData as double[];
            return a == null ? (object)DBNull.Value : Math.Sqrt(a[2] / a[0]);
        }
    }
}
