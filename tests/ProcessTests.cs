/*
 * Runs ProcessHelpers, SystemHelpers and TesseractHelpers against the real host: it starts and
 * kills a sleep process, captures echo's output, compares the OS caption with /etc/os-release and
 * reads back text drawn into a PNG.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class ProcessTests
{
    [Fact]
    public void StartFindAndKillProcess()
    {
        // A random argument makes this command line unique, so the lookups cannot match some other
        // sleep process on the machine.
        var marker = RandHelpers.randMinMax(100000, 999999).ToString();
        int pid = ProcessHelpers.StartProcess("sleep", marker);
        Assert.NotEqual(0, pid);
        Assert.Contains(ProcessHelpers.getProcessByName("sleep"), p => p.Id == pid);
        Assert.Equal(pid, ProcessHelpers.GetProcessById(pid).Id);
        // Both "sleep" and "sleep.exe" are accepted as names; the WMI stub reports the name with
        // ".exe" added.
        Assert.Equal(pid, ProcessHelpers.checkExistsCommandLineOfProcess("sleep", marker));
        Assert.Equal(0, ProcessHelpers.checkExistsCommandLineOfProcess("sleep.exe", "no such command line " + marker));

        ProcessHelpers.KillProcessId(pid);
        // The kill is not awaited, so the test pauses before checking that the process is gone.
        Thread.Sleep(500);
        Assert.DoesNotContain(ProcessHelpers.getProcessByName("sleep"), p => p.Id == pid);
        Assert.Equal(0, ProcessHelpers.checkExistsCommandLineOfProcess("sleep", marker));
        // Killing a pid that has already exited, and pid 0, must not throw.
        ProcessHelpers.KillProcessId(pid);
        ProcessHelpers.KillProcessId(0);
    }

    [Fact]
    public void RunProcessReturnsStandardOutput()
    {
        // echo's trailing newline is part of the captured output.
        Assert.Equal("a b\n", ProcessHelpers.runProcess("echo", "a b", ProcessWindowStyle.Hidden));
    }

    [Fact]
    public void WindowVersionNamesThisSystem()
    {
        // Builds the expected caption from PRETTY_NAME with its quotes removed; " - 64-bit"
        // assumes a 64-bit OS.
        var caption = File.ReadAllLines("/etc/os-release").First(l => l.StartsWith("PRETTY_NAME=")).Substring(12).Trim('"');
        Assert.Equal(caption + " - 64-bit", SystemHelpers.getWindowVersion());
    }

    [Fact]
    public void OcrReadsDrawnText()
    {
        // The file name contains a space, so getText must cope with such paths.
        var png = Path.Combine(Path.GetTempPath(), "ocr " + RandHelpers.randHexString(8) + ".png");
        using (var bmp = new Bitmap(600, 150))
        using (var g = Graphics.FromImage(bmp))
        using (var font = new Font(FontFamily.GenericSansSerif, 48))
        {
            g.Clear(Color.White);
            g.DrawString("HELLO WORLD", font, Brushes.Black, 10, 30);
            // The bitmap is saved and disposed before OCR, so the file is complete and closed.
            bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
        }
        Assert.Equal("HELLO WORLD", TesseractHelpers.getText(png).Trim());
    }
}
