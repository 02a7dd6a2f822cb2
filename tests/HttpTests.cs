/*
 * Runs HttpCURL, CurlWrapper and WebClientWithTimeout against a local HttpListener server that an
 * xUnit class fixture shares across the tests. The server records the method, content type, body,
 * Cookie header and X-Test header of the last request in public fields. It answers by path: /login
 * and /plain set cookies, /redirect sends a 302 to /target, /slow waits five seconds, /page serves
 * the settable Html, and any other path answers "page <path>". Each test asserts both on the
 * returned text and on what the server recorded.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// A small HTTP server on 127.0.0.1 that answers by path and records the last request.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    public readonly string Url;
    /// <summary>
    /// Set on a pool thread before the reply is written, so they already hold this request's values
    /// once the client has the response.
    /// </summary>
    public string Method, ContentType, Body, Cookie, Header;
    /// <summary>The HTML answered at /page.</summary>
    public string Html = "";

    public TestServer()
    {
        // HttpListener prefixes must end in "/".
        Url = "http://127.0.0.1:" + FreePort() + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        // The accept loop runs on a background thread so it cannot keep the test process alive,
        // and each request goes to the thread pool so a /slow request does not block the others.
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                // GetContext throws once Dispose closes the listener; the empty catch absorbs that
                // and the loop ends because IsListening is then false.
                try { var ctx = listener.GetContext(); ThreadPool.QueueUserWorkItem(_ => answer(ctx)); }
                catch { }
            }
        }) { IsBackground = true }.Start();
    }

    /// <summary>A port on 127.0.0.1 that nothing listens on.</summary>
    public static int FreePort()
    {
        // Port 0 lets the OS choose a free port, which LocalEndpoint reports after Start.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private void answer(HttpListenerContext ctx)
    {
        var request = ctx.Request;
        var response = ctx.Response;
        var path = request.Url.AbsolutePath;
        if (path != "/slow")
        {
            Method = request.HttpMethod;
            ContentType = request.ContentType;
            Cookie = request.Headers["Cookie"];
            Header = request.Headers["X-Test"];
            Body = new StreamReader(request.InputStream).ReadToEnd();
        }
        string text = "page " + path;
        // One cookie with a Path attribute and one bare cookie; CookiesAndHeadersAreSent expects
        // the client to send both back.
        if (path == "/login") response.AppendHeader("Set-Cookie", "sid=abc; Path=/");
        if (path == "/plain") response.AppendHeader("Set-Cookie", "plain=1");
        if (path == "/redirect")
        {
            response.StatusCode = 302;
            response.AppendHeader("Location", "/target");
            text = "moved";
        }
        // Five seconds is far beyond the 200 ms timeout in
        // WebClientWithTimeoutDownloadsAndTimesOut, so that download throws.
        if (path == "/slow") Thread.Sleep(5000);
        if (path == "/page")
        {
            response.ContentType = "text/html";
            text = Html;
        }
        var bytes = Encoding.UTF8.GetBytes(text);
        // Write or Close can throw when the client has already given up; an unhandled exception on
        // a pool thread would end the process, so the catch is empty.
        try { response.OutputStream.Write(bytes, 0, bytes.Length); response.Close(); } catch { }
    }

    public void Dispose()
    {
        // Closing makes IsListening false, which ends the accept loop.
        listener.Close();
    }
}

/// <summary>
/// xUnit creates one TestServer for all tests in this class and disposes it afterwards; tests in
/// one class run one at a time, so the recorded fields belong to the running test.
/// </summary>
public class HttpTests : IClassFixture<TestServer>
{
    private readonly TestServer server;

    public HttpTests(TestServer server)
    {
        this.server = server;
    }

    [Fact]
    public void GetHtmlReturnsBodyAndKeepsFirstHeaderBlock()
    {
        var http = new HttpCURL();
        Assert.Equal("page /hello", http.getHtml(server.Url + "hello"));
        Assert.Equal("GET", server.Method);
        // Asserts that headerResponse begins with the status line of the 200 reply.
        Assert.StartsWith("HTTP/1.1 200", http.headerResponse);
    }

    [Fact]
    public void PostSendsBodyWithContentType()
    {
        var http = new HttpCURL();
        Assert.Equal("page /json", http.postJson(server.Url + "json", "{\"a\":\"b c\"}"));
        Assert.Equal("POST", server.Method);
        Assert.Equal("application/json; charset=UTF-8", server.ContentType);
        Assert.Equal("{\"a\":\"b c\"}", server.Body);

        // The body is sent as given, so the already-encoded %22 reaches the server unchanged.
        http.postUrlEncoded(server.Url + "form", "a=1&b=%22x%22");
        Assert.Equal("application/x-www-form-urlencoded", server.ContentType);
        Assert.Equal("a=1&b=%22x%22", server.Body);
    }

    [Fact]
    public void UploadSendsBodyWithMethod()
    {
        var http = new HttpCURL();
        Assert.Equal("page /file", http.upload(server.Url + "file", "content"));
        Assert.Equal("PUT", server.Method);
        Assert.Equal("content", server.Body);
    }

    [Fact]
    public void CookiesAndHeadersAreSent()
    {
        var http = new HttpCURL();
        // The value of b contains "=", and the whole "a=1; b=x=y" string is expected to arrive
        // unchanged.
        http.setCookie("a=1; b=x=y");
        http.getHtml(server.Url + "login");
        Assert.Equal("a=1; b=x=y", server.Cookie);
        http.getHtml(server.Url + "plain");
        // Cookies set by responses are added after the ones from setCookie: sid from /login here,
        // then plain from /plain on the next request.
        Assert.Equal("a=1; b=x=y; sid=abc", server.Cookie);
        http.getHtml(server.Url + "next");
        Assert.Equal("a=1; b=x=y; sid=abc; plain=1", server.Cookie);
        // A new setCookie replaces every earlier cookie, including those received from the server.
        http.setCookie("c=3");
        // The header line is split at its first colon, so the value keeps the second one as "1:2".
        http.addHeader("X-Test: 1:2");
        http.getHtml(server.Url + "next");
        Assert.Equal("c=3", server.Cookie);
        Assert.Equal("1:2", server.Header);
    }

    [Fact]
    public void RedirectIsFollowed()
    {
        var http = new HttpCURL();
        Assert.Equal("page /target", http.getHtml(server.Url + "redirect"));
        // The 302 is followed after a POST too, ending at /target.
        Assert.Equal("page /target", http.postJson(server.Url + "redirect", "{}"));
    }

    [Fact]
    public void CurlWrapperHttpGetReturnsBody()
    {
        Assert.Equal("page /lib", CurlWrapper.HttpGet(server.Url + "lib"));
    }

    [Fact]
    public void WebClientWithTimeoutDownloadsAndTimesOut()
    {
        using (var client = new WebClientWithTimeout(5000))
        {
            Assert.Equal("page /download", client.DownloadString(server.Url + "download"));
        }
        using (var client = new WebClientWithTimeout(200))
        {
            // The 200 ms timeout expires while /slow sleeps, so DownloadString throws
            // WebException.
            Assert.Throws<WebException>(() => client.DownloadString(server.Url + "slow"));
        }
    }
}
