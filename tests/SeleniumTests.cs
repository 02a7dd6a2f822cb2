/*
 * Drives one Chrome browser, made by SeleniumHelpers.createChromeDriver and shared through the
 * Browser class fixture, against a TestServer page. Each test's constructor navigates back to
 * /page, but cookies, tabs and storage changed by one test carry over to the next. The tests check
 * that the finder extensions give null or an empty list instead of throwing, that element and
 * navigation helpers return true on success, and that tab, frame, cookie, storage and blob helpers
 * work. The last test starts its own Chromium with a debugging port, attaches to it and quits it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using OpenQA.Selenium.Chrome;
using Xunit;

/// <summary>
/// One browser started by createChromeDriver, and the server that serves its page.
/// </summary>
public sealed class Browser : IDisposable
{
    /// <summary>
    /// Field initialisers run before the constructor body, so the server is already listening when
    /// Html is set; no page loads until a test constructor calls gotoUrl.
    /// </summary>
    public readonly TestServer Server = new TestServer();
    public readonly ChromeDriver Driver = SeleniumHelpers.createChromeDriver();
    public string Page => Server.Url + "page";

    public Browser()
    {
        // The page offers a target for each finder, an input for typing, a button that appends "x"
        // on click, an element that hides itself when clicked, an iframe loading /frame, and a
        // script that sets local storage key k and a blob URL holding "hello".
        Server.Html = @"<title>start</title>
<div id=text>Hello</div>
<div id=box><b>inner</b></div>
<input id=name value=old>
<button id=btn onclick=""out.textContent += 'x'"">Go</button>
<div id=out></div>
<div id=hide onclick=""this.style.display = 'none'"">hide me</div>
<span data-testid=tid>tid</span>
<img src=""/img/logo.png"">
<iframe id=frame src=""/frame""></iframe>
<script>localStorage.setItem('k', 'v'); var blobUrl = URL.createObjectURL(new Blob(['hello']));</script>";
    }

    public void Dispose()
    {
        Driver.quit();
        Server.Dispose();
    }
}

public class SeleniumTests : IClassFixture<Browser>
{
    private readonly ChromeDriver driver;
    private readonly Browser browser;

    public SeleniumTests(Browser browser)
    {
        this.browser = browser;
        driver = browser.Driver;
        Assert.NotNull(driver);
        // xUnit creates a new test-class instance per test, so this runs before every test and
        // resets the page after the previous test's changes.
        Assert.True(driver.gotoUrl(browser.Page));
    }

    [Fact]
    public void FindsElementsOrNull()
    {
        Assert.Equal("Hello", driver.findSelector("#text").getText());
        // The page has four divs: text, box, out and hide.
        Assert.True(driver.findSelectors("div").Count >= 4);
        Assert.Equal("text", driver.findSelectorByText("Hello").getAttribute("id"));
        Assert.Equal("tid", driver.findDataTestId("tid").getText());
        Assert.NotNull(driver.findSelectorByUrlImgContains("logo.png"));
        // The element returned by the script is used; a non-element result such as 1 below gives
        // null.
        Assert.Equal("Hello", driver.findSelectorByJsCode("document.getElementById('text')").getText());
        Assert.Equal("inner", driver.findSelector("#box").findSelector("b").getText());

        // Every finder gives null or an empty list when nothing matches, and the element helpers
        // accept null: click returns false and getText returns the given default.
        Assert.Null(driver.findSelector("#missing"));
        Assert.Empty(driver.findSelectors("#missing"));
        Assert.Null(driver.findSelectorByText("Nobody"));
        Assert.Null(driver.findDataTestId("missing"));
        Assert.Null(driver.findSelectorByUrlImgContains("missing.png"));
        Assert.Null(driver.findSelectorByJsCode("1"));
        Assert.Null(driver.findSelector("#box").findSelector("i"));
        Assert.False(driver.findSelector("#missing").click());
        Assert.Equal("none", driver.findSelector("#missing").getText("none"));
    }

    [Fact]
    public void ElementActionsReachThePage()
    {
        var input = driver.findSelector("#name");
        Assert.True(input.clear());
        Assert.True(input.sendKeys("abc"));
        Assert.Equal("abc", input.getAttribute("value"));
        // sendKeysJS replaces the value instead of appending to "abc".
        Assert.True(input.sendKeysJS("def"));
        Assert.Equal("def", input.getAttribute("value"));
        Assert.True(input.setAttribute("data-x", "1"));
        Assert.Equal("1", input.getAttribute("data-x"));
        // A missing attribute reads as an empty string, not null.
        Assert.Equal("", input.getAttribute("data-missing"));

        var text = driver.findSelector("#text");
        Assert.True(text.setTextContent("Bye"));
        Assert.Equal("Bye", text.getText());
        Assert.Contains("id=\"text\"", text.getOuterHTML());

        var button = driver.findSelector("#btn");
        Assert.True(button.scrollIntoView());
        Assert.True(button.click());
        Assert.True(button.clickJS());
        // The native click and the JavaScript click each fire onclick, giving "xx".
        Assert.Equal("xx", driver.findSelector("#out").getText());

        // #text stays visible, so the wait with timeout 1 returns false.
        Assert.False(text.waitNotDisplayed(1));
        var hide = driver.findSelector("#hide");
        // The click sets display to none, so the wait succeeds.
        hide.click();
        Assert.True(hide.waitNotDisplayed(1));
    }

    [Fact]
    public void CookiesStorageTitleAndBlob()
    {
        // Returns true although "junk" has no "="; b keeps everything after its first "=", which
        // is x=y==.
        Assert.True(driver.setCookies("a=1; junk; b=x=y=="));
        Assert.Equal("1", driver.Manage().Cookies.GetCookieNamed("a").Value);
        Assert.Equal("x=y==", driver.Manage().Cookies.GetCookieNamed("b").Value);
        Assert.Equal("v", driver.getLocalStorage("k"));
        // A missing key reads as an empty string.
        Assert.Equal("", driver.getLocalStorage("missing"));
        Assert.True(driver.setTitle("new title"));
        Assert.Equal("new title", driver.Title);
        var blobUrl = (string)driver.ExecuteScript("return blobUrl");
        // The blob holds "hello", whose Base64 form is aGVsbG8=.
        Assert.Equal("aGVsbG8=", driver.blobUrlToBase64(blobUrl));
    }

    [Fact]
    public void NavigationTabsAndFrames()
    {
        // Leaves /page; the next test's constructor navigates back to it.
        Assert.True(driver.gotoUrl(browser.Server.Url + "first"));
        Assert.True(driver.reload());
        Assert.Equal(browser.Server.Url + "first", driver.getUrl());

        Assert.True(driver.newTab(browser.Server.Url + "other"));
        Assert.Equal(2, driver.getTabs().Count);
        // A part of the URL is enough to find the tab.
        Assert.True(driver.switchTabWithUrl("/other"));
        Assert.Equal(browser.Server.Url + "other", driver.getUrl());
        Assert.True(driver.switchTabWithUrl(browser.Server.Url + "first", false));
        Assert.False(driver.switchTabWithUrl("/none"));
        // After the call with false and the failed lookup, the current tab is still /other.
        Assert.Equal(browser.Server.Url + "other", driver.getUrl());
        // Turns the current tab into the empty new-tab page so closeTabEmpty closes it, leaving
        // only the /first tab, which switchTabLast then selects.
        Assert.True(driver.gotoUrl("chrome://new-tab-page/"));
        Assert.True(driver.closeTabEmpty());
        Assert.Single(driver.getTabs());
        Assert.True(driver.switchTabLast());
        Assert.Equal(browser.Server.Url + "first", driver.getUrl());

        driver.gotoUrl(browser.Page);
        // Commands now run inside the iframe, whose body is the server's "page /frame" text.
        Assert.True(driver.switchToFrame(driver.findSelector("#frame")));
        Assert.Equal("page /frame", driver.findSelector("body").getText());
        // switchTabDefault returns to the top document, where #text can be found again.
        Assert.NotNull(driver.switchTabDefault());
        Assert.NotNull(driver.findSelector("#text"));
    }

    [Fact]
    public void WindowHandleIsFound()
    {
        // This getWindowHandle gives a native IntPtr handle, not Selenium's string handle.
        Assert.NotEqual(IntPtr.Zero, driver.getWindowHandle());
    }

    [Fact]
    public void AttachesToRunningBrowserAndQuits()
    {
        var port = TestServer.FreePort();
        // A profile directory named after the port keeps this Chromium apart from the fixture's
        // browser.
        var profile = Path.Combine(Path.GetTempPath(), "chromium-" + port);
        var chromium = Process.Start("chromium", "--remote-debugging-port=" + port + " --user-data-dir=" + profile
            + " --no-first-run --disable-background-networking " + browser.Server.Url + "attached");
        // Polls up to 100 times at 100 ms, about 10 s, for the debugging port to accept
        // connections; if it never does, the loop ends quietly and the asserts below fail.
        for (int i = 0; i < 100 && !listening(port); i++) Thread.Sleep(100);

        // With a host:port argument the driver is expected to attach to the running Chromium,
        // which the URL check confirms.
        var attached = SeleniumHelpers.createChromeDriver("127.0.0.1:" + port);
        Assert.NotNull(attached);
        Assert.Equal(browser.Server.Url + "attached", attached.getUrl());
        // quit with the Chromium pid is expected to end that process, which WaitForExit then
        // confirms.
        Assert.True(attached.quit(chromium.Id));
        Assert.True(chromium.WaitForExit(10000));
        // On the closed driver getUrl returns an empty string instead of throwing.
        Assert.Equal("", attached.getUrl());
    }

    private static bool listening(int port)
    {
        try
        {
            // A successful connect means the port is open; the client is disposed at once.
            using (new TcpClient("127.0.0.1", port)) return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
