/*
 * Checks SutConnect with no service on the pipe: a ping fails with a message that names
 * SutService, and a read returns false with the default value. Parallel runs are turned off for
 * the assembly because the tests share one registry value and one pipe.
 */
using JaldeMex.SutBrick;
using JaldeMex.SutContracts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JaldeMex.SutBrick.Tests
{
    public class NoServiceTests
    {
        [Fact]
        public void WithoutServicePingAndGetFailWithDefaults()
        {
            using (SutConnect sut = new SutConnect())
            {
                string message;
                Assert.False(sut.PingService(out message));
                Assert.Contains("SutService", message);

                double value;
                Assert.False(sut.GetProductValue(new GroupSelector { Name = "none" }, "missing", out value));
                Assert.Equal(0.0, value);
            }
        }
    }
}
