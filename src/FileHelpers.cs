using System.IO;
using System.Text;

public static class FileHelpers
{
    public static string readFile(string path)
    {
        return File.ReadAllText(path, Encoding.UTF8);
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
