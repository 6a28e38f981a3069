// Stand-in for the framework's System.Management (WMI), built in its place where the OS is not
// Windows: Mono's own throws NotImplementedException. It answers "Select * From Win32_Process",
// with or without one "Where <property>=<value>" condition, from this machine's process table
// (/proc), read again at each Get. Only the members that the bridge calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private static readonly Regex queryPattern = new Regex(
            @"^\s*Select\s+\*\s+From\s+Win32_Process(?:\s+Where\s+(\w+)\s*=\s*'?([^']*?)'?)?\s*$",
            RegexOptions.IgnoreCase
        );

        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public List<ManagementObject> Get()
        {
            Match match = queryPattern.Match(query);

            if (!match.Success)
            {
                throw new NotSupportedException("Only Win32_Process can be queried here: " + query);
            }

            List<ManagementObject> processes = new List<ManagementObject>();

            foreach (string directory in Directory.GetDirectories("/proc"))
            {
                ManagementObject process = ReadProcess(directory);

                if (process != null && (!match.Groups[1].Success
                    || Convert.ToString(process[match.Groups[1].Value]) == match.Groups[2].Value))
                {
                    processes.Add(process);
                }
            }

            return processes;
        }

        /// <summary>
        /// Gives null for a folder that is no process, or whose process ended while it was read.
        /// </summary>
        private static ManagementObject ReadProcess(string directory)
        {
            uint processId;

            if (!uint.TryParse(Path.GetFileName(directory), out processId))
            {
                return null;
            }

            string stat;

            try
            {
                stat = File.ReadAllText(Path.Combine(directory, "stat"));
            }
            catch (IOException)
            {
                return null;
            }

            // The name in brackets may hold spaces and brackets, so the fields are counted from the
            // last closing bracket: state, then the parent's ID.
            string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');

            ManagementObject process = new ManagementObject();
            process["ProcessID"] = processId;
            process["ParentProcessID"] = uint.Parse(fields[1]);

            return process;
        }
    }

    /// <summary>
    /// One row of a query: its properties by name, which WMI compares without regard to case.
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
            set { properties[propertyName] = value; }
        }
    }
}
