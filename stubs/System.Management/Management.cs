// Stand-in for Windows' WMI on other systems: only the members that ProcessHelpers and
// SystemHelpers call. It answers Win32_Process from /proc and Win32_OperatingSystem from
// /etc/os-release, reading the real system on every query.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException in this stub, whereas the real
            // ManagementBaseObject throws ManagementException.
            get { return properties[propertyName]; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties) : base(properties)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Does nothing in this stub; the real collection releases the WMI objects it holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        /// <summary>
        /// Runs "SELECT ... FROM Win32_Process [WHERE Name = '...']" or
        /// "SELECT ... FROM Win32_OperatingSystem"; every property of a row is returned.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var className = Regex.Match(query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            var rows = new List<ManagementBaseObject>();
            if (className.Equals("Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
            {
                // Only Caption and OSArchitecture exist here, whereas a real Win32_OperatingSystem
                // row carries many more properties.
                rows.Add(new ManagementObject(new Dictionary<string, object> {
                    { "Caption", Regex.Match(File.ReadAllText("/etc/os-release"), "^PRETTY_NAME=\"?(.*?)\"?$", RegexOptions.Multiline).Groups[1].Value },
                    { "OSArchitecture", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit" },
                }));
            }
            else if (className.Equals("Win32_Process", StringComparison.OrdinalIgnoreCase))
            {
                var where = Regex.Match(query, @"\bWHERE\s+Name\s*=\s*'((?:\\.|[^'\\])*)'", RegexOptions.IgnoreCase);
                var name = Regex.Replace(where.Groups[1].Value, @"\\(.)", "$1");
                foreach (var row in processes())
                {
                    if (!where.Success || ((string)row["Name"]).Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        rows.Add(new ManagementObject(row));
                    }
                }
            }
            else
            {
                throw new NotSupportedException("The WMI stand-in has no class " + className);
            }
            return new ManagementObjectCollection(rows);
        }

        /// <summary>
        /// Name is the executable's file name with ".exe" added, as Windows names images.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> processes()
        {
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(dir), out pid)) continue;
                string[] args;
                string comm;
                try
                {
                    args = File.ReadAllText(dir + "/cmdline").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    comm = File.ReadAllText(dir + "/comm").Trim();
                }
                catch (IOException)
                {
                    continue;
                }
                // ProcessId is boxed as int here, while WMI returns Win32_Process.ProcessId as
                // uint.
                yield return new Dictionary<string, object> {
                    { "Name", (args.Length > 0 ? Path.GetFileName(args[0]) : comm) + ".exe" },
                    { "ProcessId", pid },
                    { "CommandLine", args.Length > 0 ? string.Join(" ", args) : null },
                };
            }
        }

        public void Dispose()
        {
        }
    }
}
