namespace RalreNex.Daemon.Windows.Bridge.Process.ChildProcess.io
{
    /// <summary>
    /// One line of a child process's output, marked when it came from standard error.
    /// </summary>
    public class OutputItem
    {
        private readonly string text;
        private readonly bool error;

        public OutputItem(string text, bool error = false)
        {
            this.text = text;
            this.error = error;
        }

        public string GetText()
        {
            return text;
        }

        public bool IsError()
        {
            return error;
        }
    }
}
