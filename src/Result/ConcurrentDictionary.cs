/*
 * Declares an empty generic class with no members or behavior.
 */
namespace RalreNex.Daemon.Windows.Bridge.Result
{
    class ConcurrentDictionary<T>
    {
    }
}
