/*
 * Wraps common Selenium WebDriver and element operations as extension methods that catch
 * exceptions and report failure as null, false or an empty string, so callers can chain lookups
 * and test results without try blocks. Many helpers run JavaScript through the driver's
 * IJavaScriptExecutor, and element helpers reach that executor through the element's wrapped
 * driver. The tab helpers switch the driver through window handles and read each tab's URL with
 * getUrl, so they leave the driver focused on whichever tab they stopped at. A second class runs
 * the Tesseract command-line OCR on an image file and returns its output.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

public static class SeleniumHelpers
{
    public static ChromeDriver createChromeDriver(string addressDebugger = "")
    {
        try
        {
            var chromeService = ChromeDriverService.CreateDefaultService();
            // HideCommandPromptWindow keeps the chromedriver console hidden, and DisableBuildCheck
            // lets chromedriver run against a Chrome build that doesn't match its own.
            chromeService. HideCommandPromptWindow = true;            
            chromeService.DisableBuildCheck = true;
            var options = new ChromeOptions();
            if (addressDebugger != "")
            {
                options.DebuggerAddress = addressDebugger;
            }
            var rs = new ChromeDriver(chromeService, options);
            return rs;
        }
        catch
        {
            return null;
        }
    }
    /// <summary>
    /// The script fetches the blob inside the page, because a blob URL only resolves in the browser
    /// context that created it. It reads the blob as a data URL and returns the text after the
    /// first comma, so "data:image/png;base64,iVBO..." yields "iVBO...". WebDriver waits for the
    /// returned promise. This method has no try block, so script errors reach the caller.
    /// </summary>
    public static string blobUrlToBase64(this IWebDriver driver, string url)
    {
        var scriptBlobToBase64 = @"
function fetchBlobAndConvertToBase64(blobUrl) {
    return fetch(blobUrl)
        .then(response => response.blob())
        .then(blob => new Promise((resolve, reject) => {
            const reader = new FileReader();
            reader.onloadend = function () {
                resolve(reader.result.split(',')[1]); // Get the Base64 part
            };
            reader.onerror = reject;
            reader.readAsDataURL(blob);
        }));
}
            return fetchBlobAndConvertToBase64(arguments[0]);
        ";
        var rs = (string)((IJavaScriptExecutor)driver).ExecuteScript(scriptBlobToBase64, url ?? "");
        return rs;
    }
    /// <summary>
    /// FindElement throws when nothing matches. That failure, and any other, becomes null, which
    /// callers test with success().
    /// </summary>
    public static IWebElement findSelector(this IWebDriver driver, string selector)
    {
        try
        {
            var rs = driver.FindElement(By.CssSelector(selector));
            return rs;
        }
        catch
        {
            return null;
        }
    }
    /// <summary>
    /// After a successful switch, later commands act inside the frame's document until
    /// switchTabDefault returns to the top level.
    /// </summary>
    public static bool switchToFrame(this IWebDriver driver, IWebElement el)
    {
        try
        {
            driver.SwitchTo().Frame(el);
            return true;
        }
        catch
        {
            return false;
        }
    }
    public static IWebElement findSelectorByText(this IWebDriver driver, string text, string tagname = "div")
    {
        try
        {
            // For text "Login" and tag "div" this builds //div[text()='Login']. It matches only a
            // div whose own text node equals the text exactly, so text with extra whitespace, or
            // text held only in child elements, is not found.
            var path = "//" + tagname + "[text()='" + text + "']";
            var rs = driver.FindElement(By.XPath(path));
            return rs;
        }
        catch
        {
            return null;
        }
    }
    public static IWebElement findSelectorByUrlImgContains(this IWebDriver driver, string url_img, string tagname = "img")
    {
        try
        {
            // The *= operator matches a substring of src, so "avatar" with the default tag gives
            // img[src*="avatar"].
            var path = tagname + "[src*=\"" + url_img + "\"]";
            var rs = driver.FindElement(By.CssSelector(path));
            return rs;
        }
        catch
        {
            return null;
        }
    }
    public static string getLocalStorage(this IWebDriver driver, string key)
    {
        try
        {
            var js =(IJavaScriptExecutor) driver;
            var rs = (string)js.ExecuteScript("return localStorage.getItem(arguments[0])", key ?? "");
            // getItem returns null for an absent key. Mapping that to "" makes a missing key and
            // an empty stored value look the same to callers.
            if (rs == null) rs = "";
            return rs;
        }
        catch
        {
            return "";
        }
    }
    public static bool setTitle(this IWebDriver driver, string title)
    {
        try
        {
            var js = (IJavaScriptExecutor)driver;
            js.ExecuteScript("document.title = arguments[0]", title ?? "");
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Finds the browser's native window by giving the page a random 10-character title and waiting
    /// 500 ms before searching windows by that title. A handle is returned only when exactly one
    /// window matches; otherwise the result is IntPtr.Zero. The random title stays on the page
    /// afterwards.
    /// </summary>
    public static IntPtr getWindowHandle(this IWebDriver driver)
    {
        try
        {
            var rdtitle= RandHelpers.RandomString(10, true, true, true);
            setTitle(driver, rdtitle);
            System.Threading.Thread.Sleep(500);
            var handles = user32.getWindowsByTitle(rdtitle,true);
            if (handles.Count==1)
                return handles[0];
        }
        catch
        {

        }
        return IntPtr.Zero;
    }
    /// <summary>
    /// Parses a header-style string such as "a=1; b=x=y" into cookies a="1" and b="x=y". Each piece
    /// is trimmed, the name is the text before the first "=", and the value is everything after it,
    /// so values may contain "=". Pieces without "=" are skipped. Selenium adds cookies to the page
    /// currently loaded, so the caller must navigate to that domain first. A failure stops the loop
    /// and returns false, and cookies already added are kept.
    /// </summary>
    public static bool setCookies(this IWebDriver driver, string cookies)
    {
        try
        {
            var arr = cookies.split(";");
            for (var i = 0; i < arr.Length; i++)
            {
                if (arr[i].contains("=") == false) continue;
                var pair = arr[i].Trim();
                var name = pair.split("=")[0];
                var value = pair.Substring(name.Length+1);
                var cookie = new OpenQA.Selenium.Cookie(name, value);
                driver.Manage().Cookies.AddCookie(cookie);

            }
            return true;
        }
        catch
        {
            return false;
        }
    }
    #region extension IWebElement

    public static IWebElement findSelector(this IWebElement element, string selector)
    {
        try
        {
            var rs = element.FindElement(By.CssSelector(selector));
            return rs;
        }
        catch
        {
            return null;
        }
    }
    /// <summary>
    /// Polls once per second for up to timeout seconds and returns false if the element is still
    /// shown after the last check; a timeout of 0 returns false without checking.
    /// </summary>
    public static bool waitNotDisplayed(this IWebElement element, int timeout = 10)
    {
        // when the element is not displayed => return true
        var i = 0;
        while (i < timeout)
        {
            try
            {
                if (element.Displayed == false) return true;
            }
            catch
            {
                // An exception while reading Displayed, such as a stale reference after the
                // element has left the page, is treated as not displayed.
                return true;
            }
            System.Threading.Thread.Sleep(1000);
            i++;
        }

        return false;
    }
    /// <summary>
    /// The code is prefixed with "return ", so callers pass an expression such as
    /// document.querySelector('#id'). A result that isn't an element makes the cast fail, which
    /// yields null.
    /// </summary>
    public static IWebElement findSelectorByJsCode(this IWebDriver driver, string codejs)
    {
        try
        {
            var element = (IWebElement)((IJavaScriptExecutor)driver).ExecuteScript("return " + codejs);

            return element;
        }
        catch
        {
            return null;
        }
    }
    public static List<IWebElement> findSelectors(this IWebDriver driver, string selector)
    {
        try
        {
            // Unlike findSelector, no match gives an empty list here; null comes only when the
            // lookup itself throws.
            var rs = driver.FindElements(By.CssSelector(selector)).ToList();
            return rs;
        }
        catch
        {
            return null;
        }
    }
    public static bool reload(this IWebDriver driver)
    {
        try
        {
            driver.Navigate().Refresh();
            return true;
        }
        catch
        {
            return false;
        }
    }
    public static bool setAttribute(this IWebElement element, string name,string value)
    {
        try
        {
            // The element is passed to the script as arguments[0] and arrives there as the DOM
            // node, so the attribute is set directly in the page.
            var driver = ((IWrapsDriver)element).WrappedDriver;
            var js = (IJavaScriptExecutor)driver;
            js.ExecuteScript("arguments[0].setAttribute(arguments[1], arguments[2]);", element, name, value);
            return true;
        }
        catch
        {
            return false;
        }
    }
    public static bool setTextContent(this IWebElement element, string text)
    {
        try
        {
            var driver = ((IWrapsDriver)element).WrappedDriver;
            var js = (IJavaScriptExecutor)driver;
            // Assigning textContent replaces all of the element's child nodes with a single text
            // node.
            js.ExecuteScript("arguments[0].textContent = arguments[1];", element, text ?? "");
            return true;
        }
        catch
        {
            return false;
        }
    }
    public static bool sendKeysJS(this IWebElement element, string text)
    {
        try
        {
            var driver = ((IWrapsDriver)element).WrappedDriver;
            var js = (IJavaScriptExecutor)driver;
            // Assigning value directly sends no key events, so the page's keyboard handlers don't
            // see the text the way they do with native SendKeys.
            js.ExecuteScript("arguments[0].value = arguments[1];", element, text ?? "");
            return true;
        }
        catch
        {
            return false;
        }
    }
    public static string getAttribute(this IWebElement element ,string att)
    {
        try
        {
            // A null element, a missing attribute or a failed read all give "", so callers can
            // compare the result without a null check.
            if (element == null) return "";
            var rs = element.GetAttribute(att);
            if (rs == null) rs = "";
            return rs;
        }
        catch
        {
            return "";
        }
    }
    /// <summary>
    /// Lets callers test the result of the find helpers, which return null when a lookup fails.
    /// </summary>
    public static bool success(this IWebElement element)
    {
        if (element == null) return false;
        return true;
    }
    public static bool sendKeys(this IWebElement element, string text)
    {
        if (element == null) return false;
        try
        {
            element.SendKeys(text);
            return true;
        }
        catch
        {
            return false;
        }
    }
    public static bool clear(this IWebElement element)
    {
        if (element == null) return false;
        try
        {
            element.Clear();
            return true;
        }
        catch
        {
            return false;
        }
    }
    
    public static string getText(this IWebElement element, string defaults = "")
    {
        // The defaults value is returned both for a null element and when reading Text throws.
        if (element == null) return defaults;
        try
        {
            var text = element.Text;
            return text;
        }
        catch
        {
            return defaults;
        }
    }
    public static string getOuterHTML(this IWebElement element, string defaults = "")
    {
        if (element == null) return defaults;
        try
        {
            var rs = element.GetAttribute("outerHTML");
            return rs;
        }
        catch
        {
            return defaults;
        }
    } 
    public static bool click(this IWebElement element)
    {
        if (element == null) return false;
        try
        {
            element.Click();
            return true;
        }
        catch
        {
            return false;
        }
    }
    
    /// <summary>
    /// Fires the click through script, which dispatches directly on the node and doesn't depend on
    /// the element being visible or uncovered the way native Click does.
    /// </summary>
    public static bool clickJS(this IWebElement element)
    {
        if (element == null) return false;
        try
        {
            try
            {
                var driver = ((IWrapsDriver)element).WrappedDriver;
                var js = (IJavaScriptExecutor)driver;
                js.ExecuteScript("arguments[0].click();", element);
                return true;
            }
            catch
            {

            }
            return false;
        }
        catch
        {
            return false;
        }
    }
    public static bool scrollIntoView(this IWebElement element)
    {
        if (element == null) return false;
        try
        {
            try
            {
                var driver = ((IWrapsDriver)element).WrappedDriver;
                var js = (IJavaScriptExecutor)driver;
                // Scrolls smoothly so the element sits at the viewport's vertical center. The 500
                // ms sleep gives the animation time before the caller reads positions or clicks.
                js.ExecuteScript("arguments[0].scrollIntoView({behavior: 'smooth', block: 'center'})", element);
                System.Threading.Thread.Sleep(500);
                return true;
            }
            catch
            {

            }
            return false;
        }
        catch
        {
            return false;
        }
    }
    #endregion

    /// <summary>
    /// Each teardown step has its own try block, so a failing Quit still lets Dispose and the
    /// process kill run. A non-zero pid names a process to kill afterwards. The method returns true
    /// regardless of what failed.
    /// </summary>
    public static bool quit(this IWebDriver driver,int pid = 0)
    {
        try
        {
            driver.Quit();

        }
        catch
        {

        }
        try
        {
            driver.Dispose();
        }
        catch
        {
        }
        try
        {
            // make sure
            if (pid != 0)
            {
                ProcessHelpers.KillProcessId(pid);
            }
            
        }
        catch { }
        return true;
    }
    /// <summary>
    /// The driver stays on the current tab after the new one opens; use switchTabLast or
    /// switchTabWithUrl to move to it. This method has no try block, so script errors reach the
    /// caller.
    /// </summary>
    public static bool newTab(this IWebDriver driver, string url)
    {
        ((IJavaScriptExecutor)driver).ExecuteScript("window.open(arguments[0], '_blank');", url ?? "");
        return true;
    }
    public static bool gotoUrl(this IWebDriver driver, string url)
    {
        try
        {
            driver.Navigate().GoToUrl(url);
            return true;
        }
        catch
        {
            return false;
        }
    }
    public static string getUrl( this IWebDriver driver)
    {
        try
        {
            var url = driver.Url;
            return url;
        }
        catch (Exception ex)
        {
            // The result is "closed" for a closed window and "" for other failures, never null, so
            // the tab helpers can call StartsWith on it directly.
            if (ex.Message.contains("target window already closed")) return "closed";
        }
        return "";
    }

    public static IWebElement findDataTestId(this IWebDriver driver, string testid)
    {
        try
        {
            // For "submit" the selector is *[data-testid="submit"], matching any tag carrying that
            // exact attribute value.
            var element = driver.FindElement(By.CssSelector("*[data-testid=\"" + testid + "\"]"));
            return element;
        }
        catch
        {
            return null;
        }
    }
    public static List<string> getTabs(this IWebDriver driver)
    {
        try
        {
            var rs  = driver.WindowHandles.ToList();
            return rs;
        }
        catch
        {
            return new List<string>();
        }
    }
    /// <summary>
    /// Visits tabs in handle order and stops on the first whose URL contains url (or equals it when
    /// contains is false), leaving the driver there and returning true. If nothing matches, it
    /// switches to the last visited tab that isn't DevTools. If every tab is DevTools, tab_default
    /// stays "", the switch throws and is caught, and the driver stays on the last tab visited.
    /// </summary>
    public static bool switchTabWithUrl(this IWebDriver driver, string url, bool contains = true)
    {
        try
        {
            var arr_tab = getTabs(driver);
            string tab_default = "";
            foreach (var tab in arr_tab)
            {
                driver.SwitchTo().Window(tab);
                var cu = getUrl(driver);
                if (contains)
                {
                    if (cu.contains(url))
                    {
                        return true;
                    }
                }
                else
                {
                    if (cu == url)
                    {
                        return true;
                    }
                }

                if (!cu.StartsWith("devtools://"))
                {
                    tab_default = tab;
                }
            }
            driver.SwitchTo().Window(tab_default);
        }
        catch
        {

        }
        return false;
    }
    /// <summary>
    /// Walks handles from last to first and stops on the first tab that isn't DevTools. If every
    /// tab is DevTools, it returns false with the driver on the first handle.
    /// </summary>
    public static bool switchTabLast(this IWebDriver driver)
    {
        try
        {
            var arr_tab = getTabs(driver);
            for (int i = arr_tab.Count - 1; i >= 0; i--)
            {
                var tab = arr_tab[i];
                driver.SwitchTo().Window(tab);
                var cu = getUrl(driver);
                if (!cu.StartsWith("devtools://"))
                {
                    return true;
                }
            }

        }
        catch
        {

        }
        return false;
    }
    /// <summary>
    /// The first pass only records whether any tab holds a page other than DevTools or Chrome's
    /// new-tab page. New-tab pages are closed only when such a tab exists, so they are not all
    /// closed when nothing else is open.
    /// </summary>
    public static bool closeTabEmpty(this IWebDriver driver)
    {
        try
        {
            var arr_tab = getTabs(driver);
            string tab_default = "";
            for (int i = arr_tab.Count - 1; i >= 0; i--)
            {
                var tab = arr_tab[i];

                driver.SwitchTo().Window(tab);
                var cu = getUrl(driver);
                if (!cu.StartsWith("devtools://") && !cu.StartsWith("chrome://new-tab-page/"))
                {
                    tab_default = tab;
                }
            }
            if (tab_default != "")
            {
                for (int i = arr_tab.Count - 1; i >= 0; i--)
                {
                    var tab = arr_tab[i];

                    driver.SwitchTo().Window(tab);
                    var cu = getUrl(driver);
                    if (cu.StartsWith("chrome://new-tab-page/"))
                    {
                        driver.Close();
                    }
                }
                // After Close the driver can point at a closed handle; switchTabLast reads the
                // handles again and moves to a live tab.
                switchTabLast(driver);
                return true;
            }
        }
        catch
        {

        }
        return false;
    }
    public static IWebDriver switchTabDefault(this IWebDriver driver)
    {
        try
        {
            // DefaultContent leaves any frame and returns to the top-level document; the driver
            // stays on the current tab.
            var rs = driver.SwitchTo().DefaultContent();
            return rs;
        }
        catch
        {
            return null;
        }
    }

}
public static class TesseractHelpers
{
    /// <summary>
    /// The "-" output argument makes Tesseract write the recognised text to standard output, which
    /// is returned. The path is quoted, so it may contain spaces.
    /// </summary>
    public static string getText(string filenamepng)
    {
        // The executable path is fixed in code, and -l eng selects English recognition data.
        var text = ProcessHelpers.runProcess(@"""C:\Program Files\Tesseract-OCR\tesseract.exe""", "\"" + filenamepng + "\" - -l eng", ProcessWindowStyle.Hidden);
        return text;
    }
}
