/*
 * Tests the desktop program's windows and its single-instance guard by setting control values and
 * clicking buttons in code. They share configuration from Setup.initialize. They point the device
 * view at a temporary directory through RAPI_DEVICE_ROOT and clear it in finally blocks so later
 * tests do not see it.
 */
using System;
using System.IO;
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
                    // This is called on the instance that is not single; the test only requires
                    // that it returns without throwing.
                    second.RaiseOtherProcess();
                }
                // Releasing the first instance before its using block ends is what lets the third
                // instance, with the same name, report itself as single.
                first.Dispose();
                using (SingleProgramInstance third = new SingleProgramInstance("tests-instance")) {
                    Assert.True(third.isSingleInstance());
                }
            }
        }

        /// <summary>
        /// Shows the form, clicks its Accept or Cancel button and disposes it; the cast throws if
        /// that button is not a Button.
        /// </summary>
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
            // The first NumericUpDown is taken to be the pages-to-keep field, which the checks for
            // 7 and 9 rely on.
            properties.Controls.OfType<NumericUpDown>().First().Value = 9;
            press(properties, properties.CancelButton);
            // Cancel must leave the stored 7 alone even though the field showed 9.
            Assert.Equal(7, RSSConfig.getMaximumPagesToKeep());

            properties = new Properties(sites);
            properties.Controls.OfType<NumericUpDown>().First().Value = 9;
            // The last check box governs the startup entry that the registry check at the end
            // expects to find.
            properties.Controls.OfType<CheckBox>().Last().Checked = true;
            press(properties, properties.AcceptButton);

            Assert.Equal(9, RSSConfig.getMaximumPagesToKeep());
            // Settings made beforehand and not touched on the form must come back unchanged, so OK
            // writes back what the form loaded as well as what was edited.
            Assert.Equal("\\Temp", RSSConfig.getHandheldDirectory());
            Assert.Equal("/feeds", RSSConfig.getActualFeedBaseDirectory());
            Assert.True(RSSConfig.getGenerateRSS());
            Assert.False(RSSConfig.getSaveEnclosures());
            Assert.Equal(IndexDescriptions.OLD, RSSConfig.getDescriptionInIndex());
            Assert.Equal(5000, RSSConfig.getHttpTimeout());
            Assert.Equal("Warn", RSSConfig.getLoggingLevel());
            Assert.NotNull(Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run").GetValue("ReallySimpleSnaggerActiveSyncService"));
        }

        [Fact]
        public void deviceDirectoryChooserNestsEachDirectoryUnderItsOwnParent() {
            string device = Setup.temporaryDirectory();
            System.IO.Directory.CreateDirectory(Path.Combine(device, "Foo", "Sub"));
            System.IO.Directory.CreateDirectory(Path.Combine(device, "FooBar"));
            Environment.SetEnvironmentVariable("RAPI_DEVICE_ROOT", device);
            try {
                // The first node of the selector's tree is the device root; the selector is built
                // with \\FooBar as its argument.
                TreeNode root = new RAPIFileSelector("\\FooBar").Controls.OfType<TreeView>().First().Nodes[0];

                // FooBar must be a sibling of Foo, not its child, even though its name starts with
                // Foo.
                Assert.Equal(new[] { "Foo", "FooBar" }, root.Nodes.Cast<TreeNode>().Select(node => node.Text));
                // The tooltip carries the full device path, joined with backslashes.
                Assert.Equal("\\Foo\\Sub", root.Nodes[0].Nodes[0].ToolTipText);
            } finally {
                Environment.SetEnvironmentVariable("RAPI_DEVICE_ROOT", null);
            }
        }

        [Fact]
        public void aFailedUpdateLeavesTheWindowRunningAndShownAgain() {
            string working = Setup.initialize();
            System.IO.File.Delete(Path.Combine(working, "Sites.xml"));
            System.IO.File.Delete(Path.Combine(working, "index.html"));
            // A directory named index.html makes writing the index fail, so the update clicked
            // below cannot succeed.
            System.IO.Directory.CreateDirectory(Path.Combine(working, "index.html"));
            ReallySimpleSnagger window = new ReallySimpleSnagger();
            try {
                window.Show();
                window.Controls.OfType<Button>().First(button => button.Text == "&Update").PerformClick();
                DateTime until = DateTime.Now.AddSeconds(20);
                // Pumps the message queue until the window is visible again or 20 seconds pass;
                // the assertion fails if it never reappears.
                while (!window.Visible && DateTime.Now < until) {
                    Application.DoEvents();
                }
                Assert.True(window.Visible);
            } finally {
                window.Dispose();
                // Removes the blocking directory so the working directory can be used again.
                System.IO.Directory.Delete(Path.Combine(working, "index.html"));
            }
        }
    }
}
