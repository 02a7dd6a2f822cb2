/*
 * Finds processes by name, copies their name, start time, pid and main window handle into HProcess
 * objects, and polls for one that started recently.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Threading;

public static class process
{
   
    /// <summary>
    /// Failures to kill a single process are ignored, and the remaining processes are still tried.
    /// </summary>
    public static void killProcessByName(string name)
    {
        foreach (Process item in Process.GetProcessesByName(name))
        {
            try
            {
                item.Kill();
            }
            catch { }
        }
    }

    public static List<HProcess> get_process_by_name(string name, bool get_hwnd = true)
    {
        List<HProcess> list = new List<HProcess>();
        // GetProcessesByName expects no extension, so every ".exe" in the name is removed.
        name = name.Replace(".exe", "");
        Process[] processlist = Process.GetProcessesByName(name);
        foreach (Process theprocess in processlist)
        {
            if (get_hwnd)
            {
                // With get_hwnd set, processes without a main window, such as those not yet
                // showing one, are skipped.
                if (theprocess.MainWindowHandle == IntPtr.Zero)
                {
                    continue;
                }
            }
            HProcess hpro = new HProcess();
            hpro.Name = theprocess.ProcessName;
        
            // StartTime throws for processes whose details cannot be read, and that exception is
            // not caught here.
            hpro.StartTime = theprocess.StartTime;
            hpro.Pid = theprocess.Id;
            hpro.Hwnd = theprocess.MainWindowHandle;
            list.Add(hpro);
        }
        return list;
    }

    /// <summary>
    /// Checks up to timewait times, one second apart, and returns the first process for which
    /// hstr.tinh_thoi_gian_2_datetime of its start time and now is not above the limit. With
    /// timewait 10 it gives up with null after about ten seconds.
    /// </summary>
    public static HProcess find_process(string name, int thoi_gian_mo_app_nho_hon_so_giay = 20, int timewait = 10, bool get_hwnd = true)
    {
        for(int i=0;i< timewait; i++)
        {
            List<HProcess> all_process = process.get_process_by_name(name, get_hwnd);
            for (int x = 0; x < all_process.Count; x++)
            {
                HProcess pro = all_process[x];
                if (hstr.tinh_thoi_gian_2_datetime(pro.StartTime, DateTime.Now) > thoi_gian_mo_app_nho_hon_so_giay)
                {
                    continue;
                }
                return pro;
            }
            Thread.Sleep(1000);
        }
        return null;
    }
}
