/*
 * Exports reads and deletion for results that other exports create and identify by index. Each
 * getter fetches the result by index and returns its error flag, its message or one view of its
 * value, without removing it; only DeleteResult calls Delete.
 */
namespace RalreNex.Daemon.Windows.Bridge.Result
{
    public class DLLInterface
    {
        /// <summary>
        /// When Results.Get gives null for the index, nothing happens.
        /// </summary>
        public static void DeleteResult(ulong index)
        {
            Result result = Results.Get(index);

            if (result != null)
            {
                result.Delete();
            }
        }

        public static bool ResultIsError(ulong index)
        {
            return Results.Get(index).IsError();
        }

        public static string GetResultErrorMessage(ulong index)
        {
            return Results.Get(index).GetErrorMessage();
        }

        public static string GetResultValueAsString(ulong index)
        {
            return Results.Get(index).GetValueAsString();
        }

        public static bool GetResultValueAsBoolean(ulong index)
        {
            return Results.Get(index).GetValueAsBoolean();
        }

        public static int GetResultValueAsInteger(ulong index)
        {
            return Results.Get(index).GetValueAsInteger();
        }

        public static double GetResultValueAsDouble(ulong index)
        {
            return Results.Get(index).GetValueAsDouble();
        }

        public static long GetResultValueAsLong(ulong index)
        {
            return Results.Get(index).GetValueAsLong();
        }

        public static string GetResultValueAsJson(ulong index)
        {
            return Results.Get(index).GetValueAsJson();
        }
    }
}
