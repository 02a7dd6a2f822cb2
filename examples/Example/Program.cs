/*
 * Recreates a SQLite file, fills a contacts table, prints the rows whose city matches a substring
 * filter built by whereOR, then prints an MD5 hash, a form-encoded string and parts of a parsed
 * URL.
 */
using System;
using System.Collections.Generic;

public static class Program
{
    public static void Main()
    {
        // File.Delete does nothing when the file is absent, so each run starts from an empty
        // database.
        System.IO.File.Delete("example.db");
        var db = new SqliteHelpers();
        db.Connect("example.db");
        db.CreateTable("contacts", "name TEXT, city TEXT");
        db.InsertBatchData("contacts", new[] { "name", "city" }, new List<string[]> {
            new[] { "Anna", "Hanoi" }, new[] { "Binh", "Hue" }, new[] { "Chau", "Da Nang" } });
        // Case-sensitive substring terms: Hanoi holds "Ha" and Hue holds "Hu", while "Da Nang"
        // holds neither, so only Anna and Binh print.
        var where = db.whereOR("city", new List<string> { "Ha", "Hu" });
        foreach (var row in db.ReadData("SELECT * FROM contacts " + where))
        {
            Console.WriteLine(row["ID"] + ": " + row["name"] + " in " + row["city"]);
        }
        db.close();

        Console.WriteLine("md5 of hello: " + "hello".toMD5());
        Console.WriteLine("form value: " + "a b&c".toPostDataEncode());
        var url = new URLHelpers("https://example.org:8080/path?q=1");
        Console.WriteLine("host " + url.Host + ", port " + url.Port + ", page " + url.UrlPage);
    }
}
