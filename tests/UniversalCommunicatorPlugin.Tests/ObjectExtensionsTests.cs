/*
 * Checks that TryToUlongParse reads "0x000F" as hexadecimal and "15" as decimal, both giving 15.
 */
using UniversalCommunicatorPlugin.App.Helpers;
using Xunit;

namespace UniversalCommunicatorPlugin.Tests
{
    public class ObjectExtensionsTests
    {
        [Fact]
        public void UlongParseReadsHexadecimalAndDecimalStrings()
        {
            Assert.Equal(15UL, "0x000F".TryToUlongParse());
            Assert.Equal(15UL, "15".TryToUlongParse());
        }
    }
}
