using System;
using System.DirectoryServices;

namespace RalreNex.Daemon.Windows.Bridge.User
{
    /// <summary>
    /// The container of this computer's local accounts.
    /// </summary>
    public static class Users
    {
        public static readonly DirectoryEntry directoryEntry = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");
    }
}
