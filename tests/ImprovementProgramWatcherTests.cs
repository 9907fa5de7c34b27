/*
 * Tests how ImprovementProgramWatcher turns the EnableImprovementProgram registry value into
 * IsSutUploadAllowed, and when it raises SutUploadAllowedChanged. Each test changes the value
 * through ImprovementProgramSetting, so the value found before the test is put back afterwards.
 */
using System.Collections.Generic;
using Xunit;

namespace JaldeMex.SutBrick.Tests
{
    public class ImprovementProgramWatcherTests
    {
        [Fact]
        public void OnlyTrueTextAllowsUpload()
        {
            using (ImprovementProgramSetting setting = new ImprovementProgramSetting())
            {
                // Upper case, lower case and surrounding spaces are all expected to allow upload.
                foreach (string allowing in new[] { "True", "true", "  TRUE  " })
                {
                    setting.Set(allowing);
                    Assert.True(ImprovementProgramWatcher.IsSutUploadAllowed, allowing);
                }

                foreach (object disallowing in new object[] { "False", null, "yes", 1 })
                {
                    // Each case starts from an allowed state, so a pass shows that the value
                    // turned upload off rather than found it already off.
                    setting.Set("True");
                    setting.Set(disallowing);
                    Assert.False(ImprovementProgramWatcher.IsSutUploadAllowed, "" + disallowing);
                }
            }
        }

        [Fact]
        public void ChangedIsRaisedOnlyWhenTheValueFlips()
        {
            List<bool> told = new List<bool>();
            System.EventHandler<SutUploadAllowedChangedEventArgs> handler = (sender, e) => told.Add(e.UploadAllowed);

            using (ImprovementProgramSetting setting = new ImprovementProgramSetting())
            {
                // This write comes before the handler is attached, so it is not recorded, and the
                // next write is a real flip.
                setting.Set("False");
                ImprovementProgramWatcher.SutUploadAllowedChanged += handler;
                try
                {
                    setting.Set("True", true);
                    setting.Set("true", true);
                    setting.Set("False", true);
                    setting.Set("False", true);
                }
                finally
                {
                    ImprovementProgramWatcher.SutUploadAllowedChanged -= handler;
                }
            }

            // Four writes give only two events, because "true" after "True" and the second "False"
            // leave the allowed state unchanged.
            Assert.Equal(new[] { true, false }, told);
        }
    }
}
