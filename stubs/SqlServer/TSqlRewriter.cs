// Stands in for SQL Server's T-SQL parser: turns the few T-SQL forms that MariaDB (run with
// --sql-mode=MSSQL) does not take into MariaDB's dialect. Scan and regex based, no general parser:
// TOP (n), CONVERT(type, x), COUNT_BIG, the INSERT + SELECT identity pair, EXEC, DBCC, and the
// DECLARE / SELECT @v = ... / UPDATE alias SET ... FROM ... batch form.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Stubs.SqlServer
{
    internal static class TSqlRewriter
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        private static readonly Regex DeclareBatch = new Regex(@"^\s*DECLARE\s+@", Options);
        /// <summary>
        /// Only TOP after SELECT is matched; UPDATE TOP (n) and DELETE TOP (n) reach MariaDB
        /// unchanged.
        /// </summary>
        private static readonly Regex Top = new Regex(@"(?<=\bSELECT\s+(?:DISTINCT\s+)?)TOP\s*(?:\(\s*(?<n>[^()]+?)\s*\)|(?<n>\d+))\s*", Options);
        private static readonly Regex ConvertStart = new Regex(@"\bCONVERT\s*\(", Options);
        private static readonly Regex SqlServerType = new Regex(@"^(?<name>\w+)\s*(?:\(\s*(?<size>[^()]*?)\s*\))?$", Options);
        private static readonly Regex CountBig = new Regex(@"\bCOUNT_BIG\s*\(", Options);
        private static readonly Regex SelectAfterValues = new Regex(@"(\bVALUES\s*\((?:[^()']|'(?:[^']|'')*'|\([^()]*\))*\))(\s*)(?=SELECT\b)", Options);
        private static readonly Regex Dbcc = new Regex(@"\bDBCC\s+\w+\s*(?:\((?:[^()']|'(?:[^']|'')*')*\))?(?:\s*WITH\s+\w+)?", Options);
        private static readonly Regex Exec = new Regex(@"\bEXEC(?:UTE)?\s+(?:(?<result>@\w+)\s*=\s*)?(?<name>(?:\[[^\]]+\]|\w+)(?:\s*\.\s*(?:\[[^\]]+\]|\w+))*)(?<args>[^;\r\n]*)", Options);
        private static readonly Regex NamedArgument = new Regex(@"^@\w+\s*=\s*", Options);
        private static readonly Regex Declaration = new Regex(@"^(?<name>@\w+)\s+\w+(?:\s*\([^()]*\))?(?:\s*=\s*(?<value>.+))?$", Options | RegexOptions.Singleline);
        private static readonly Regex Assignment = new Regex(@"^(?<name>@\w+)\s*=(?!=)\s*(?<value>.+)$", Options | RegexOptions.Singleline);
        private static readonly Regex UpdateTarget = new Regex(@"^UPDATE\s+(?<target>\[[^\]]+\]|\w+)\s+SET\s", Options);
        private static readonly Regex StatementStart = new Regex(@"\G(?:DECLARE|UPDATE|INSERT|DELETE|EXEC|EXECUTE|SELECT(?=\s+@\w+\s*=[^=]))\b", Options);

        // returnValue: the parameter an EXEC @name = proc ... assigns the procedure's result to.
        public static string Rewrite(string sql, out string returnValue)
        {
            if (DeclareBatch.IsMatch(sql))
            {
                sql = RewriteBatch(sql);
            }
            sql = RewriteTop(sql);
            sql = RewriteConvert(sql);
            sql = CountBig.Replace(sql, "COUNT(");
            sql = SelectAfterValues.Replace(sql, "$1;$2");
            // DBCC commands become a statement that does nothing, unlike SQL Server, where they
            // run; for example, DBCC CHECKIDENT reseeds an identity.
            sql = Dbcc.Replace(sql, "DO 0");
            string result = null;
            sql = Exec.Replace(sql, m =>
            {
                if (m.Groups["result"].Success)
                {
                    result = m.Groups["result"].Value;
                }
                // Named arguments lose their names and are passed by position, unlike SQL Server's
                // EXEC, which binds @name = value by name. They must therefore already be in the
                // procedure's parameter order.
                var arguments = SplitTopLevel(m.Groups["args"].Value, ',')
                    .Select(a => NamedArgument.Replace(a.Trim(), string.Empty))
                    .Where(a => a.Length > 0);
                return "CALL " + m.Groups["name"].Value + "(" + string.Join(", ", arguments) + ")";
            });
            returnValue = result;
            return sql;
        }

        // SELECT TOP (n) ... becomes SELECT ... LIMIT n, the LIMIT placed at the end of the
        // parenthesised scope the SELECT stands in.
        private static string RewriteTop(string sql)
        {
            for (var m = Top.Match(sql); m.Success; m = Top.Match(sql))
            {
                sql = sql.Remove(m.Index, m.Length);
                var end = FindScopeEnd(sql, m.Index);
                sql = sql.Insert(end, " LIMIT " + m.Groups["n"].Value);
            }
            return sql;
        }

        // CONVERT(type, x[, style]) becomes CAST(x AS type) with MariaDB's type names.
        private static string RewriteConvert(string sql)
        {
            var start = 0;
            for (var m = ConvertStart.Match(sql, start); m.Success; m = ConvertStart.Match(sql, start))
            {
                var open = m.Index + m.Length;
                var close = FindScopeEnd(sql, open);
                var arguments = SplitTopLevel(sql.Substring(open, close - open), ',');
                var type = arguments.Count >= 2 && close < sql.Length && sql[close] == ')' ? MapType(arguments[0].Trim()) : null;
                if (type == null)
                {
                    start = open;
                    continue;
                }
                // Only the first two arguments are kept, so a third style argument is dropped,
                // unlike SQL Server, where it selects the date or number format.
                var cast = "CAST(" + arguments[1].Trim() + " AS " + type + ")";
                sql = sql.Substring(0, m.Index) + cast + sql.Substring(close + 1);
                start = m.Index;
            }
            return sql;
        }

        private static string MapType(string sqlServerType)
        {
            var m = SqlServerType.Match(sqlServerType);
            if (!m.Success)
            {
                return null;
            }
            var size = m.Groups["size"].Value;
            switch (m.Groups["name"].Value.ToLowerInvariant())
            {
                case "int":
                case "bigint":
                case "smallint":
                case "tinyint":
                case "bit":
                    // bit and the sized integer types all become SIGNED. So CONVERT(bit, 5) gives
                    // 5 here where SQL Server gives 1, and values past a tinyint or smallint range
                    // do not overflow.
                    return "SIGNED";
                case "decimal":
                case "numeric":
                    return size.Length == 0 ? "DECIMAL(18,0)" : "DECIMAL(" + size + ")";
                case "money":
                    return "DECIMAL(19,4)";
                case "float":
                    return "DOUBLE";
                case "real":
                    return "FLOAT";
                case "char":
                case "nchar":
                case "varchar":
                case "nvarchar":
                case "text":
                case "ntext":
                    // A char type without a size becomes CHAR with no length limit, where SQL
                    // Server's CONVERT(varchar, x) cuts the value to 30 characters.
                    return size.Length == 0 || size.ToUpperInvariant() == "MAX" ? "CHAR" : "CHAR(" + size + ")";
                case "datetime":
                case "smalldatetime":
                    return "DATETIME(3)";
                case "datetime2":
                    return "DATETIME(6)";
                case "date":
                    return "DATE";
                case "time":
                    return "TIME(6)";
                case "uniqueidentifier":
                    return "CHAR(36)";
                default:
                    return null;
            }
        }

        // A T-SQL batch (DECLARE @v type = x, ...; SELECT @v = col ...; UPDATE alias SET ... FROM ...)
        // cut into statements and each written as MariaDB takes it.
        private static string RewriteBatch(string sql)
        {
            return string.Join(";\r\n", SplitStatements(sql).Select(RewriteStatement));
        }

        private static string RewriteStatement(string statement)
        {
            if (statement.StartsWith("declare", System.StringComparison.OrdinalIgnoreCase))
            {
                var declarations = SplitTopLevel(statement.Substring("declare".Length), ',').Select(d =>
                {
                    var m = Declaration.Match(d.Trim());
                    var value = m.Groups["value"].Success ? m.Groups["value"].Value.Trim() : "NULL";
                    // The declared type is dropped, so the MariaDB user variable keeps the value's
                    // own type with no conversion to the declared one. It also lives for the whole
                    // session, not only for the batch as a T-SQL variable does.
                    return m.Groups["name"].Value + " = " + value;
                });
                return "SET " + string.Join(", ", declarations);
            }
            if (statement.StartsWith("select", System.StringComparison.OrdinalIgnoreCase))
            {
                var from = IndexOfKeyword(statement, "FROM", 0);
                var end = from < 0 ? statement.Length : from;
                var assignments = SplitTopLevel(statement.Substring("select".Length, end - "select".Length), ',').Select(a =>
                {
                    var m = Assignment.Match(a.Trim());
                    return m.Groups["name"].Value + " := " + m.Groups["value"].Value.Trim();
                });
                return "SELECT " + string.Join(", ", assignments) + (from < 0 ? string.Empty : "\r\n" + statement.Substring(from));
            }
            var update = UpdateTarget.Match(statement);
            var fromIndex = IndexOfKeyword(statement, "FROM", 0);
            if (update.Success && fromIndex > 0)
            {
                var target = update.Groups["target"].Value;
                var setStart = update.Index + update.Length;
                var whereIndex = IndexOfKeyword(statement, "WHERE", fromIndex);
                var sourcesEnd = whereIndex < 0 ? statement.Length : whereIndex;
                var sets = SplitTopLevel(statement.Substring(setStart, fromIndex - setStart), ',').Select(s =>
                {
                    var item = s.Trim();
                    var equals = item.IndexOf('=');
                    var column = item.Substring(0, equals).Trim();
                    return (column.Contains(".") ? column : target + "." + column) + " = " + item.Substring(equals + 1).Trim();
                });
                return "UPDATE " + statement.Substring(fromIndex + "FROM".Length, sourcesEnd - fromIndex - "FROM".Length).Trim()
                    + "\r\nSET " + string.Join(", ", sets)
                    + (whereIndex < 0 ? string.Empty : "\r\n" + statement.Substring(whereIndex));
            }
            return statement;
        }

        // Statements of a batch start at a top-level ';' or at a line whose first word begins a
        // statement (DECLARE, UPDATE, INSERT, DELETE, EXEC, or SELECT @v = ...).
        private static List<string> SplitStatements(string sql)
        {
            var statements = new List<string>();
            var depth = 0;
            var start = 0;
            var lineStart = true;
            for (var i = 0; i < sql.Length; i++)
            {
                var skipped = Skip(sql, i);
                if (skipped != i)
                {
                    i = skipped - 1;
                    lineStart = false;
                    continue;
                }
                var c = sql[i];
                if (c == '\n')
                {
                    lineStart = true;
                    continue;
                }
                if (char.IsWhiteSpace(c))
                {
                    continue;
                }
                if (depth == 0 && (c == ';' || (lineStart && i > start && StatementStart.IsMatch(sql, i))))
                {
                    statements.Add(sql.Substring(start, i - start));
                    start = c == ';' ? i + 1 : i;
                }
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                lineStart = false;
            }
            statements.Add(sql.Substring(start));
            return statements.Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        // Index of the ')' that closes the scope holding position start, or of a top-level ';',
        // or the end of the text.
        private static int FindScopeEnd(string sql, int start)
        {
            var depth = 0;
            for (var i = start; i < sql.Length; i++)
            {
                var skipped = Skip(sql, i);
                if (skipped != i)
                {
                    i = skipped - 1;
                    continue;
                }
                var c = sql[i];
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    if (depth == 0)
                    {
                        return i;
                    }
                    depth--;
                }
                else if (c == ';' && depth == 0)
                {
                    return i;
                }
            }
            return sql.Length;
        }

        // Index of a top-level keyword (whole word, outside parentheses, quotes and comments).
        private static int IndexOfKeyword(string sql, string keyword, int start)
        {
            var depth = 0;
            for (var i = start; i < sql.Length; i++)
            {
                var skipped = Skip(sql, i);
                if (skipped != i)
                {
                    i = skipped - 1;
                    continue;
                }
                var c = sql[i];
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                else if (depth == 0
                    && string.Compare(sql, i, keyword, 0, keyword.Length, System.StringComparison.OrdinalIgnoreCase) == 0
                    && (i == 0 || !IsWordChar(sql[i - 1]))
                    && (i + keyword.Length == sql.Length || !IsWordChar(sql[i + keyword.Length])))
                {
                    return i;
                }
            }
            return -1;
        }

        private static List<string> SplitTopLevel(string text, char separator)
        {
            var parts = new List<string>();
            var depth = 0;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                var skipped = Skip(text, i);
                if (skipped != i)
                {
                    i = skipped - 1;
                    continue;
                }
                var c = text[i];
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                else if (c == separator && depth == 0)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        // Position after the quoted string, [identifier], "identifier" or comment starting at i;
        // i itself when none starts there.
        private static int Skip(string sql, int i)
        {
            var c = sql[i];
            if (c == '\'' || c == '"' || c == '[')
            {
                var close = c == '[' ? ']' : c;
                for (var j = i + 1; j < sql.Length; j++)
                {
                    if (sql[j] == close)
                    {
                        if (j + 1 < sql.Length && sql[j + 1] == close)
                        {
                            j++;
                            continue;
                        }
                        return j + 1;
                    }
                }
                return sql.Length;
            }
            if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
            {
                var end = sql.IndexOf('\n', i);
                return end < 0 ? sql.Length : end;
            }
            if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
            {
                var end = sql.IndexOf("*/", i + 2, System.StringComparison.Ordinal);
                return end < 0 ? sql.Length : end + 2;
            }
            return i;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@';
        }
    }
}
