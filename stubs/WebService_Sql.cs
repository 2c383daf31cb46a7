// 替身（stand-in）：公司 SQL Web 服务的客户端 WebService_Sql。
// 生产环境中它把 T-SQL 交给 SQL Server 执行；这里两者都没有，所以在本地 SQLite 文件
// （App_Data/WebService_Sql.db，由 stubs/schema.sql 建立）上通过 Mono.Data.Sqlite 执行同样的 T-SQL。
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

/// <summary>
/// SQL 数据服务（替身）
/// </summary>
public class WebService_Sql
{
    private static readonly object Sync = new object();
    private static List<string> schema;
    private static Dictionary<string, Procedure> procedures;
    private static readonly Regex Starts = new Regex(@"^(SELECT|INSERT|UPDATE|DELETE|IF|ELSE|BEGIN|END|DECLARE|EXEC|CREATE)\b", RegexOptions.IgnoreCase);

    #region 数据服务接口

    /// <summary>
    /// 执行语句，每个返回列的语句一个 DataTable
    /// </summary>
    public DataSet getds(string sql)
    {
        DataSet ds = new DataSet();
        using (SqliteConnection conn = Open())
        {
            RunAll(Split(sql), new Batch(conn, ds));
        }
        return ds;
    }

    /// <summary>
    /// 执行语句，返回第一个结果的第一行第一列
    /// </summary>
    public string getstring(string sql)
    {
        DataSet ds = getds(sql);
        if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
        {
            return "";
        }
        return ds.Tables[0].Rows[0][0].ToString();
    }

