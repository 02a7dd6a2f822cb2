/*
 * Finds, starts, runs and ends processes, using System.Diagnostics and WMI queries. The methods
 * share no state and do not call one another. They are linked only by process ids: StartProcess
 * and checkExistsCommandLineOfProcess return one, and KillProcessId takes one. All three use 0 for
 * "no process", and KillProcessId ignores a pid of 0, so a failed lookup or launch can be passed
 * straight to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Management;

public static class ProcessHelpers {

    public static List<Process> getProcessByName(string name)
    {
        return Process.GetProcessesByName(name).ToList();
    }

    public static Process GetProcessById(int pid)
    {
        return Process.GetProcessById(pid);
    }

    public static void killApp()
    {
        // Ends the process with exit code 0; Environment.Exit does not return to its caller
        // normally.
        Environment.Exit(0);
        System.Diagnostics.Process.GetCurrentProcess().Kill();
    }
    
    public static void KillProcessId(int pid)
    {
        try
        {
            // Pid 0 is the failure value of StartProcess and checkExistsCommandLineOfProcess, so
            // it is treated as nothing to kill.
            if (pid == 0)
            {
                return;
            }

            // GetProcessById throws ArgumentException when no process has this pid, for example
            // because it has already exited; that case is ignored silently, while other errors
            // such as a refused Kill are written to the console.
            try
            {
                Process prc = Process.GetProcessById(pid);
                prc.Kill();
            }
            catch (ArgumentException)
            {
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("KillProcessId: " + e.Message);
        }
        
    }

    public static int checkExistsCommandLineOfProcess(string process, string _commandline)
    {
        // Win32_Process names include the extension, so "notepad" is queried as "notepad.exe".
        if (!process.EndsWith(".exe"))
        {
            process += ".exe";
        }
        // Backslashes and single quotes are escaped so the name stays inside the WQL string
        // literal.
        string query = "SELECT CommandLine, ProcessId FROM Win32_Process WHERE Name = '" + process.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
        using (var searcher = new ManagementObjectSearcher(query))
        {
            using (var results = searcher.Get())
            {
                foreach (var profile in results)
                {
                    object commandLine = profile["CommandLine"];

                    // Processes whose command line WMI reports as null are skipped rather than
                    // matched.
                    if (commandLine == null)
                    {
                        continue;
                    }

                    string command = commandLine.ToString();
                    // The first process in WMI enumeration order whose command line contains the
                    // substring wins; later matches are never looked at.
                    if (command.contains(_commandline))
                    {
                        try
                        {
                            object pid = profile["ProcessId"];
                            if (pid == null)
                            {
                                // A match without a pid ends the search with 0, whereas a pid that
                                // fails to parse is swallowed and the search continues with the
                                // next process.
                                return 0;
                            }
                            return int.Parse(pid.ToString());
                        }
                        catch { };
                    }
                }
            }
        }
        // 0 means no process of that name had a matching command line.
        return 0;
    }

    /// <summary>
    /// Runs the program without a shell or window, waits for it to end and returns its standard
    /// output.
    /// </summary>
    public static string runProcess(string pathexe, string arg, ProcessWindowStyle processWindowStyle = ProcessWindowStyle.Hidden)
    {
        using (Process proc = new Process())
        {
            proc.StartInfo.FileName = pathexe;
            proc.StartInfo.Arguments = arg;
            proc.StartInfo.WindowStyle = processWindowStyle;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.Start();
            // Output is read to the end before WaitForExit so the child cannot block on a full
            // output pipe while this method waits for it.
            string output = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit();
            return output;
        }
    }

    /// <summary>
    /// Returns the started program's pid, or 0 if any step up to reading the id throws, such as a
    /// missing file.
    /// </summary>
    public static int StartProcess(string pathexe, string arg, ProcessWindowStyle processWindowStyle = ProcessWindowStyle.Hidden)
    {
        try
        {
            Process proc = new Process();
            proc.StartInfo.FileName = pathexe;
            proc.StartInfo.Arguments = arg;
            proc.StartInfo.WindowStyle = processWindowStyle;
            proc.Start();
            // WaitForInputIdle throws for processes without a message loop; they still started.
            try { proc.WaitForInputIdle(); } catch (InvalidOperationException) { }
            int pid = proc.Id;
            // Disposing releases only this handle; the started program keeps running and is known
            // afterwards only by the returned pid.
            proc.Dispose();
            return pid;
        }
        catch
        {

        }
        return 0;
    }
}
