// Stand-in for the framework's System.DirectoryServices, built in its place where the OS is not
// Windows: Mono's own speaks LDAP only and rejects the WinNT:// local-accounts provider. It works on
// this machine's local accounts through the system's own tools (getent, chpasswd, usermod, userdel),
// which need root. Only the members that the bridge calls are here.
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
    /// <summary>
    /// The computer's container of accounts, or one account in it, which Children.Find gives.
    /// </summary>
    public class DirectoryEntry
    {
        private string name;
        private string homeDirectory;

        /// <summary>
        /// The path names this computer's container, the only one the stand-in knows.
        /// </summary>
        public DirectoryEntry(string path) { }

        public DirectoryEntries Children
        {
            get { return new DirectoryEntries(this); }
        }

        internal string GetName()
        {
            return name;
        }

        internal DirectoryEntry GetChild(string childName)
        {
            // getent fails where the passwd database has no such account.
            Run("getent", "passwd " + childName, null);

            DirectoryEntry account = new DirectoryEntry(null);
            account.name = childName;

            return account;
        }

        /// <summary>
        /// Every call reads the passwd database anew, so there is no cache to refresh.
        /// </summary>
        public void RefreshCache() { }

        /// <summary>
        /// SetPassword acts on the account at once, as the WinNT provider's does.
        /// </summary>
        public object Invoke(string methodName, params object[] args)
        {
            if (methodName != "SetPassword")
            {
                throw new NotSupportedException("Only SetPassword can be invoked here: " + methodName);
            }

            Run("chpasswd", "", name + ":" + args[0] + "\n");

            return null;
        }

        /// <summary>
        /// The property is kept on the entry until CommitChanges saves it.
        /// </summary>
        public void InvokeSet(string propertyName, params object[] args)
        {
            if (propertyName != "HomeDirectory")
            {
                throw new NotSupportedException("Only HomeDirectory can be set here: " + propertyName);
            }

            homeDirectory = (string)args[0];
        }

        public void CommitChanges()
        {
            if (homeDirectory != null)
            {
                Run("usermod", "-d \"" + homeDirectory + "\" " + name, null);

                homeDirectory = null;
            }
        }

        public void Close() { }

        /// <summary>
        /// Throws where the program exits with an error.
        /// </summary>
        internal static void Run(string fileName, string arguments, string input)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;

            using (Process process = Process.Start(startInfo))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();

                process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    throw new COMException(fileName + " " + arguments + " exited with " + process.ExitCode);
                }
            }
        }
    }

    /// <summary>
    /// The accounts under a container entry.
    /// </summary>
    public class DirectoryEntries
    {
        private readonly DirectoryEntry parent;

        internal DirectoryEntries(DirectoryEntry parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Throws where the container holds no account of that name.
        /// </summary>
        public DirectoryEntry Find(string name)
        {
            return parent.GetChild(name);
        }

        public void Remove(DirectoryEntry entry)
        {
            DirectoryEntry.Run("userdel", entry.GetName(), null);
        }
    }
}