    /// <summary>
    /// 保存数据：表名即数据库表，ID 大于 0 的行修改，其余新增，同一事务
    /// </summary>
    public bool DataSave(DataSet ds, ref string res)
    {
        try
        {
            using (SqliteConnection conn = Open())
            using (SqliteTransaction tran = conn.BeginTransaction())
            {
                foreach (DataTable dt in ds.Tables)
                {
                    string cols = "", vals = "", sets = "";
                    foreach (DataColumn col in dt.Columns)
                    {
                        if (col.ColumnName == "ID")
                        {
                            continue;
                        }
                        cols += (cols == "" ? "" : ",") + col.ColumnName;
                        vals += (vals == "" ? "@" : ",@") + col.ColumnName;
                        sets += (sets == "" ? "" : ",") + col.ColumnName + " = @" + col.ColumnName;
                    }
                    foreach (DataRow row in dt.Rows)
                    {
                        string sql = Convert.ToInt64(row["ID"]) > 0
                            ? "UPDATE " + dt.TableName + " SET " + sets + " WHERE ID = @ID"
                            : "INSERT INTO " + dt.TableName + " (" + cols + ") VALUES (" + vals + ")";
                        using (SqliteCommand cmd = new SqliteCommand(sql, conn, tran))
                        {
                            foreach (DataColumn col in dt.Columns)
                            {
                                cmd.Parameters.AddWithValue("@" + col.ColumnName, row[col]);
                            }
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                tran.Commit();
            }
            return true;
        }
        catch (Exception ex)
        {
            res = ex.Message;
            return false;
        }
    }

    #endregion

    #region 数据库与存储过程

    private class Procedure
    {
        public List<string> Params = new List<string>();
        public List<string> Body = new List<string>();
    }

    private class Batch
    {
        public SqliteConnection Conn;
        public DataSet Ds;
        public Dictionary<string, object> Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Batch(SqliteConnection conn, DataSet ds)
        {
            Conn = conn;
            Ds = ds;
        }
    }

    /// <summary>
    /// 打开数据库，文件不存在时按 schema.sql 建立
    /// </summary>
    private static SqliteConnection Open()
    {
        lock (Sync)
        {
            if (procedures == null)
            {
                LoadSchema();
            }
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "WebService_Sql.db");
            bool create = !File.Exists(file);
            if (create)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
            }
            SqliteConnection conn = new SqliteConnection("Data Source=" + file);
            conn.Open();
            if (create)
            {
                using (SqliteTransaction tran = conn.BeginTransaction())
                {
                    foreach (string st in schema)
                    {
                        new SqliteCommand(st, conn, tran).ExecuteNonQuery();
                    }
                    tran.Commit();
                }
            }
            return conn;
        }
    }

    /// <summary>
    /// 读取 schema.sql：第一个 CREATE PROCEDURE 之前是表、视图和数据，之后每个 CREATE PROCEDURE 带着它的语句
    /// </summary>
    private static void LoadSchema()
    {
        string text;
        using (StreamReader reader = new StreamReader(typeof(WebService_Sql).Assembly.GetManifestResourceStream("schema.sql")))
        {
            text = reader.ReadToEnd();
        }
        List<string> tables = new List<string>();
        Dictionary<string, Procedure> procs = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
        Procedure proc = null;
        foreach (string st in Split(text))
        {
            Match m = Regex.Match(st, @"^CREATE\s+PROCEDURE\s+(\w+)(.*)\bAS\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
            {
                proc = new Procedure();
                foreach (Match p in Regex.Matches(m.Groups[2].Value, @"@\w+"))
                {
                    proc.Params.Add(p.Value);
                }
                procs[m.Groups[1].Value] = proc;
            }
            else if (proc != null)
            {
                proc.Body.Add(st);
            }
            else
            {
                tables.Add(st);
            }
        }
        schema = tables;
        procedures = procs;
    }

    #endregion

    #region T-SQL 执行

    /// <summary>
    /// 按行拆分语句：行首关键字（括号外）开始新语句，UNION ALL 之后的 SELECT 除外
    /// </summary>
    private static List<string> Split(string text)
    {
        List<StringBuilder> parts = new List<StringBuilder>();
        int depth = 0;
        bool quoted = false;
        string prev = "";
        // Statements are cut at line starts: a line beginning with one of the Starts keywords,
        // outside quotes and brackets, opens a new statement. Two statements written on one line
        // therefore stay one here, whereas SQL Server parses a batch by its grammar.
        foreach (string raw in text.Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("--"))
            {
                continue;
            }
            bool union = prev.EndsWith("UNION ALL", StringComparison.OrdinalIgnoreCase) && line.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase);
            if (parts.Count == 0 || (depth == 0 && !quoted && !union && Starts.IsMatch(line)))
            {
                Match m = Regex.Match(line, @"^ELSE\s+(\S.*)$", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    parts.Add(new StringBuilder("ELSE"));
                    line = m.Groups[1].Value;
                }
                parts.Add(new StringBuilder());
            }
            parts[parts.Count - 1].AppendLine(line);
            foreach (char c in line)
            {
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '(')
                {
                    depth++;
                }
                else if (!quoted && c == ')')
                {
                    depth--;
                }
            }
            prev = line;
        }
        return parts.ConvertAll(p => p.ToString().Trim());
    }

    private static void RunAll(List<string> statements, Batch b)
    {
        int i = 0;
        while (i < statements.Count)
        {
            i = Run(statements, i, true, b);
        }
    }

    /// <summary>
    /// 执行（run 为 false 时跳过）一条语句、BEGIN … END 块或 IF … ELSE，返回下一条的位置
    /// </summary>
    private static int Run(List<string> s, int i, bool run, Batch b)
    {
        string word = Regex.Match(s[i], @"^\w+").Value.ToUpper();
        if (word == "BEGIN")
        {
            i++;
            while (Regex.Match(s[i], @"^\w+").Value.ToUpper() != "END")
            {
                i = Run(s, i, run, b);
            }
            return i + 1;
        }
        if (word == "IF")
        {
            bool yes = run && Convert.ToInt64(Scalar(b, "SELECT " + s[i].Substring(2))) != 0;
            i = Run(s, i + 1, yes, b);
            if (i < s.Count && s[i].ToUpper() == "ELSE")
            {
                i = Run(s, i + 1, run && !yes, b);
            }
            return i;
        }
        if (run)
        {
            Statement(s[i], b);
        }
        return i + 1;
    }

    private static void Statement(string st, Batch b)
    {
        // Only the name is recorded and the value starts as null; a type or an = initializer after
        // DECLARE is ignored, whereas SQL Server would assign that initial value.
        Match m = Regex.Match(st, @"^DECLARE\s+(@\w+)", RegexOptions.IgnoreCase);
        if (m.Success)
        {
            b.Vars[m.Groups[1].Value] = null;
            return;
        }
        m = Regex.Match(st, @"^SELECT\s+(@\w+)\s*=\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (m.Success)
        {
            b.Vars[m.Groups[1].Value] = Scalar(b, "SELECT " + m.Groups[2].Value);
            return;
        }
        m = Regex.Match(st, @"^EXEC\s+\[?(\w+)\]?(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (m.Success)
        {
            Procedure proc;
            if (!procedures.TryGetValue(m.Groups[1].Value, out proc))
            {
                throw new Exception("Could not find stored procedure '" + m.Groups[1].Value + "'.");
            }
            Batch inner = new Batch(b.Conn, b.Ds);
            MatchCollection args = Regex.Matches(m.Groups[2].Value, @"'((?:[^']|'')*)'|[^,\s]+");
            // Arguments are bound by position only, and a parameter with no argument gets null;
            // SQL Server also accepts @name = value arguments and uses a parameter's declared
            // default, and this loop does neither.
            for (int k = 0; k < proc.Params.Count; k++)
            {
                inner.Vars[proc.Params[k]] = k >= args.Count ? null
                    : args[k].Groups[1].Success ? args[k].Groups[1].Value.Replace("''", "'")
                    : args[k].Value.StartsWith("@") ? b.Vars[args[k].Value] : args[k].Value;
            }
            RunAll(proc.Body, inner);
            return;
        }
        using (SqliteCommand cmd = Command(b, st))
        using (SqliteDataReader reader = cmd.ExecuteReader())
        {
            if (reader.FieldCount == 0)
            {
                return;
            }
            DataTable dt = new DataTable();
            for (int c = 0; c < reader.FieldCount; c++)
            {
                dt.Columns.Add(reader.GetName(c));
            }
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                reader.GetValues(values);
                dt.Rows.Add(values);
            }
            b.Ds.Tables.Add(dt);
        }
    }

    private static object Scalar(Batch b, string sql)
    {
        using (SqliteCommand cmd = Command(b, sql))
        {
            return cmd.ExecuteScalar();
        }
    }

    /// <summary>
    /// 把 T-SQL 改写成 SQLite 能执行的语句，并绑定用到的变量
    /// </summary>
    private static SqliteCommand Command(Batch b, string sql)
    {
        // The NOLOCK hint is dropped because SQLite has no table hints; on SQL Server it would
        // read without taking shared locks.
        sql = Regex.Replace(sql, @"WITH\s*\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
        sql = sql.Replace("[BQDY].ZENLEREN_BQDY.dbo.", "");
        sql = Regex.Replace(sql, @"\bISNULL\(", "IFNULL(", RegexOptions.IgnoreCase);
        StringBuilder text = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < sql.Length; i++)
        {
            if (sql[i] == '\'')
            {
                quoted = !quoted;
            }
            // A + becomes || only beside a quoted literal; a + between two string columns or
            // variables stays numeric addition in SQLite, while SQL Server would concatenate them.
            if (sql[i] == '+' && !quoted && (sql.Substring(0, i).TrimEnd().EndsWith("'") || sql.Substring(i + 1).TrimStart().StartsWith("'")))
            {
                text.Append("||");
            }
            else
            {
                text.Append(sql[i]);
            }
        }
        SqliteCommand cmd = new SqliteCommand(text.ToString(), b.Conn);
        foreach (KeyValuePair<string, object> v in b.Vars)
        {
            if (Regex.IsMatch(cmd.CommandText, v.Key + @"\b", RegexOptions.IgnoreCase))
            {
                cmd.Parameters.AddWithValue(v.Key, v.Value ?? DBNull.Value);
            }
        }
        return cmd;
    }

    #endregion
}
