using System.IO;

public static class PathHeplers
{
    /// <summary>
    /// The temp folder, ending in a separator so a file name can be appended directly.
    /// </summary>
    public static string getTempPath()
    {
        return Path.GetTempPath();
    }
}
