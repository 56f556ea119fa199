/*
 * Passes only when ProcessChecker finds no other running process named CyleNo.
 */
using FennoBex.Windows.Utilties;
using Xunit;

namespace CyleNo.Tests
{
    public class ProcessCheckerTest
    {
        [Fact]
        public void IsOnlyProcessWhenNoOtherCopyRuns()
        {
            Assert.True(ProcessChecker.IsOnlyProcess("CyleNo"));
        }
    }
}
