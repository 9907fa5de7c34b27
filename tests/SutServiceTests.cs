using System;
using System.Collections.Generic;
using JaldeMex.SutContracts;
using Xunit;

namespace JaldeMex.SutBrick.Tests
{
    public class SutServiceTests : IClassFixture<SutServiceFixture>
    {
        readonly SutServiceFixture fixture;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes into a new GUID group and
        /// never reads another test's values.
        /// </summary>
        readonly GroupSelector group = new GroupSelector { Name = Guid.NewGuid().ToString() };

        public SutServiceTests(SutServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Uses the string getter because every name these tests poll for is stored as text.
        /// </summary>
        bool IsStored(SutConnect sut, string valueName)
        {
            string value;
            return sut.GetProductValue(group, valueName, out value);
        }

        [Fact]
        public void EachSendCallReadsBack()
        {
            using (SutConnect sut = new SutConnect())
            {
                sut.SetApplicationValue(group, "app", "width", 1.5);
                // Only depth from this list is checked below, under the pair's own name and not
                // under the list name.
                sut.SetApplicationValues(group, "app", "unused", new List<NameValuePair>
                {
                    new NameValuePair { Name = "height", Value = 2 },
                    new NameValuePair { Name = "depth", Value = 3 }
                });
                sut.SetApplicationCharacteristic(group, "app", "colour", "blue");
                sut.IncreaseProductCounter(group, "runs");
                sut.IncreaseProductCounter(group, "runs", 2.5);
                sut.UpdateProductMinMaxAvgValue(group, "load", 4);
                sut.UpdateProductMinMaxAvgValues(group, new List<NameValuePair>
                {
                    new NameValuePair { Name = "load", Value = 8 },
                    new NameValuePair { Name = "load", Value = 0 }
                });
                sut.SetProductValue(group, "speed", 7.0);
                sut.SetProductValue(group, "edition", "pro");

                // Items go in order, so the last one read back means all were sent.
                Assert.True(SutServiceFixture.WaitUntil(() => IsStored(sut, "edition")));

                double number;
                string text;
                MinMaxAvgNou minMaxAvg;
                Assert.True(sut.GetApplicationValue(group, "app", "width", out number));
                Assert.Equal(1.5, number);
                Assert.True(sut.GetApplicationValue(group, "app", "depth", out number));
                Assert.Equal(3, number);
                Assert.True(sut.GetApplicationCharacteristic(group, "app", "colour", out text));
                Assert.Equal("blue", text);
                Assert.True(sut.GetProductCounter(group, "runs", out number));
                // The test expects the call without an increment to add 1, so the counter is 1 +
                // 2.5 = 3.5.
                Assert.Equal(3.5, number);
                Assert.True(sut.GetProductMinMaxAvgValue(group, "load", out minMaxAvg));
                // The loads 4, 8 and 0 give a minimum of 0, a maximum of 8, an average of (4 + 8 +
                // 0) / 3 = 4 and a count of 3.
                Assert.Equal(new double[] { 0, 8, 4, 3 }, new double[] { minMaxAvg.Min, minMaxAvg.Max, minMaxAvg.Avg, minMaxAvg.Nou });
                Assert.True(sut.GetProductValue(group, "speed", out number));
                Assert.Equal(7.0, number);
                Assert.True(sut.GetProductValue(group, "edition", out text));
                Assert.Equal("pro", text);

                // The same name in another group must not be found.
                Assert.False(sut.GetProductValue(new GroupSelector { Name = "other" }, "edition", out text));
            }
        }

        [Fact]
        public void PingSucceedsWithEmptyMessage()
        {
            using (SutConnect sut = new SutConnect())
            {
                string message;
                Assert.True(sut.PingService(out message));
                // A successful ping gives an empty message, not null.
                Assert.Equal(string.Empty, message);
            }
        }

        [Fact]
        public void ItemsQueuedWhileProgramIsOffAreDropped()
        {
            using (ImprovementProgramSetting setting = new ImprovementProgramSetting())
            using (SutConnect sut = new SutConnect())
            {
                setting.Set("False");
                sut.SetProductValue(group, "dropped", "x");
                // Waiting for an empty queue makes sure the worker has taken the item before the
                // setting is turned back on.
                Assert.True(SutServiceFixture.WaitUntil(sut.QueueIsEmpty));

                setting.Set("True");
                sut.SetProductValue(group, "sent", "y");
                Assert.True(SutServiceFixture.WaitUntil(() => IsStored(sut, "sent")));
                // This is checked only after "sent" is stored. Items go in order, so "dropped"
                // would already be there if it had been sent.
                Assert.False(IsStored(sut, "dropped"));
            }
        }

        [Fact]
        public void ItemIsRetriedUntilTheServiceAnswers()
        {
            using (SutConnect sut = new SutConnect())
            {
                // Stop kills the service process, and the finally block starts it again even if
                // the send throws, so later tests still have a service.
                fixture.Stop();
                try
                {
                    sut.SetProductValue(group, "late", "z");
                    // Long enough for the worker to try and fail at least once.
                    System.Threading.Thread.Sleep(1500);
                }
                finally
                {
                    fixture.Start();
                }
                // The 20 s poll leaves time for the restart and for the worker's next retry.
                Assert.True(SutServiceFixture.WaitUntil(() => IsStored(sut, "late")));
            }
        }

        [Fact]
        public void DisposeSendsWhatIsStillQueued()
        {
            // No using block here, because the test disposes explicitly and then reads through a
            // second connection.
            SutConnect sut = new SutConnect();
            string message;
            // The ping confirms the service answers, so a failure below points at Dispose and not
            // at a missing service.
            Assert.True(sut.PingService(out message));
            sut.SetProductValue(group, "first", "a");
            sut.SetProductValue(group, "second", "b");
            sut.SetProductValue(group, "last", "c");
            sut.Dispose();

            using (SutConnect reader = new SutConnect())
            {
                // There is no polling here, because Dispose must have delivered all three items
                // before it returned.
                Assert.True(IsStored(reader, "last"));
            }
        }
    }
}
