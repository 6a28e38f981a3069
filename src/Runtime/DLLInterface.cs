/*
 * Reports through a Result whether the current process runs as LocalSystem or as a member of the
 * built-in Administrators group, returning the result's index.
 */
using RalreNex.Daemon.Windows.Bridge.Result;
using System;
using System.Security.Principal;

namespace RalreNex.Daemon.Windows.Bridge.Runtime
{
    public class DLLInterface
    {
        public static ulong IsRunningWithElevatedPermissions()
        {
            Result.Result result = Results.Create();

            try
            {
                WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
                WindowsPrincipal windowsPrincipal = new WindowsPrincipal(windowsIdentity);
                // Under UAC, an administrator's unelevated token makes IsInRole return false, so
                // only an elevated or system process gives true.
                bool hasPermissions = windowsIdentity.IsSystem || windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);

                result.SetValue(hasPermissions);
            }
            catch (Exception exception)
            {
                result.SetIsError(true);
                result.SetErrorMessage(exception.Message);
            }

            return result.GetIndex();
        }
    }
}
