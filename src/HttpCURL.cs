/*
 * An HTTP client that runs bin/curl.exe as a child process and keeps headers and cookies per
 * instance. addHeader and the cookie methods fill two dictionaries that send and getHtml turn into
 * -H arguments on every request. getResponse reads curl's standard output, where response headers
 * come before the body, skips interim header blocks, stores Set-Cookie values back into the cookie
 * dictionary and follows a Location header by calling getHtml again. headerResponse keeps the
 * first header block of the last response read. WriteData is a libcurl write callback that appends
 * to a StringBuilder passed through a GCHandle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

public class HttpCURL
{
    // Constants
    public const int CURLOPT_RETURNTRANSFER = 1000002;
    public const int CURLOPT_SSL_VERIFYPEER = 64;
    public const int CURLPROXY_SOCKS5 = 5;  // Use SOCKS5 proxy type
    public const int CURLOPT_CUSTOMREQUEST = 10036;
    public const int CURLOPT_POSTFIELDSIZE = 60;
    public const int CURLOPT_FOLLOWLOCATION = 52;
    public const int CURLOPT_HTTPHEADER = 10023;
    public const int CURLOPT_PROXYUSERPWD = 10006;
    public const int CURLOPT_PROXY = 10004;
    public const int CURLOPT_PROXYTYPE = 10104;  // Set proxy type
    public const int CURLOPT_POST = 47;
    public const int CURLOPT_POSTFIELDS = 10015;
    public const int CURLOPT_URL = 10002;
    public const int CURLOPT_WRITEFUNCTION = 20011;
    public const int CURLOPT_CAINFO = 10065;
    public const int CURLOPT_WRITEDATA = 10001;
    // P/Invoke methods
    [DllImport("libcurl.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void curl_slist_free_all(IntPtr list);

    [DllImport("libcurl.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr curl_slist_append(IntPtr list, string header);

    [DllImport("libcurl.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr curl_easy_init();

    [DllImport("libcurl.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void curl_easy_cleanup(IntPtr curl);

    [DllImport("libcurl.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int curl_easy_setopt(IntPtr curl, int option, IntPtr value);

    [DllImport("libcurl.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int curl_easy_setopt(IntPtr curl, int option, string value);

    [DllImport("libcurl.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int curl_easy_setopt(IntPtr curl, int option, CurlWriteCallback callback);

    [DllImport("libcurl.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int curl_easy_perform(IntPtr curl);

    // Delegate for write callback
    public delegate int CurlWriteCallback(IntPtr buffer, int size, int nmemb, IntPtr userData);
    private string cookieFile;
    public Dictionary<string, string> cookies;
    private Dictionary<string, string> headers;

    private string lastProxy = "";

    /// <summary>
    /// Set at the start of every getResponse call; after a redirect it holds the block from the
    /// final request.
    /// </summary>
    public string headerResponse = "";

    public HttpCURL()
    {
        this.headers = new Dictionary<string, string>();
        this.addHeader("Accept-Charset", "UTF-8");
        this.cookieFile = "cookies.txt";
        // The path is left empty, so send and getHtml add no -c cookie-jar option.
        this.cookieFile = "";
        cookies = new Dictionary<string, string>();
    }

    public bool setCookie(string cookie)
    {
        // Replaces every stored cookie, unlike addCookie, which merges into the existing ones.
        cookies.Clear();
        this.addCookie(cookie);
        return true;
    }

    public bool addCookie(string cookie)
    {
        var cookieslist = StringHelpers.split(cookie, ";");
        foreach (var c in cookieslist) {
            var cs = StringHelpers.split(c, "=");
            string key = cs[0];
            // The value is everything after the key and one separator character, so "a=1; b=x=y"
            // gives a="1" and b="x=y"; a piece with nothing after its key makes Substring throw. A
            // repeated key overwrites the earlier value.
            string values = c.Substring(key.Length + 1);
            cookies[key.Trim()] = values.Trim();
        }
        return true;
    }

    public bool addHeader(string namevalue)
    {
        var namevaluelist = StringHelpers.split(namevalue, ":");
        var name = namevaluelist[0].Trim();
        // Splits "Name: value" at the first colon, e.g. "Content-Type: text/plain" gives name
        // "Content-Type" and value "text/plain".
        var value = namevalue.Substring(name.Length + 1).Trim();
        this.addHeader(name, value);
        return true;
    }

    public bool addHeader(string key, string value)
    {
        try {
            // An existing header is replaced; only a null key throws, which returns false.
            headers[key] = value;
            return true;
        }
        catch (Exception ex) {
            Console.WriteLine("Error adding header: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Sends data as the request body with the HTTP method named by type, as post does with POST.
    /// </summary>
    public string upload(string url, string data, string type = "PUT")
    {
        return send(url, data, type);
    }

    public string post(string url, string data, string type = "application/json")
    {
        // Any type containing "json" selects the JSON content type and anything else selects form
        // encoding. The header stays in the dictionary, so later requests, including getHtml, send
        // it too.
        if (StringHelpers.contains(type, "json")) {
            addHeader("Content-Type", "application/json; charset=UTF-8");
        }
        else {
            addHeader("Content-Type", "application/x-www-form-urlencoded");
        }
        return send(url, data, "POST");
    }

    private string send(string url, string data, string method)
    {
        string data2 = data.Replace("\"", "\\\"");
        data2 = data;
        // The body goes to a temporary file with a random 20-character suffix, so any text or
        // quotes in it reach curl byte for byte through --data-binary instead of through the
        // command line.
        string tempFile = PathHeplers.getTempPath() + "datahg1234-" + RandHelpers.RandomString(20, true, true, true) + ".txt";
        FileHelpers.FileWrite(tempFile, data2);
        // -s silences progress output and -i with -D - puts the response headers on standard
        // output, where getResponse expects them ahead of the body.
        string arguments = "-s -i -D - -X " + method + " " + quoteArgument(url);
        foreach (var header in headers) {
            arguments += " -H " + quoteArgument(header.Key + ": " + header.Value);
        }

        string cookieString = getCookiesString();
        if (!string.IsNullOrEmpty(cookieString)) {
            arguments += " -H " + quoteArgument("Cookie: " + cookieString);
        }
        if (cookieFile != "") arguments += " -c " + quoteArgument(cookieFile);

        arguments += " --data-binary @" + quoteArgument(tempFile);

        System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo {
            FileName = "bin/curl.exe",
            Arguments = arguments,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        using (Process process = new Process()) {
            process.StartInfo = psi;
            process.Start();
            string result = getResponse(url, process);
            // The temporary body file is deleted only after the whole response has been read.
            FileHelpers.fileDelete(tempFile);
            return result;
        }
    }

    private static string quoteArgument(string value)
    {
        // Follows Windows command-line quoting: backslashes before a quote are doubled and the
        // quote is escaped, so a\"b becomes a\\\"b; null becomes an empty quoted string.
        var escaped = System.Text.RegularExpressions.Regex.Replace(value ?? "", @"(\\*)""", "$1$1\\\"");
        // Trailing backslashes are doubled because the closing quote follows them, so C:\dir\ is
        // passed as "C:\dir\\".
        escaped = System.Text.RegularExpressions.Regex.Replace(escaped, @"(\\+)$", "$1$1");
        return "\"" + escaped + "\"";
    }

    private string getResponse(string url, Process process)
    {
        var uh = new URLHelpers(url);
        using (System.IO.StreamReader reader = new System.IO.StreamReader(process.StandardOutput.BaseStream, Encoding.UTF8)) {
            string result = reader.ReadToEnd();
            // Header blocks and body are separated by blank lines, so element 0 is always the
            // header block currently being examined.
            string[] responses = result.Split(new[] { "\r\n\r\n" }, StringSplitOptions.None);
            headerResponse = "";
            while (true) {
                try {
                    var header = responses[0];
                    if(headerResponse == "") headerResponse = header;
                    // An empty first block means nothing recognisable was returned, and the raw
                    // output is passed back unchanged.
                    if (header == "") return result;
                    extractAndAddCookies(header);
                    if (StringHelpers.contains(header.ToLowerInvariant(), "location: ")) {
                        // A relative Location such as "next" becomes "/next" and is prefixed with
                        // uh.UrlPage; the redirect is fetched with getHtml as a GET, and its
                        // result replaces this one.
                        string newUrl = System.Text.RegularExpressions.Regex.Match(header, @"location: (.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups[1].Value.Trim();
                        if (!newUrl.StartsWith("https://") && !newUrl.StartsWith("http://")) {
                            if (!newUrl.StartsWith("/")) {
                                newUrl = "/" + newUrl;
                            }
                            newUrl = uh.UrlPage + newUrl;
                        }
                        return getHtml(newUrl);
                    }
                    // Drops the header block and the blank line after it, leaving the rest of the
                    // output for the next pass or as the body.
                    result = result.Substring(header.Length + 1).Trim();
                    // A block without any colon, such as a bare "HTTP/1.1 100 Continue" status
                    // line, is an interim response, so the loop re-splits and examines the next
                    // block; a block with headers ends the loop with only the body left.
                    if (!StringHelpers.contains(header, ":")) {
                        responses = result.Split(new[] { "\r\n\r\n" }, StringSplitOptions.None);
                        continue;
                    }
                    break;
                }
                catch (Exception ex) {
                    break;
                }
            }

            // Standard output is read to the end before waiting, so curl cannot block on a full
            // output pipe.
            process.WaitForExit();
            return result;
        }
    }

    public string postJson(string url, string data)
    {
        return this.post(url, data, "application/json; charset=UTF-8");
    }

    public string postUrlEncoded(string url, string data)
    {
        return this.post(url, data, "application/x-www-form-urlencoded");
    }

    public void FreeResources(params IntPtr[] pointers)
    {
        foreach (var ptr in pointers) {
            if (ptr != IntPtr.Zero) {
                // Each pointer must come from the unmanaged global heap, as
                // Marshal.StringToHGlobalAnsi returns; zero pointers are skipped.
                Marshal.FreeHGlobal(ptr);
            }
        }
    }

    public string getHtml(string url)
    {
        if (!StringHelpers.contains(url, "https://script.google.com/")) {
        }

        // Builds the same arguments as send but without -X and without a body, so curl issues a
        // plain GET.
        string arguments = "-s -i -D - " + quoteArgument(url);
        foreach (var header in headers) {
            arguments += " -H " + quoteArgument(header.Key + ": " + header.Value);
        }
        string cookieString = getCookiesString();
        if (!string.IsNullOrEmpty(cookieString)) {
            arguments += " -H " + quoteArgument("Cookie: " + cookieString);
        }
        if (cookieFile != "") arguments += " -c " + quoteArgument(cookieFile);
        System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo {
            FileName = "bin/curl.exe",
            Arguments = arguments,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        using (Process process = new Process()) {
            process.StartInfo = psi;
            process.Start();
            return getResponse(url, process);
        }
    }

    private string getCookiesString()
    {
        string cookieString = "";
        foreach (var cookie in cookies) {
            cookieString += cookie.Key + "=" + cookie.Value + "; ";
        }
        if (cookieString != "") {
            // Removes the trailing "; ", so {a:1, b:2} gives "a=1; b=2"; with no cookies the
            // result is empty and no Cookie header is sent.
            cookieString = cookieString.Substring(0, cookieString.Length - 2);
        }
        return cookieString;
    }

    private void extractAndAddCookies(string curlOutput)
    {
        // Captures only the name=value part before the first ';' or line break, so "Set-Cookie:
        // sid=abc; Path=/" stores sid="abc" and drops the attributes.
        var cookieRegex = new System.Text.RegularExpressions.Regex(@"Set-Cookie:\s*([^;\r\n]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        var matches = cookieRegex.Matches(curlOutput);
        foreach (System.Text.RegularExpressions.Match match in matches) {
            var cookie = match.Groups[1].Value;
            addCookie(cookie);
        }
    }

    private string DecodeUtf8(string input)
    {
        // Re-reads text that was decoded with the default code page as UTF-8 by turning it back
        // into its original bytes first.
        byte[] bytes = Encoding.Default.GetBytes(input);
        return Encoding.UTF8.GetString(bytes);
    }

    // Static WriteData method to match the CurlWriteCallback delegate
    public static int WriteData(IntPtr buffer, int size, int nmemb, IntPtr userData)
    {
        int bytes = size * nmemb;
        // userData must be an IntPtr obtained from a GCHandle that targets a StringBuilder; the
        // returned byte count tells libcurl the chunk was taken.
        StringBuilder sb = (StringBuilder)GCHandle.FromIntPtr(userData).Target;
        byte[] data = new byte[bytes];
        Marshal.Copy(buffer, data, 0, bytes);
        string chunk = Encoding.UTF8.GetString(data);
        sb.Append(chunk);
        return bytes;
    }
}
