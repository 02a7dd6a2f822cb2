/*
 * Formats the local time with hyphens as day-month-year hour-minute-second, for use in file names.
 */
using System;

public class TimeHelpers
{
    public static string getStrTimeNow()
    {
        string filename = DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss");
        return filename;
    }
}
