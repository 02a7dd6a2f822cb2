/*
 * Checks the ranges and formats of the random helpers over 200 draws, slot reuse in ThreadHelpers,
 * URLHelpers parsing, an empty update result from AutoUpdate, and the file-name-friendly time
 * stamp.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

public class ValueTests
{
    [Fact]
    public void RandomValuesStayInRange()
    {
        for (int i = 0; i < 200; i++)
        {
            // The upper bound is exclusive: RandMinMax(1, 5) stays within 1 to 4.
            Assert.InRange(RandHelpers.RandMinMax(1, 5), 1, 4);
            Assert.InRange(RandHelpers.randFloat(), 0, 1);
            Assert.Matches("^[0-9a-f]{8}$", RandHelpers.randHexString(8));
            // By default the string starts with a letter and continues with letters and digits.
            Assert.Matches("^[A-Za-z][A-Za-z0-9]{9}$", RandHelpers.RandomString(10));
            // The flags pick the character sets, here digits only; with every set off,
            // ArgumentException is thrown.
            Assert.Matches("^[0-9]{4}$", RandHelpers.RandomString(4, false, false, true));
        }
        Assert.Throws<ArgumentException>(() => RandHelpers.RandomString(4, false, false, false));
    }

    [Fact]
    public void ThreadSlotsAreHandedOutAndGivenBack()
    {
        // Two slots: getIndexThread gives the lowest free index, or -1 when both are taken, and
        // setThreadFalse(0) frees slot 0 again.
        var slots = new ThreadHelpers(2);
        Assert.Equal(0, slots.getIndexThread());
        Assert.Equal(1, slots.getIndexThread());
        Assert.Equal(-1, slots.getIndexThread());
        slots.setThreadFalse(0);
        Assert.Equal(0, slots.getIndexThread());
    }

    [Fact]
    public void UrlParts()
    {
        var url = new URLHelpers("https://example.org:8443/a/b?q=1");
        Assert.Equal("https", url.Scheme);
        Assert.Equal("example.org", url.Host);
        Assert.Equal(8443, url.Port);
        Assert.Equal("/a/b", url.Path);
        // UrlPage is the scheme, host and port without the path.
        Assert.Equal("https://example.org:8443", url.UrlPage);
        // Text without a scheme gives an empty Host instead of throwing.
        Assert.Equal("", new URLHelpers("no scheme here").Host);
    }

    [Fact]
    public void UpdateCheckOffersNothingWithoutUpdateAddress()
    {
        // Under Mono the main module is the runtime, whose LegalTrademarks holds no address.
        System.IO.File.WriteAllText("version.txt", "01-01-2020 00:00:00");
        Assert.Equal("", AutoUpdate.new_version());
    }

    [Fact]
    public void TimeStampFitsFileNames()
    {
        // Dashes stand in for the colons of the time, so the stamp can go into file names.
        Assert.Matches(new Regex(@"^\d{2}-\d{2}-\d{4} \d{2}-\d{2}-\d{2}$"), TimeHelpers.getStrTimeNow());
    }
}
