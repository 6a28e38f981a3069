using Newtonsoft.Json;

namespace RalreNex.Daemon.Windows.Bridge.Result
{
    /// <summary>
    /// The outcome of one entry point call, kept in Results under its index until it is deleted.
    /// </summary>
    public class Result
    {
        private readonly ulong index;
        private object value;
        private bool isError;
        private string errorMessage;

        public Result(ulong index)
        {
            this.index = index;
        }

        public ulong GetIndex()
        {
            return index;
        }

        public void SetValue(object value)
        {
            this.value = value;
        }

        public bool IsError()
        {
            return isError;
        }

        public void SetIsError(bool isError)
        {
            this.isError = isError;
        }

        public string GetErrorMessage()
        {
            return errorMessage;
        }

        public void SetErrorMessage(string errorMessage)
        {
            this.errorMessage = errorMessage;
        }

        /// <summary>
        /// The typed getters cast the stored value, so a value must be read as the type it was
        /// stored as; an enum can also be read as its number.
        /// </summary>
        public string GetValueAsString()
        {
            return (string)value;
        }

        public bool GetValueAsBoolean()
        {
            return (bool)value;
        }

        public int GetValueAsInteger()
        {
            return (int)value;
        }

        public double GetValueAsDouble()
        {
            return (double)value;
        }

        public long GetValueAsLong()
        {
            return (long)value;
        }

        public string GetValueAsJson()
        {
            return JsonConvert.SerializeObject(value);
        }

        public void Delete()
        {
            Results.Remove(GetIndex());
        }
    }
}
