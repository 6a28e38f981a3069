using RalreNex.Daemon.Windows.Bridge.Hardware.Processor;
using RalreNex.Daemon.Windows.Bridge.Process.ChildProcess.io;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace RalreNex.Daemon.Windows.Bridge.Process.ChildProcess
{
    /// <summary>
    /// A process started by this library, with redirected I/O and callbacks run once it has exited.
    /// </summary>
    public class ChildProcess
    {
        private int id;
        private User user;
        private readonly Io io;
        private System.Diagnostics.Process native;
        private string workingDirectory;
        private bool exited;

        private readonly List<OnExitCallbackDelegate> onExitCallbacks = new List<OnExitCallbackDelegate>();

        public ChildProcess()
        {
            io = new Io(this);
        }

        public int GetId()
        {
            return id;
        }

        public void SetId(int id)
        {
            this.id = id;
        }

        public User GetUser()
        {
            return user;
        }

        public void SetUser(User user)
        {
            this.user = user;
        }

        public string GetWorkingDirectory()
        {
            return workingDirectory;
        }

        public bool HasWorkingDirectory()
        {
            return workingDirectory != null;
        }

        public void SetWorkingDirectory(string directory)
        {
            workingDirectory = directory;
        }

        public void SetProcessorAffinity(Processor[] processors)
        {
            GetProcess().SetProcessorAffinity(processors);
        }

        public Io GetIo()
        {
            return io;
        }

        public void Spawn(string fileName, string arguments)
        {
            native = new System.Diagnostics.Process();
            native.StartInfo.FileName = fileName;
            native.StartInfo.Arguments = arguments;
            // Redirecting the standard streams and starting under other credentials both need
            // UseShellExecute to be false.
            native.StartInfo.UseShellExecute = false;
            native.StartInfo.CreateNoWindow = true;
            native.StartInfo.RedirectStandardError = true;
            native.StartInfo.RedirectStandardInput = true;
            native.StartInfo.RedirectStandardOutput = true;
            // The account's profile is loaded so that programs which rely on per-user settings
            // find them.
            native.StartInfo.LoadUserProfile = true;
            native.StartInfo.ErrorDialog = false;
            native.Exited += (object sender, EventArgs args) => { };

            if (HasWorkingDirectory())
            {
                native.StartInfo.WorkingDirectory = GetWorkingDirectory();
            }

            User user = GetUser();

            if (user != null)
            {
                native.StartInfo.UserName = user.GetName();
                native.StartInfo.Password = user.GetSecurePasswordString();
            }

            native.Start();

            // The ID is stored at start time so that later lookups by ID still work.
            SetId(native.Id);

            // The readers start first, as waiting for exit joins them; waiting runs on its own
            // thread so that Spawn returns at once.
            GetIo().listen();
            new Thread(ListenForExit).Start();
        }

        public void Stop()
        {
            Kill();
        }

        public void Kill()
        {
            try
            {
                // Children are found before the kill, because afterwards the system may give them
                // another parent.
                List<Process> children = GetChildren();

                // The Win32Exception catch covers native.Kill as well, so an access-denied error
                // there skips the children too.
                native.Kill();

                // There is no way to kill super user processes without higher permissions.
                children.ForEach(process =>
                {
                    if (!process.HasExited())
                    {
                        process.Kill();
                    }
                });
            }
            catch (Win32Exception exception)
            {
                // The error is matched on its message text, so a system with another display
                // language rethrows it.
                if (exception.Message != "Access is denied")
                {
                    throw;
                }
            }
        }

        public int GetExitCode()
        {
            return native.ExitCode;
        }

        public void Delete()
        {
            // Only removes the object from the registry; it neither kills the process nor releases
            // the native handle.
            ChildProcesses.GetAll().Remove(this);
        }

        public bool HasExited()
        {
            return this.exited;
        }

        private void SetHasExited(bool hasExited)
        {
            this.exited = hasExited;
        }

        public void WaitForExit()
        {
            if (!HasExited())
            {
                AutoResetEvent autoResetEvent = new AutoResetEvent(false);

                OnExit(() => { autoResetEvent.Set(); });

                // The flag is checked again once the callback is added, as an exit in between runs
                // the callbacks without it.
                if (!HasExited())
                {
                    autoResetEvent.WaitOne();
                }
            }
        }

        private Process GetProcess()
        {
            return Processes.Get(GetId());
        }

        public List<Process> GetChildren()
        {
            return GetProcess().GetChildren();
        }

        public void OnExit(OnExitCallbackDelegate callback)
        {
            lock (onExitCallbacks)
            {
                this.onExitCallbacks.Add(callback);
            }
        }

        public System.Diagnostics.Process GetNative()
        {
            return native;
        }

        private void ListenForExit()
        {
            native.WaitForExit();

            // Ensure that all output from the process was read.
            GetIo().waitForEndOfStream();

            // The flag is set only after output has drained, so anyone who sees HasExited can read
            // all of the output.
            SetHasExited(true);

            // The callbacks run from a copy taken under the lock that OnExit adds under, so a
            // callback added meanwhile misses the copy only when it can already see the flag.
            List<OnExitCallbackDelegate> callbacks;

            lock (onExitCallbacks)
            {
                callbacks = new List<OnExitCallbackDelegate>(onExitCallbacks);
            }

            callbacks.ForEach(callback => callback.Invoke());
        }

        public delegate void OnExitCallbackDelegate();
    }
}
