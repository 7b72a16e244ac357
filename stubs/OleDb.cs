// Stand-in for OLE DB / SQL Server: the few System.Data.OleDb members that
// PublicFun.DataBase calls, handing the work on to PostgreSQL through Npgsql.
// The SQLOLEDB connection string is mapped to an Npgsql one, and the T-SQL
// subset the code uses is rewritten before it is sent: "select [distinct] top n"
// becomes "limit n" at the end of the same parenthesis level, INSERT without
// INTO and DELETE without FROM get the missing word, a number glued to a
// keyword ("5and") gets a space, a time with no date (' 0:00:00') gets the
// date 1900-01-01, and "?" parameters become @p1..@pn (Npgsql 4
// has no positional binding; it sends them to PostgreSQL as $1..$n), untyped.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal NpgsqlConnection Conn;

        public OleDbConnection(string connectionString)
        {
            Conn = new NpgsqlConnection(MapConnStr(connectionString));
        }

        public void Open()
        {
            Conn.Open();
        }

        public void Close()
        {
            Conn.Close();
        }

        public void Dispose()
        {
            Conn.Dispose();
        }

        //SQLOLEDB: Provider, Data Source (host or host,port), Initial Catalog, User ID, Password
        public static string MapConnStr(string oleStr)
        {
            NpgsqlConnectionStringBuilder b = new NpgsqlConnectionStringBuilder();
            foreach (string part in (oleStr ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0)
                    continue;
                string key = part.Substring(0, eq).Trim().ToLowerInvariant();
                string value = part.Substring(eq + 1).Trim();
                if (key == "data source")
                {
                    int comma = value.IndexOf(',');
                    if (comma >= 0)
                    {
                        b.Port = int.Parse(value.Substring(comma + 1).Trim());
                        value = value.Substring(0, comma).Trim();
                    }
                    b.Host = value;
                }
                else if (key == "initial catalog")
                    b.Database = value;
                else if (key == "user id")
                    b.Username = value;
                else if (key == "password")
                    b.Password = value;
            }
            b.Pooling = true;
            return b.ConnectionString;
        }
    }

    public class OleDbParameterCollection
    {
        internal List<object> Values = new List<object>();

        //OLE DB parameters are positional: the name is not used
        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(value);
        }
    }

    public class OleDbCommand : IDisposable
    {
        private string sql;
        public OleDbConnection Connection;
        public OleDbParameterCollection Parameters = new OleDbParameterCollection();

        public OleDbCommand(string cmdText)
        {
            sql = cmdText;
        }

        internal NpgsqlCommand Make()
        {
            NpgsqlCommand cmd = new NpgsqlCommand(TSql.Translate(sql), Connection.Conn);
            int n = 0;
            foreach (object value in Parameters.Values)
            {
                //untyped: PostgreSQL infers the type from where the parameter stands
                NpgsqlParameter p = new NpgsqlParameter();
                p.ParameterName = "p" + (++n);
                p.NpgsqlDbType = NpgsqlDbType.Unknown;
                p.Value = value == null || value == DBNull.Value ? (object)DBNull.Value : Convert.ToString(value);
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        public int ExecuteNonQuery()
        {
            using (NpgsqlCommand cmd = Make())
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar()
        {
            using (NpgsqlCommand cmd = Make())
            {
                return cmd.ExecuteScalar();
            }
        }

        public void Dispose()
        {
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        private OleDbCommand command;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            command = new OleDbCommand(selectCommandText);
            command.Connection = selectConnection;
        }

        public int Fill(DataSet dataSet)
        {
            return Fill(dataSet, 0, 0, "Table");
        }

        //skips startRecord rows, then takes maxRecords rows (0: all the rest)
        public int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable)
        {
            DataTable dt = dataSet.Tables[srcTable];
            if (dt == null)
                dt = dataSet.Tables.Add(srcTable);
            int count = 0;
            using (NpgsqlCommand cmd = command.Make())
            using (NpgsqlDataReader reader = cmd.ExecuteReader())
            {
                int n = reader.FieldCount;
                bool[] asText = new bool[n];
                if (dt.Columns.Count == 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        string name = reader.GetName(i);
                        string unique = name;
                        for (int k = 1; dt.Columns.Contains(unique); k++)
                            unique = name + k;
                        Type type = reader.GetFieldType(i);
                        string pgType = reader.GetDataTypeName(i);
                        if (type == null || pgType == "citext" || pgType == "text")
                        {
                            type = typeof(string);
                            asText[i] = true;
                        }
                        dt.Columns.Add(unique, type);
                    }
                }
                int row = 0;
                while (reader.Read())
                {
                    if (row++ < startRecord)
                        continue;
                    if (maxRecords > 0 && count >= maxRecords)
                        break;
                    object[] values = new object[n];
                    for (int i = 0; i < n; i++)
                    {
                        if (reader.IsDBNull(i))
                            values[i] = DBNull.Value;
                        else if (asText[i])
                            values[i] = reader.GetString(i);
                        else
                            values[i] = reader.GetValue(i);
                    }
                    dt.Rows.Add(values);
                    count++;
                }
            }
            return count;
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    //rewrites the T-SQL subset the code uses into PostgreSQL
    public static class TSql
    {
        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        //reads the word (letters, digits, _) at i; "" if none
        private static string WordAt(string s, int i)
        {
            int j = i;
            while (j < s.Length && IsWordChar(s[j]))
                j++;
            return s.Substring(i, j - i);
        }

        private static int SkipSpace(string s, int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i]))
                i++;
            return i;
        }

        //appends " limit n" for the level that ends, before any trailing ";"
        private static void EndLevel(StringBuilder sb, int limit)
        {
            if (limit < 0)
                return;
            int end = sb.Length;
            while (end > 0 && (char.IsWhiteSpace(sb[end - 1]) || sb[end - 1] == ';'))
                end--;
            sb.Insert(end, " limit " + limit);
        }

        public static string Translate(string sql)
        {
            StringBuilder sb = new StringBuilder();
            List<int> limits = new List<int>();  //pending limit per parenthesis level, -1 none
            limits.Add(-1);
            int param = 0;
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\'' || c == '"')
                {
                    //string literal ('' escapes) or quoted name: copied as is
                    int j = i + 1;
                    while (j < sql.Length)
                    {
                        if (sql[j] == c)
                        {
                            if (j + 1 < sql.Length && sql[j + 1] == c)
                                j += 2;
                            else
                                break;
                        }
                        else
                            j++;
                    }
                    j = Math.Min(j + 1, sql.Length);
                    //a time with no date (' 0:00:00'): SQL Server reads it as on 1900-01-01
                    string lit = sql.Substring(i, j - i);
                    sb.Append(c == '\'' && Regex.IsMatch(lit, @"^' +\d{1,2}:\d\d:\d\d'$") ? "'1900-01-01" + lit.Substring(1) : lit);
                    i = j;
                }
                else if (c == '(')
                {
                    limits.Add(-1);
                    sb.Append(c);
                    i++;
                }
                else if (c == ')')
                {
                    if (limits.Count > 1)
                    {
                        EndLevel(sb, limits[limits.Count - 1]);
                        limits.RemoveAt(limits.Count - 1);
                    }
                    sb.Append(c);
                    i++;
                }
                else if (c == '?')
                {
                    param++;
                    sb.Append("@p" + param);
                    i++;
                    if (i < sql.Length && IsWordChar(sql[i]))
                        sb.Append(' ');
                }
                else if (char.IsDigit(c))
                {
                    //a number that starts a token; a space if a keyword is glued to it ("5and")
                    int j = i;
                    while (j < sql.Length && char.IsDigit(sql[j]))
                        j++;
                    sb.Append(sql, i, j - i);
                    i = j;
                    if (i < sql.Length && (char.IsLetter(sql[i]) || sql[i] == '_'))
                    {
                        bool exponent = (sql[i] == 'e' || sql[i] == 'E') && i + 1 < sql.Length && char.IsDigit(sql[i + 1]);
                        if (!exponent)
                            sb.Append(' ');
                    }
                }
                else if (IsWordChar(c))
                {
                    string word = WordAt(sql, i);
                    string lower = word.ToLowerInvariant();
                    sb.Append(word);
                    i += word.Length;
                    int j = SkipSpace(sql, i);
                    string next = WordAt(sql, j).ToLowerInvariant();
                    if (lower == "select")
                    {
                        if (next == "distinct")
                        {
                            sb.Append(sql, i, j - i + next.Length);
                            i = j + next.Length;
                            j = SkipSpace(sql, i);
                            next = WordAt(sql, j).ToLowerInvariant();
                        }
                        //"top n" (the paging may have put a second one in): the smallest wins
                        while (next == "top")
                        {
                            int k = SkipSpace(sql, j + 3);
                            string num = WordAt(sql, k);
                            int n;
                            if (k == j + 3 || !int.TryParse(num, out n))
                                break;
                            int old = limits[limits.Count - 1];
                            limits[limits.Count - 1] = old < 0 ? n : Math.Min(old, n);
                            i = k + num.Length;
                            j = SkipSpace(sql, i);
                            next = WordAt(sql, j).ToLowerInvariant();
                        }
                    }
                    else if (lower == "insert" && next != "into")
                        sb.Append(" into");
                    else if (lower == "delete" && next != "from")
                        sb.Append(" from");
                }
                else
                {
                    sb.Append(c);
                    i++;
                }
            }
            while (limits.Count > 1)
            {
                //unbalanced "(": close the open levels' limits where the text ends
                EndLevel(sb, limits[limits.Count - 1]);
                limits.RemoveAt(limits.Count - 1);
            }
            EndLevel(sb, limits[0]);
            return sb.ToString();
        }
    }
}
