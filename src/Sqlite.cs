/*
 * Builds SQL text and runs queries against one SQLite database file. DataInsert only assembles
 * INSERT statements as text and never executes them. SqliteHelpers holds a single connection that
 * Connect must open before any other call, and close disposes it. Most reads and writes take the
 * shared Global.lockSqlite, but Connect, CreateTable and close do not. Table and column names are
 * pasted into the SQL unchanged, while values are passed as parameters in the update and insert
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Accumulates literal INSERT statements for one table, with values inlined as quoted text.
/// </summary>
public class DataInsert
{
    public string TableName;

    /// <summary>
    /// One builder per added row, in the order the rows were added.
    /// </summary>
    public List<StringBuilder> Data = new List<StringBuilder>();
    public DataInsert(string _tablename)
    {
        this.TableName = _tablename;
    }

    /// <summary>
    /// Keys become the column list and values become quoted literals, both read in the dictionary's
    /// enumeration order. For example, {name: "O'Neil", age: null} gives INSERT INTO t (name, age)
    /// VALUES ('O''Neil', '');, so a null value is stored as an empty string.
    /// </summary>
    public void AddData(List<Dictionary<string, string>> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            Dictionary<string, string> dic = list[i];
            StringBuilder query = new StringBuilder();
            query.Append(
                "INSERT INTO " + this.TableName + " ("
            );
            bool firstColumn = true;

            foreach (var row in dic)
            {
                if (!firstColumn) query.Append(", ");
                query.Append(row.Key);
                firstColumn = false;
            }
            query.Append(") VALUES (");
            firstColumn = true;
            foreach (var row in dic)
            {
                if (!firstColumn) query.Append(", ");
                query.Append("'" + (row.Value ?? "").Replace("'", "''") + "'");
                firstColumn = false;
            }
            query.Append(");");
            this.Data.Add(query);
        }
    }
}
public class SqliteHelpers
{
    /// <summary>
    /// Stays null until Connect runs; every query method uses it without checking.
    /// </summary>
    public SQLiteConnection conn = null;

    /// <summary>
    /// When false, updateCellById writes nothing and returns false.
    /// </summary>
    public bool updateAlways = true;

    public SqliteHelpers()
    {

    }
    /// <summary>
    /// Always returns true; open failures surface as exceptions from SQLite instead.
    /// </summary>
    public bool Connect(string pathFileDb)
    {
        conn = new SQLiteConnection("Data Source=" + pathFileDb);
        conn.Open();
        using (var command = new SQLiteCommand(conn))
        {
            command.CommandText = "PRAGMA synchronous=OFF;";
            command.ExecuteNonQuery();

            command.CommandText = "PRAGMA count_changes=OFF;";
            command.ExecuteNonQuery();

            command.CommandText = "PRAGMA journal_mode=MEMORY;";
            command.ExecuteNonQuery();

            command.CommandText = "PRAGMA temp_store=MEMORY;";
            command.ExecuteNonQuery();
        }
        return true;
    }

    /// <summary>
    /// Returns one dictionary per row, keyed by column name. SQL NULL comes back as DBNull.Value,
    /// and a result with two columns of the same name throws on Add.
    /// </summary>
    public List<Dictionary<string, object>> ReadData(string query)
    {

        List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
        lock (Global.lockSqlite)
        {
            using (var command = new SQLiteCommand(query, this.conn))
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            dic.Add(reader.GetName(i), reader.GetValue(i));
                        }
                        list.Add(dic);
                    }
                }
            }
        }
        return list;
    }

    public bool updateCellById(string tableName, string columnName, int id, string newValue, bool keepOldValue = false)
    {
        lock (Global.lockSqlite)
        {
            // The check sits inside the lock, so a negative id or updateAlways set to false
            // returns false without any query being run.
            if (!this.updateAlways || id < 0)
            {
                return false;
            }
            // Only the value and the id are parameters here; the table and column names go into
            // the text as given.
            var updateSql = "UPDATE " + tableName + " SET " + columnName + " = @newValue WHERE id = @id";
            if (keepOldValue)
            {
                string selectSql = "SELECT " + columnName + " FROM " + tableName + " WHERE id = @id";
                using (SQLiteCommand sel_command = new SQLiteCommand(selectSql, conn))
                {
                    sel_command.Parameters.AddWithValue("@id", id);
                    // A NULL cell or a missing row gives "" and produces "a;"; other values are
                    // kept as text.
                    string oldValue = Convert.ToString(sel_command.ExecuteScalar());
                    // If the value is already an entry of the history nothing is written, yet true
                    // is returned.
                    if ((";" + oldValue).Contains(";" + newValue + ";"))
                    {
                        return true;
                    }
                    // The new value is prepended to the history, so an old value of "b;a" and a
                    // new value of "c" give "c;b;a".
                    newValue = newValue + ";" + oldValue;
                }

            }
            using (SQLiteCommand command = new SQLiteCommand(updateSql, conn))
            {
                command.Parameters.AddWithValue("@newValue", newValue);
                command.Parameters.AddWithValue("@id", id);
                command.ExecuteNonQuery();
            }
            return true;
        }
    }

    /// <summary>
    /// Builds a WHERE clause that matches rows whose column contains any of the strings. For
    /// example, ["a", ""] gives WHERE (instr(col, 'a') &gt; 0 OR col = ''). An empty entry is
    /// removed from the caller's own list and turned into an equality test, and a null or empty
    /// list gives "".
    /// </summary>
    public string whereOR(string columnname, List<string> list, string where = "WHERE")
    {
        if (list.empty())
        {
            return "";
        }
        StringBuilder strquery = new StringBuilder();
        string them = "";
        if (list.Contains(""))
        {
            list.Remove("");
            them = columnname + " = ''";
        }
        if (!list.empty())
        {
            foreach (string text in list)
            {
                strquery.Append("instr(" + columnname + ", '" + (text ?? "").Replace("'", "''") + "') > 0 OR ");
            }
            if (them == "")
            {
                // Without the equality test the trailing " OR " (4 characters) is cut; with it,
                // that OR joins the equality test onto the clause.
                strquery.Length -= 4;
            }
        }
        string str_query = where + " (" + strquery.ToString() + them + ")";
        return str_query;
    }
    /// <summary>
    /// Pages are 1-based: page 3 with 100 rows appends LIMIT 100 OFFSET 200. A page of 0 or less
    /// runs the query unchanged, so the query text must not already end in a semicolon or a LIMIT.
    /// </summary>
    public List<Dictionary<string, object>> ReadDataPage(string query, int sopage = 1, int so_dong_lay = 100)
    {
        if(sopage > 0)
        {
            int start = (sopage - 1) * so_dong_lay;
            query += " LIMIT " + so_dong_lay.ToString() + " OFFSET " + start.ToString();
        }
        
        return ReadData(query);
    }

    public bool CreateTable(string tableName, string NameType)
    {
        using (var command = new SQLiteCommand(conn))
        {
            // NameType is column definition text placed after the ID column. Because of IF NOT
            // EXISTS, an existing table is left as it is even when its columns differ.
            command.CommandText = "CREATE TABLE IF NOT EXISTS " + tableName + " (ID INTEGER PRIMARY KEY AUTOINCREMENT, " + NameType + ");";
            command.ExecuteNonQuery();
        }
        return true;
    }

    public bool addColumn(string tableName, string columnName)
    {
        lock (Global.lockSqlite)
        {
            // Kiểm tra nếu khóa đã tồn tại
            bool columnExists = false;
            // Each row of table_info describes one existing column, and its "name" field holds the
            // column name.
            using (var cmdCheckColumn = new SQLiteCommand(
            "PRAGMA table_info(" + tableName + ")", this.conn))
            using (var reader = cmdCheckColumn.ExecuteReader())
            {
                while (reader.Read())
                {
                    string existingColumnName = reader["name"].ToString();
                    if (existingColumnName == columnName)
                    {
                        columnExists = true;
                        break;
                    }
                }
                reader.Close();
            }

            // Nếu khóa không tồn tại, thêm cột mới
            if (!columnExists)
            {
                // Existing rows get '' in the new column; the method returns true whether or not a
                // column was added.
                using (var cmdAlterTable = new SQLiteCommand(
                    "ALTER TABLE " + tableName + " ADD COLUMN " + columnName + " TEXT DEFAULT ''", this.conn))
                {
                    cmdAlterTable.ExecuteNonQuery();
                }
            }
        }
        return true;
    }

    public bool DeleteBatchData(string tableName, List<int> listID)
    {
        lock (Global.lockSqlite)
        {
            // Ids are joined as numbers, so [3, 5] gives WHERE id IN (3,5).
            var cmdText = "DELETE FROM " + tableName + " WHERE id IN (" + string.Join(",", listID) + ")";
            using (SQLiteCommand cmd = new SQLiteCommand(cmdText, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }
        return true;
    }

    /// <summary>
    /// Writes the selected rows to outputPath as CSV, with a header row, without the ID column, and
    /// with datecreate reduced to its year. The file is overwritten. NULL cells are written as
    /// empty fields.
    /// </summary>
    public bool SaveDataToFile(string tableName, List<int> ids, string outputPath)
    {
        lock (Global.lockSqlite)
        {
            var cmdText = "SELECT * FROM " + tableName + " WHERE id IN (" + string.Join(",", ids) + ")";
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmdText, conn))
            {
                DataTable dataTable = new DataTable();
                adapter.Fill(dataTable);


                var selectedColumns = dataTable.Columns.Cast<DataColumn>()
                        .Where(col => col.ColumnName != "ID")
                        .Select(col => col.ColumnName)
                .ToList();

                using (StreamWriter writer = new StreamWriter(outputPath))
                {
                    writer.WriteLine(string.Join(",", selectedColumns));

                    foreach (DataRow row in dataTable.Rows)
                    {
                        var rowValues = row.ItemArray
                                            .Where((val, index) => index != dataTable.Columns.IndexOf("ID")) // Loại bỏ cột "ID"
                                            .ToArray();
                        // The index is taken from the full table, while rowValues no longer
                        // contains ID, hence the -1. With columns ID, name and datecreate, index 2
                        // maps to rowValues[1].
                        int datecreateIndex = dataTable.Columns.IndexOf("datecreate");
                        if(datecreateIndex != -1)
                        {
                            // The first run of four digits is kept, so "12/05/2021 10:00" becomes
                            // "2021"; a value with no such run is left unchanged.
                            string year = System.Text.RegularExpressions.Regex.Match(rowValues[datecreateIndex - 1].ToString(), @"(\d{4})").Groups[1].Value;
                            if(year != "")
                            {
                                rowValues[datecreateIndex - 1] = year;
                            }
                        }

                        // A value holding a comma, quote or line break is quoted, its quotes doubled.
                        writer.WriteLine(string.Join(",", rowValues.Select(val => val.ToString()).Select(text => text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0
                            ? text : "\"" + text.Replace("\"", "\"\"") + "\"")));
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Each value is bound to a parameter named "@" plus its column name, so column names must also
    /// be valid parameter names. Returns false, without touching the database, when the arrays
    /// differ in length or are empty.
    /// </summary>
    public bool InsertRow(string tableName, string[] columnNames, string[] rowData)
    {
        if (rowData.Length == 0 || columnNames.Length != rowData.Length)
        {
            return false;
        }
        lock (Global.lockSqlite)
        {
            string columns = string.Join(", ", columnNames);
            string parameters = string.Join(", ", columnNames.Select(c => "@" + c));

            using (var cmd = this.conn.CreateCommand())
            {
                for (int i = 0; i < columnNames.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@" + columnNames[i], rowData[i]);
                }
                cmd.CommandText = "INSERT INTO " + tableName + " (" + columns + ") VALUES (" + parameters + ")";
                cmd.ExecuteNonQuery();
            }
        }
        return true;
    }

    /// <summary>
    /// All rows go in through one reused command inside one transaction. If any insert throws, the
    /// transaction is disposed without Commit and none of the rows are kept.
    /// </summary>
    public bool InsertBatchData(string tableName, string[] columnNames, List<string[]> rows)
    {
        if (rows.Count == 0 || columnNames.Length == 0)
        {
            return false;
        }
        var columns = string.Join(", ", columnNames);
        lock (Global.lockSqlite)
        {
            using (var transaction = this.conn.BeginTransaction())
            using (var command = this.conn.CreateCommand())
            {
                var numParams = columnNames.Length;

                // Parameters are positional (@value0, @value1, …), so column names need not be
                // valid parameter names.
                for (var i = 0; i < numParams; i++)
                    command.Parameters.Add(string.Format("@value{0}", i), DbType.String);

                var parameters = string.Join(", ", Enumerable.Range(0, columnNames.Length).Select(i => string.Format("@value{0}", i)));
                command.CommandText = "INSERT INTO " + tableName + " (" + columns + ") VALUES (" + parameters + ")";

                foreach (string[] row in rows)
                {
                    for (var i = 0; i < numParams; i++)
                    {
                        string rowData = "";
                        // Short rows are padded with "" and extra values are ignored: with columns
                        // [a, b, c], the row ["x"] stores a = "x", b = "" and c = "".
                        if (row.Length > i)
                        {
                            rowData = row[i];
                        }
                        command.Parameters[i].Value = rowData;
                    }
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }
        return true;
    }

    /// <summary>
    /// Each dictionary entry becomes one UPDATE of columnName to the value for the row with that
    /// id, all inside one transaction. An empty dictionary returns false.
    /// </summary>
    public bool UpdateBatchData(string tableName, string columnName, Dictionary<int, string> idStatusPairs)
    {
        if (idStatusPairs.Count == 0)
        {
            return false;
        }
        lock (Global.lockSqlite)
        {
            using (var transaction = conn.BeginTransaction())
            using (var command = conn.CreateCommand())
            {
                foreach (var pair in idStatusPairs)
                {
                    int id = pair.Key;
                    string status = pair.Value;
                    // The command is reused, so the previous pair's parameters are cleared before
                    // the new ones are added.
                    command.Parameters.Clear();
                    command.CommandText = "UPDATE " + tableName + " SET " + columnName + " = @status WHERE id = @id";
                    command.Parameters.AddWithValue("@status", status);
                    command.Parameters.AddWithValue("@id", id);
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }
        return true;
    }
    public void close()
    {
        // Requires a prior Connect, since conn is used without a null check.
        this.conn.Close();
        this.conn.Dispose();
    }
}
