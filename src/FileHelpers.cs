/*
 * Thin static wrappers over System.IO.File that read, overwrite and delete whole text files.
 */
using System.IO;

public static class FileHelpers
{
    public static string readFile(string path)
    {
        return File.ReadAllText(path);
    }

    public static void FileWrite(string path, string text)
    {
        File.WriteAllText(path, text);
    }

    public static void fileDelete(string path)
    {
        File.Delete(path);
    }
}
