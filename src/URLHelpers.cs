/*
 * Splits a URL string into scheme, host, port, path, full URI and origin using System.Uri. Every
 * part stays empty or zero when the string has no colon or Uri can't parse it, because parsing
 * happens before any property is set.
 */
using System;

public class URLHelpers
{
    public string Scheme { get; private set; } = "";
    public string Host { get; private set; } = "";
    public int Port { get; private set; } = 0;
    public string Path { get; private set; } = "";
    public string FullUrl { get; private set; } = "";

    public string UrlPage { get; private set; } = "";

    public URLHelpers(string url)
    {
        
        try
        {
            if (!url.contains(":"))
            {
                return;
            }
            Uri uri = new Uri(url);
            this.Scheme = uri.Scheme;
            this.Host = uri.Host;
            this.Port = uri.Port;
            this.Path = uri.AbsolutePath;
            this.FullUrl = uri.AbsoluteUri;
            this.UrlPage = this.Scheme + "://" + uri.Authority;
        }
        catch(Exception)
        {

        }
    }

    public void DisplayUrlInfo()
    {
        Console.WriteLine("Full URL: " + FullUrl);
        Console.WriteLine("Scheme (Protocol): " + Scheme);
        Console.WriteLine("Host: " + Host);
        Console.WriteLine($"Port: {Port}");
        Console.WriteLine("Path: " + Path);
    }
}
