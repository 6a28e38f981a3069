/*
 * Holds a login name and plain password for starting a child process as another account, and
 * copies the password into the SecureString that ProcessStartInfo.Password takes.
 */
using System.Security;

namespace RalreNex.Daemon.Windows.Bridge.Process.ChildProcess
{
    public class User
    {
        private readonly string name;
        private readonly string password;

        public User(string name, string password)
        {
            this.name = name;
            this.password = password;
        }

        public string GetName()
        {
            return name;
        }

        public string GetPassword()
        {
            return password;
        }

        /// <summary>
        /// Each call builds a new SecureString one char at a time; an empty password yields an
        /// empty one.
        /// </summary>
        public SecureString GetSecurePasswordString()
        {
            string pass = GetPassword();

            SecureString secureString = new SecureString();

            for (int i = 0; i < pass.Length; i++)
            {
                secureString.AppendChar(pass[i]);
            }

            return secureString;
        }
    }
}
