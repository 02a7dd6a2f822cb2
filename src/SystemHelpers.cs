/*
 * Reports the WMI operating system caption and architecture as "caption - architecture". The last
 * object returned wins, and "" means none was returned.
 */
using System;

using System.Management;

public static class SystemHelpers
{
    public static string getWindowVersion()
    {
        string result = "";
        using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
        {
            var operatingSystems = searcher.Get();
            if (operatingSystems != null)
            {
                foreach (ManagementObject os in operatingSystems)
                {
                    result = os["Caption"].ToString() + " - " + os["OSArchitecture"].ToString();
                }
            }
            // Renames two old version strings in the caption to their familiar names.
            result = result.Replace("NT 5.1.2600", "XP");
            result = result.Replace("NT 5.2.3790", "Server 2003");
        }
        return result;
    }
}
