/*
 * Manages one account, identified by name, through the directory entry that Users holds. It can
 * delete the account, set its password or home directory, and grant it full control of a folder.
 * Each account operation refreshes that shared parent entry and looks the account up again, so no
 * child entry is kept between calls. Each entry is closed after its change.
 */
using System.DirectoryServices;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace RalreNex.Daemon.Windows.Bridge.User
{
    public class User
    {
        private readonly string name;

        public User(string name)
        {
            this.name = name;
        }

        public string getName()
        {
            return name;
        }

        /// <summary>
        /// Removing the child from the parent's collection deletes the account itself, not only the
        /// cached entry.
        /// </summary>
        public void delete()
        {
            DirectoryEntry directoryEntry = getDirectoryEntry();

            Users.directoryEntry.Children.Remove(directoryEntry);

            directoryEntry.Close();
        }

        public void setPassword(string password)
        {
            DirectoryEntry directoryEntry = getDirectoryEntry();

            // Calls the account object's own SetPassword method through directory services.
            directoryEntry.Invoke("SetPassword", new object[] { password });
            directoryEntry.CommitChanges();

            directoryEntry.Close();
        }

        /// <summary>
        /// The rule grants FullControl, inherited by subfolders and files. AddAccessRule merges it
        /// with the existing rules, and nothing changes on disk until SetAccessControl runs.
        /// </summary>
        public void assignPermissions(string directoryPath)
        {
            var directoryInfo = new DirectoryInfo(directoryPath);

            var accessControl = directoryInfo.GetAccessControl();

            accessControl.AddAccessRule(
                new FileSystemAccessRule(
                    new NTAccount(getName()),
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow
                )
            );

            directoryInfo.SetAccessControl(accessControl);
        }

        public void setHomeDirectory(string directoryPath)
        {
            DirectoryEntry directoryEntry = getDirectoryEntry();

            // The new home is cached on the entry until CommitChanges saves it.
            directoryEntry.InvokeSet("HomeDirectory", new object[] { directoryPath });
            directoryEntry.CommitChanges();

            directoryEntry.Close();
        }

        /// <summary>
        /// RefreshCache reloads the shared parent entry first, so an account created since the last
        /// lookup can be found.
        /// </summary>
        private DirectoryEntry getDirectoryEntry()
        {
            Users.directoryEntry.RefreshCache();

            return Users.directoryEntry.Children.Find(getName());
        }
    }

    public class UserException : System.Exception
    {
        public UserException(string message) : base(message) { }
    }
}
