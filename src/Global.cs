public static class Global
{
    /// <summary>
    /// One lock shared by every SqliteHelpers access to its connection.
    /// </summary>
    public static readonly object lockSqlite = new object();
}
