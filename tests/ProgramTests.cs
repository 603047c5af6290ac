using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using com.ellerix.rss;

namespace tests {
    public class ProgramTests {
        [Fact]
        public void onlyTheFirstInstanceIsSingleWhileItLives() {
            using (SingleProgramInstance first = new SingleProgramInstance("tests-instance")) {
                Assert.True(first.isSingleInstance());
                using (SingleProgramInstance second = new SingleProgramInstance("tests-instance")) {
                    Assert.False(second.isSingleInstance());
                    second.RaiseOtherProcess();
                }
                first.Dispose();
                using (SingleProgramInstance third = new SingleProgramInstance("tests-instance")) {
                    Assert.True(third.isSingleInstance());
                }
            }
        }

        private static void press(Properties properties, IButtonControl button) {
            properties.Show();
            ((Button)button).PerformClick();
            properties.Dispose();
        }

        [Fact]
        public void propertiesStoreWhatTheyShowOnOKAndNothingOnCancel() {
            Setup.initialize();
            RSSConfig.setHandheldDirectory("\\Temp");
            RSSConfig.setFeedBaseDirectory("/feeds");
            RSSConfig.setMaximumPagesToKeep(7);
            RSSConfig.setGenerateRSS(true);
            RSSConfig.setSaveEnclosures(false);
            RSSConfig.setDescriptionInIndex(IndexDescriptions.OLD);
            RSSConfig.setHttpTimeout(5000);
            RSSConfig.setLoggingLevel("Warn");
            Sites sites = new Sites();

            Properties properties = new Properties(sites);
            properties.Controls.OfType<NumericUpDown>().First().Value = 9;
            press(properties, properties.CancelButton);
            Assert.Equal(7, RSSConfig.getMaximumPagesToKeep());

            properties = new Properties(sites);
            properties.Controls.OfType<NumericUpDown>().First().Value = 9;
            properties.Controls.OfType<CheckBox>().Last().Checked = true;
            press(properties, properties.AcceptButton);

            Assert.Equal(9, RSSConfig.getMaximumPagesToKeep());
            Assert.Equal("\\Temp", RSSConfig.getHandheldDirectory());
            Assert.Equal("/feeds", RSSConfig.getActualFeedBaseDirectory());
            Assert.True(RSSConfig.getGenerateRSS());
            Assert.False(RSSConfig.getSaveEnclosures());
            Assert.Equal(IndexDescriptions.OLD, RSSConfig.getDescriptionInIndex());
            Assert.Equal(5000, RSSConfig.getHttpTimeout());
            Assert.Equal("Warn", RSSConfig.getLoggingLevel());
            Assert.NotNull(Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run").GetValue("ReallySimpleSnaggerActiveSyncService"));
        }
    }
}
