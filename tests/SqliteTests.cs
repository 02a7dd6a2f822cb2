/*
 * Tests SqliteHelpers on a fresh temporary database per test, each with an items table of name,
 * tags and datecreate. The tests cover inserts with mismatched value counts, reads and paging,
 * whereOR filters, updates that append to a cell, batch update and delete, adding columns and CSV
 * export, plus the SQL text built by DataInsert.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class SqliteTests
{
    private static SqliteHelpers open()
    {
        var db = new SqliteHelpers();
        // GetTempFileName creates an empty file, which SQLite opens as a new database.
        db.Connect(Path.GetTempFileName());
        // The tests also rely on an id column numbered 1, 2, 3 in insert order.
        db.CreateTable("items", "name TEXT, tags TEXT, datecreate TEXT");
        return db;
    }

    private static List<object> column(SqliteHelpers db, string query, string name)
    {
        // Each row is a dictionary keyed by column name.
        return db.ReadData(query).Select(row => row[name]).ToList();
    }

    [Fact]
    public void InsertReadPageAndFilter()
    {
        var db = open();
        Assert.True(db.InsertRow("items", new[] { "name", "tags" }, new[] { "a", "red" }));
        // Two values for one column make InsertRow return false.
        Assert.False(db.InsertRow("items", new[] { "name" }, new[] { "b", "c" }));
        // A short row is accepted: c gets tags '' rather than NULL, as the WHERE tags = '' query
        // shows.
        Assert.True(db.InsertBatchData("items", new[] { "name", "tags" }, new List<string[]> { new[] { "b", "blue" }, new[] { "c" } }));
        // An empty batch returns false.
        Assert.False(db.InsertBatchData("items", new[] { "name" }, new List<string[]>()));
        Assert.Equal(new object[] { "a", "b", "c" }, column(db, "SELECT * FROM items", "name"));
        Assert.Equal(new object[] { "c" }, column(db, "SELECT * FROM items WHERE tags = ''", "name"));
        // With three rows and a page size of 2, the second page holds only c.
        Assert.Equal(new object[] { "c" }, db.ReadDataPage("SELECT * FROM items", 2, 2).Select(r => r["name"]));
        // Arguments 0 and 1 still return all three rows.
        Assert.Equal(3, db.ReadDataPage("SELECT * FROM items", 0, 1).Count);

        var where = db.whereOR("tags", new List<string> { "re", "blu" });
        // instr is a case-sensitive substring test, and each term is quoted into the SQL text.
        Assert.Equal("WHERE (instr(tags, 're') > 0 OR instr(tags, 'blu') > 0)", where);
        Assert.Equal(new object[] { "a", "b" }, column(db, "SELECT * FROM items " + where, "name"));
        where = db.whereOR("tags", new List<string> { "re", "" });
        Assert.Equal(new object[] { "a", "c" }, column(db, "SELECT * FROM items " + where, "name"));
        // No terms give an empty string, so the query is left unfiltered.
        Assert.Equal("", db.whereOR("tags", new List<string>()));
        db.close();
    }

    [Fact]
    public void UpdateDeleteAndColumns()
    {
        var db = open();
        db.InsertBatchData("items", new[] { "name", "tags" }, new List<string[]> { new[] { "a", "" }, new[] { "b", "" }, new[] { "c", "" } });
        Assert.True(db.updateCellById("items", "tags", 1, "ax", true));
        Assert.True(db.updateCellById("items", "tags", 1, "x", true));
        Assert.True(db.updateCellById("items", "tags", 1, "ax", true));
        // The cell ends as "x;ax;": each value is stored once with ";" after it, and "x" is added
        // even though "ax" contains it.
        Assert.Equal("x;ax;", db.ReadData("SELECT tags FROM items WHERE id = 1")[0]["tags"]);
        Assert.True(db.updateCellById("items", "datecreate", 2, "d", true));
        // datecreate gets the same appending: "d" is stored as "d;".
        Assert.Equal("d;", db.ReadData("SELECT datecreate FROM items WHERE id = 2")[0]["datecreate"]);
        db.updateAlways = false;
        // With updateAlways false this call returns false.
        Assert.False(db.updateCellById("items", "tags", 1, "z"));
        db.updateAlways = true;

        // The dictionary keys are row ids.
        Assert.True(db.UpdateBatchData("items", "name", new Dictionary<int, string> { { 2, "B" }, { 3, "C" } }));
        Assert.True(db.DeleteBatchData("items", new List<int> { 1, 3 }));
        // Rows 1 and 3 are deleted, so only row 2, renamed B, remains.
        Assert.Equal(new object[] { "B" }, column(db, "SELECT * FROM items", "name"));

        db.addColumn("items", "note");
        // Adding an existing column again must not throw; existing rows read the new column as "".
        db.addColumn("items", "note");
        Assert.Equal("", db.ReadData("SELECT note FROM items")[0]["note"]);
        db.close();
    }

    [Fact]
    public void SaveDataToFileWritesCsvWithoutIdAndWithYear()
    {
        var db = open();
        db.InsertRow("items", new[] { "name", "tags", "datecreate" }, new[] { "a", "t,\"u\"", "05/03/2021 10:00" });
        var csv = Path.GetTempFileName();
        db.SaveDataToFile("items", new List<int> { 1 }, csv);
        db.close();
        // The CSV leaves out id, wraps the value holding a comma and quotes in quotes with the
        // inner quotes doubled, and cuts datecreate to the year.
        Assert.Equal(new[] { "name,tags,datecreate", "a,\"t,\"\"u\"\"\",2021" }, File.ReadAllLines(csv));
    }

    [Fact]
    public void DataInsertBuildsStatementsWithQuotedValues()
    {
        var insert = new DataInsert("items");
        insert.AddData(new List<Dictionary<string, string>> { new Dictionary<string, string> { { "name", "O'Brien" }, { "tags", null } } });
        // The apostrophe is doubled and null becomes ''.
        Assert.Equal("INSERT INTO items (name, tags) VALUES ('O''Brien', '');", insert.Data[0].ToString());
    }
}
