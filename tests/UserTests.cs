/*
 * Checks the User class against real local accounts, which needs root. Each test works on an
 * account named after this process's ID, made by useradd before the test and removed by userdel
 * after it. Effects are read back with getent from the shadow and passwd databases. Run returns
 * null on failure, so a missing account shows up as null.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Xunit;

namespace RalreNex.Daemon.Windows.Bridge.Tests
{
    /// <summary>
    /// Each test works on a throwaway local account of its own; changing accounts needs root.
    /// </summary>
    public class UserTests : IDisposable
    {
        /// <summary>
        /// Every test uses this same name, so Dispose must remove the account before the next
        /// test's useradd can succeed.
        /// </summary>
        private readonly string name = "bridge" + System.Diagnostics.Process.GetCurrentProcess().Id;
        private readonly User.User user;

        public UserTests()
        {
            Run("useradd", name);
            user = new User.User(name);
        }

        public void Dispose()
        {
            // After DeleteRemovesTheAccount the account is already gone; userdel then fails, and
            // Run just returns null.
            Run("userdel", name);
        }

        /// <summary>
        /// The program's standard output, or null where it fails.
        /// </summary>
        private static string Run(string fileName, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                return process.ExitCode == 0 ? output : null;
            }
        }

        [Fact]
        public void SetPasswordChangesTheHash()
        {
            string before = Run("getent", "shadow " + name);

            user.setPassword("Secret-1");

            Assert.NotEqual(before, Run("getent", "shadow " + name));
            // The password field, second on the shadow line, must now start with $, the mark of a
            // crypt hash.
            Assert.StartsWith(name + ":$", Run("getent", "shadow " + name));
        }

        [Fact]
        public void SetHomeDirectoryChangesTheHome()
        {
            user.setHomeDirectory("/tmp/home of " + name);

            // Field 5 of a passwd line, counting from 0, is the home directory; the spaces in the
            // path check that it reached usermod as one argument.
            Assert.Equal("/tmp/home of " + name, Run("getent", "passwd " + name).Split(':')[5]);
        }

        [Fact]
        public void DeleteRemovesTheAccount()
        {
            user.delete();

            Assert.Null(Run("getent", "passwd " + name));
        }

        [Fact]
        public void UnknownAccountThrows()
        {
            // An account that does not exist must surface as a COMException rather than pass
            // silently.
            Assert.ThrowsAny<COMException>(() => new User.User("nosuch" + name).setPassword("Secret-1"));
        }
    }
}
