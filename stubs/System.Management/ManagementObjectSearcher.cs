// Stand-in for the framework's System.Management (WMI), built in its place where the OS is not
// Windows: Mono's own throws NotImplementedException. It answers "Select * From Win32_Process",
// with or without one "Where <property>=<value>" condition, from this machine's process table
// (/proc), read again at each Get: ProcessID, ParentProcessID, ExecutablePath and CommandLine.
// Only the members that the bridge calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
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

        public ManagementObjectCollection Get()
        {
            Match match = queryPattern.Match(query);

            if (!match.Success)
            {
                throw new NotSupportedException("Only Win32_Process can be queried here: " + query);
            }

            List<ManagementObject> processes = new List<ManagementObject>();
            // A query for one process ID reads that process's folder alone.
            string[] directories = match.Groups[1].Value.Equals("ProcessID", StringComparison.OrdinalIgnoreCase)
                ? new[] { Path.Combine("/proc", match.Groups[2].Value) }
                : Directory.GetDirectories("/proc");

            foreach (string directory in directories)
            {
                ManagementObject process = ReadProcess(directory);

                if (process != null && (!match.Groups[1].Success
                    || Convert.ToString(process[match.Groups[1].Value]) == match.Groups[2].Value))
                {
                    processes.Add(process);
                }
            }

            return new ManagementObjectCollection(processes);
        }

        public void Dispose()
        {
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
            process["ExecutablePath"] = ReadLink(Path.Combine(directory, "exe"));
            process["CommandLine"] = ReadCommandLine(Path.Combine(directory, "cmdline"));

            return process;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// The program's path, or null, as WMI gives it, where it may not be read (a kernel thread).
        /// </summary>
        private static string ReadLink(string path)
        {
            byte[] buffer = new byte[4096];
            int length = readlink(path, buffer, buffer.Length);

            return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, length);
        }

        /// <summary>
        /// The arguments joined as Windows writes a command line, quoted where they hold spaces;
        /// null where there are none (a kernel thread).
        /// </summary>
        private static string ReadCommandLine(string path)
        {
            string arguments;

            try
            {
                arguments = File.ReadAllText(path).TrimEnd('\0');
            }
            catch (IOException)
            {
                return null;
            }

            return arguments.Length == 0 ? null : String.Join(" ", arguments.Split('\0')
                .Select(argument => argument.Contains(" ") ? "\"" + argument + "\"" : argument));
        }
    }

    /// <summary>
    /// The rows of one query, which WMI holds until they are disposed.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> rows;

        public ManagementObjectCollection(List<ManagementObject> rows)
        {
            this.rows = rows;
        }

        public IEnumerator GetEnumerator()
        {
            return rows.GetEnumerator();
        }

        public void Dispose()
        {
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
