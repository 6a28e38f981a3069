/*
 * Tests the result registry as seen through handles. Each value type is read back by its own
 * getter, and deleting is harmless for a handle already deleted or never created. Create stores a
 * value in a fresh result and returns its index, which is the handle the getters take.
 */
using RalreNex.Daemon.Windows.Bridge.Result;
using Xunit;

namespace RalreNex.Daemon.Windows.Bridge.Tests
{
    public class ResultTests
    {
        private static ulong Create(object value)
        {
            Result.Result result = Results.Create();
            result.SetValue(value);

            return result.GetIndex();
        }

        [Fact]
        public void ValuesAreReadByHandleAsTheirType()
        {
            Assert.Equal("a,b", Helpers.Read(Create("a,b"), DLLInterface.GetResultValueAsString));
            Assert.True(Helpers.Read(Create(true), DLLInterface.GetResultValueAsBoolean));
            Assert.Equal(7, Helpers.Read(Create(7), DLLInterface.GetResultValueAsInteger));
            Assert.Equal(2.5, Helpers.Read(Create(2.5), DLLInterface.GetResultValueAsDouble));
            // 1L << 40 is 1099511627776, beyond the int range, so only the long getter can read
            // it.
            Assert.Equal(1L << 40, Helpers.Read(Create(1L << 40), DLLInterface.GetResultValueAsLong));
            // The JSON getter serializes the stored int array as [1,2].
            Assert.Equal("[1,2]", Helpers.Read(Create(new[] { 1, 2 }), DLLInterface.GetResultValueAsJson));
        }

        [Fact]
        public void DeletedAndUnknownHandlesAreIgnored()
        {
            ulong handle = Create(true);
            ulong other = Create(false);

            DLLInterface.DeleteResult(handle);
            DLLInterface.DeleteResult(handle);
            // The second delete and the never-issued ulong.MaxValue both find nothing and do
            // nothing, and the other result stays readable.
            DLLInterface.DeleteResult(ulong.MaxValue);

            Assert.Null(Results.Get(handle));
            Assert.False(Helpers.Read(other, DLLInterface.GetResultValueAsBoolean));
            // Indexes only grow, so a new result never reuses a deleted handle.
            Assert.NotEqual(handle, Results.Create().GetIndex());
        }
    }
}
