// Stands in for the query engine of Microsoft SQL Server: runs T-SQL batches and stored procedures on SQLite
// (Mono.Data.Sqlite over Debian's libsqlite3), translating only what this project's SQL needs:
// CREATE/ALTER PROCEDURE (kept by name and run with their parameters), INFORMATION_SCHEMA.ROUTINES,
// sp_columns (ODBC DATA_TYPE codes), COL_LENGTH, LEN (not of text, ntext or image), EXEC (@SqlCommand), IF OBJECT_ID(...) IS NULL CREATE TABLE,
// type(max).
// [names] and @parameters are SQLite's own syntax.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public enum ColumnKind { NVarChar, Int, BigInt, Bit, Float, DateTime, Binary }

    public class ResultSet
    {
        public string[] Names;
        public ColumnKind[] Kinds;
        public List<object[]> Rows = new List<object[]>();
        public int RecordsAffected = -1;
    }

    public class SqlError : Exception
    {
        public readonly int Number;
        public SqlError(int number, string message) : base(message) { Number = number; }
    }

    [SqliteFunction(Name = "LEN", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class LenFunction : SqliteFunction
    {
        // LEN ignores trailing blanks
        public override object Invoke(object[] args) =>
            args[0] == null || args[0] is DBNull ? (object)DBNull.Value : (long)Convert.ToString(args[0], CultureInfo.InvariantCulture).TrimEnd(' ').Length;
    }

    public class Engine
    {
        const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        const string Literal = @"N?'(?:[^']|'')*'|[-+\w\.@]+";
        readonly SqliteConnection db;

        public Engine(string file)
        {
            SqliteFunction.RegisterFunction(typeof(LenFunction));
            db = new SqliteConnection("Data Source=" + file);
            db.Open();
            // ROUTINES_ stands for INFORMATION_SCHEMA.ROUTINES but keeps only name, type and
            // definition, and holds only procedures made through Batch, while SQL Server's view
            // has many more columns and lists functions too.
            Sqlite("CREATE TABLE IF NOT EXISTS ROUTINES_ (ROUTINE_NAME nvarchar(128) PRIMARY KEY, ROUTINE_TYPE nvarchar(20), ROUTINE_DEFINITION ntext)", null);
        }

        static string Unquote(string s) =>
            s.StartsWith("N'", StringComparison.OrdinalIgnoreCase) || s.StartsWith("'") ? s.Substring(s.IndexOf('\'') + 1, s.Length - s.IndexOf('\'') - 2).Replace("''", "'") : s;

        static string BareName(string name) => name.Split('.').Last().Trim('[', ']');

        string Definition(string name)
        {
            var rs = Sqlite("SELECT ROUTINE_DEFINITION FROM ROUTINES_ WHERE ROUTINE_NAME = @n COLLATE NOCASE", new Dictionary<string, object> { { "@n", name } });
            return rs[0].Rows.Count > 0 ? (string)rs[0].Rows[0][0] : null;
        }

        /// <summary>A batch of T-SQL, with the values of the @variables it may use.</summary>
        public List<ResultSet> Batch(string sql, Dictionary<string, object> pars)
        {
            var m = Regex.Match(sql, @"^\s*(CREATE|ALTER)\s+PROC(?:EDURE)?\s+([\w\.\[\]]+)(.*)$", Opt);
            if (m.Success)
            {
                string name = BareName(m.Groups[2].Value);
                bool exists = Definition(name) != null;
                if (m.Groups[1].Value.ToUpper() == "CREATE" && exists) throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
                if (m.Groups[1].Value.ToUpper() == "ALTER" && !exists) throw new SqlError(208, "Invalid object name '" + name + "'.");
                // The procedure text is only stored, not parsed, so a syntax error in its body
                // shows only when it runs, while SQL Server rejects it at CREATE.
                Sqlite("INSERT OR REPLACE INTO ROUTINES_ VALUES (@n, 'PROCEDURE', @d)", new Dictionary<string, object> { { "@n", name }, { "@d", m.Groups[3].Value } });
                return new List<ResultSet> { new ResultSet() };
            }
            m = Regex.Match(sql, @"^\s*EXEC(?:UTE)?\s*\(\s*(@\w+)\s*\)\s*;?\s*$", Opt);
            if (m.Success)
            {
                object text;
                if (!pars.TryGetValue(m.Groups[1].Value, out text)) throw new SqlError(137, "Must declare the scalar variable \"" + m.Groups[1].Value + "\".");
                return Batch(Convert.ToString(text), new Dictionary<string, object>());
            }
            m = Regex.Match(sql, @"^\s*(?:EXEC(?:UTE)?\s+)?([\w\.\[\]]+)(?:\s+(.*?))?\s*;?\s*$", Opt);
            if (m.Success && (BareName(m.Groups[1].Value).Equals("sp_columns", StringComparison.OrdinalIgnoreCase) || Definition(BareName(m.Groups[1].Value)) != null
                || Regex.IsMatch(sql, @"^\s*EXEC", Opt)))
            {
                var args = new List<KeyValuePair<string, object>>();
                foreach (Match a in Regex.Matches(m.Groups[2].Value, @"(?:(@\w+)\s*=\s*)?(" + Literal + ")"))
                {
                    string v = a.Groups[2].Value;
                    object value = v.StartsWith("@") ? pars[v] : v.ToUpper() == "NULL" ? DBNull.Value : (object)Unquote(v);
                    args.Add(new KeyValuePair<string, object>(a.Groups[1].Value, value));
                }
                return Call(m.Groups[1].Value, args);
            }
            return Sqlite(Translate(sql), pars);
        }

        /// <summary>A stored procedure called by name, its arguments by name or by position.</summary>
        public List<ResultSet> Call(string name, List<KeyValuePair<string, object>> args)
        {
            name = BareName(name);
            if (name.Equals("sp_columns", StringComparison.OrdinalIgnoreCase)) return Columns(args);
            string definition = Definition(name);
            if (definition == null) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            var m = Regex.Match(definition, @"^(.*?)\bAS\b(.*)$", Opt);
            var declared = Regex.Matches(m.Groups[1].Value, @"(@\w+)\s+\w+(?:\s*\([^)]*\))?(?:\s*=\s*(" + Literal + "))?", Opt).Cast<Match>().ToList();
            var pars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var d in declared)
                pars[d.Groups[1].Value] = d.Groups[2].Success && d.Groups[2].Value.ToUpper() != "NULL" ? (object)Unquote(d.Groups[2].Value) : DBNull.Value;
            for (int i = 0; i < args.Count; i++)
            {
                string key = args[i].Key.Length > 0 ? args[i].Key : i < declared.Count ? declared[i].Groups[1].Value : "";
                // Surplus positional arguments have no key and end here as error 8145 naming
                // "Argument n", while SQL Server reports too many arguments as error 8144.
                if (!pars.ContainsKey(key)) throw new SqlError(8145, (key.Length > 0 ? key : "Argument " + (i + 1)) + " is not a parameter for procedure " + name + ".");
                pars[key] = args[i].Value;
            }
            string body = Regex.Replace(m.Groups[2].Value, @"^\s*BEGIN\b(.*)\bEND\s*;?\s*$", "$1", Opt);
            return Batch(body, pars);
        }

        List<ResultSet> Columns(List<KeyValuePair<string, object>> args)
        {
            // sp_columns table_name, table_owner, table_qualifier, column_name
            string[] order = { "@table_name", "@table_owner", "@table_qualifier", "@column_name" };
            var a = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Count; i++) a[args[i].Key.Length > 0 ? args[i].Key : order[Math.Min(i, 3)]] = Convert.ToString(args[i].Value);
            string table, column;
            a.TryGetValue("@table_name", out table);
            a.TryGetValue("@column_name", out column);
            var rs = new ResultSet
            {
                Names = new[] { "TABLE_QUALIFIER", "TABLE_OWNER", "TABLE_NAME", "COLUMN_NAME", "DATA_TYPE", "TYPE_NAME", "LENGTH", "NULLABLE", "ORDINAL_POSITION" },
                Kinds = new[] { ColumnKind.NVarChar, ColumnKind.NVarChar, ColumnKind.NVarChar, ColumnKind.NVarChar, ColumnKind.Int, ColumnKind.NVarChar, ColumnKind.Int, ColumnKind.Int, ColumnKind.Int },
            };
            foreach (var c in TableInfo(table))
            {
                if (column != null && !Regex.IsMatch(c.Name, "^" + Regex.Escape(column).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase)) continue;
                // TABLE_QUALIFIER and TABLE_OWNER are fixed values here, while SQL Server gives
                // the database and schema names. SQL Server's sp_columns also returns more
                // columns, such as PRECISION, SCALE and IS_NULLABLE.
                rs.Rows.Add(new object[] { "WSS", "dbo", table, c.Name, DataType(c.Type), c.Type.Split('(')[0].Trim(), (object)ByteLength(c.Type) ?? DBNull.Value, c.Nullable ? 1 : 0, c.Position });
            }
            return new List<ResultSet> { rs };
        }

        class ColumnInfo { public string Name, Type; public bool Nullable; public long Position; }

        List<ColumnInfo> TableInfo(string table)
        {
            var list = new List<ColumnInfo>();
            if (string.IsNullOrEmpty(table)) return list;
            foreach (var row in Sqlite("PRAGMA table_info([" + BareName(table).Replace("]", "]]") + "])", null)[0].Rows ?? new List<object[]>())
                list.Add(new ColumnInfo { Name = Convert.ToString(row[1]), Type = Convert.ToString(row[2]).ToLower(), Nullable = Convert.ToInt64(row[3]) == 0, Position = Convert.ToInt64(row[0]) + 1 });
            return list;
        }

        /// <summary>The ODBC DATA_TYPE code that sp_columns gives a SQL Server type.</summary>
        static int DataType(string type)
        {
            switch (type.Split('(')[0].Trim())
            {
                case "char": return 1;
                case "varchar": return 12;
                case "text": return -1;
                case "nchar": return -8;
                case "nvarchar": case "date": case "time": case "datetime2": case "datetimeoffset": return -9;
                case "ntext": return -10;
                case "bit": return -7;
                case "tinyint": return -6;
                case "smallint": return 5;
                case "int": return 4;
                case "bigint": return -5;
                case "real": return 7;
                case "float": return 6;
                case "decimal": case "money": case "smallmoney": return 3;
                case "numeric": return 2;
                case "datetime": case "smalldatetime": return 11;
                case "binary": case "timestamp": return -2;
                case "varbinary": return -3;
                case "image": return -4;
                case "uniqueidentifier": return -11;
                default: return 0;
            }
        }

        /// <summary>The size in bytes that COL_LENGTH gives a declared type; -1 for (max).</summary>
        static int? ByteLength(string type)
        {
            var m = Regex.Match(type, @"^\s*(\w+)\s*(?:\(\s*([-\w]+)\s*(?:,\s*\d+\s*)?\))?");
            string size = m.Groups[2].Value.ToLower();
            int n = size == "max" || size == "-1" ? -1 : size.Length > 0 ? int.Parse(size) : 1;
            switch (m.Groups[1].Value)
            {
                case "nvarchar": case "nchar": return n < 0 ? -1 : n * 2;
                case "varchar": case "char": case "varbinary": case "binary": return n;
                case "decimal": case "numeric":
                    int p = size.Length > 0 ? n : 18;
                    return p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17;
                case "bigint": case "datetime": case "float": case "money": case "timestamp": return 8;
                case "int": case "real": case "smalldatetime": case "smallmoney": return 4;
                case "smallint": return 2;
                case "tinyint": case "bit": return 1;
                case "date": return 3;
                case "uniqueidentifier": case "text": case "ntext": case "image": return 16;
                default: return null;
            }
        }

        string Translate(string sql)
        {
            // LEN takes no text, ntext or image column
            foreach (Match l in Regex.Matches(sql, @"\bLEN\s*\(\s*\[?(\w+)\]?\s*\).*?\bFROM\s+\[?(\w+)\]?", Opt))
            {
                var col = TableInfo(l.Groups[2].Value).FirstOrDefault(i => i.Name.Equals(l.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                if (col != null && Regex.IsMatch(col.Type, @"^(n?text|image)\b")) throw new SqlError(8116, "Argument data type " + col.Type + " is invalid for argument 1 of len function.");
            }
            sql = Regex.Replace(sql, @"\(\s*max\s*\)", "(-1)", Opt);
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\s*\.\s*ROUTINES\b", "ROUTINES_", Opt);
            sql = Regex.Replace(sql, @"\bIF\s+OBJECT_ID\s*\(\s*N?'([^']*)'\s*\)\s+IS\s+NULL\s+CREATE\s+TABLE\b", "CREATE TABLE IF NOT EXISTS", Opt);
            sql = Regex.Replace(sql, @"\bCOL_LENGTH\s*\(\s*N?'((?:[^']|'')*)'\s*,\s*N?'((?:[^']|'')*)'\s*\)", c =>
            {
                var col = TableInfo(c.Groups[1].Value.Replace("''", "'")).FirstOrDefault(i => i.Name.Equals(c.Groups[2].Value.Replace("''", "'"), StringComparison.OrdinalIgnoreCase));
                // Types that ByteLength does not list, such as datetime2 or xml, give NULL here,
                // while SQL Server's COL_LENGTH gives a size for every column that exists.
                int? len = col == null ? null : ByteLength(col.Type);
                return len.HasValue ? len.Value.ToString() : "NULL";
            }, Opt);
            return sql;
        }

        /// <summary>Runs SQL on SQLite; each statement that returns columns gives one result set.</summary>
        List<ResultSet> Sqlite(string sql, Dictionary<string, object> pars)
        {
            var results = new List<ResultSet>();
            using (var cmd = db.CreateCommand())
            {
                cmd.CommandText = sql;
                if (pars != null)
                    foreach (var p in pars)
                        if (sql.IndexOf(p.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                            cmd.Parameters.Add(new SqliteParameter(p.Key, p.Value is DateTime ? ((DateTime)p.Value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                                : p.Value is bool ? ((bool)p.Value ? 1L : 0L) : p.Value is decimal ? (double)(decimal)p.Value : p.Value));
                try
                {
                    using (var r = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (r.FieldCount == 0) continue;
                            var rs = new ResultSet { Names = new string[r.FieldCount], Kinds = new ColumnKind[r.FieldCount] };
                            while (r.Read())
                            {
                                var row = new object[r.FieldCount];
                                r.GetValues(row);
                                rs.Rows.Add(row);
                            }
                            for (int i = 0; i < r.FieldCount; i++)
                            {
                                rs.Names[i] = r.GetName(i);
                                var sample = rs.Rows.Select(x => x[i]).FirstOrDefault(v => !(v is DBNull));
                                var type = r.GetDataTypeName(i).Length == 0 && sample != null ? sample.GetType() : r.GetFieldType(i);
                                rs.Kinds[i] = type == typeof(int) || type == typeof(short) || type == typeof(byte) ? ColumnKind.Int
                                    : type == typeof(long) ? ColumnKind.BigInt : type == typeof(bool) ? ColumnKind.Bit
                                    : type == typeof(double) || type == typeof(float) || type == typeof(decimal) ? ColumnKind.Float
                                    : type == typeof(DateTime) ? ColumnKind.DateTime : type == typeof(byte[]) ? ColumnKind.Binary : ColumnKind.NVarChar;
                            }
                            results.Add(rs);
                        } while (r.NextResult());
                        (results.Count > 0 ? results[results.Count - 1] : AddEmpty(results)).RecordsAffected = r.RecordsAffected;
                    }
                }
                catch (SqliteException ex)
                {
                    // Every SQLite failure becomes error 50000 carrying SQLite's last message
                    // line, so callers cannot tell failures apart by number as they can with SQL
                    // Server's own error numbers.
                    throw new SqlError(50000, ex.Message.Split('\n').Last().Trim());
                }
            }
            return results;
        }

        static ResultSet AddEmpty(List<ResultSet> results)
        {
            results.Add(new ResultSet());
            return results[0];
        }
    }
}
