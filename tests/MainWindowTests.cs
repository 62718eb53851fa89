/*
 * Tests the main window twice: once inside the test process and once as the built program started
 * on its own. The first test sets the program's static command-line file name and the private
 * static app and plugins fields of AppInstance by reflection, then shows the form and clicks menu
 * items to flip the 4 x 3 marked picture and undo the flip. The second test starts the built
 * executable under mono with a saved picture, and passes only if the program is still running
 * after five seconds. Both tests write the picture to a temp file and delete it at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Common;
using ImageProcessPlugins;
using Xunit;

namespace ImageProcesser.Tests
{
    public class MainWindowTests
    {
        private static readonly Assembly Program = typeof(ImageProcessorForm).Assembly;

        private static string SavePicture()
        {
            // A new GUID name keeps test runs from sharing a file, and each caller deletes the
            // file when it is done.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            TransformPluginTests.MarkedPicture().Save(path);
            return path;
        }

        private static ToolStripMenuItem MenuItem(Form form, string menu, string item)
        {
            // Single throws when a menu text is missing or appears twice, so the texts must match
            // exactly, ampersand mnemonics included.
            ToolStripMenuItem parent = form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == menu);
            return parent.DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text == item);
        }

        [Fact]
        public void FlipFromThePluginMenuThenUndoGivesTheFirstPictureBack()
        {
            // Initialize looks for Plugins beside the test host's exe, so the test fills AppInstance
            // with the Transform plug-in as Initialize does.
            string path = SavePicture();
            // The field is static, so null is passed as the target.
            Program.GetType("ImageProcesser.Program").GetField("CommandLineFileName").SetValue(null, path);
            Type appInstance = Program.GetType("ImageProcesser.AppInstance");
            ImageProcessApp app = new ImageProcessApp();
            TransformPlugins plugin = new TransformPlugins();
            plugin.Load(app);
            appInstance.GetField("app", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, app);
            appInstance.GetField("plugins", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new List<IProcessorPlugin> { plugin });

            using (ImageProcessorForm form = new ImageProcessorForm())
            {
                form.Show();
                // Showing the form must have opened the file named by CommandLineFileName and made
                // the form's "view" control the app's image view.
                Assert.Equal(path, app.FileName);
                Assert.Same(form.Controls.Find("view", true)[0], app.ImageView);
                Assert.False(MenuItem(form, "&Edit", "&Undo").Enabled);

                MenuItem(form, "&Transform", "&Horizontal Flip").PerformClick();
                // A horizontal flip maps x to 3 - x in a 4-pixel-wide picture, so the red pixel
                // moves from (0, 0) to (3, 0).
                Assert.Equal(Color.Red.ToArgb(), app.CurrentDoc.GetBitmap().GetPixel(3, 0).ToArgb());
                Assert.True(MenuItem(form, "&Edit", "&Undo").Enabled);

                // After undo the red pixel is back at (0, 0), the undo stack is empty and redo
                // becomes available.
                MenuItem(form, "&Edit", "&Undo").PerformClick();
                Assert.Equal(Color.Red.ToArgb(), app.CurrentDoc.GetBitmap().GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.White.ToArgb(), app.CurrentDoc.GetBitmap().GetPixel(3, 0).ToArgb());
                Assert.False(MenuItem(form, "&Edit", "&Undo").Enabled);
                Assert.True(MenuItem(form, "&Edit", "&Redo").Enabled);
            }
            File.Delete(path);
        }

        [Fact]
        public void ProgramStartsWithItsPluginsFolderAndAPicture()
        {
            // The built program, beside its Plugins folder, run under Mono on this test's display.
            DirectoryInfo testBin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // The test output is taken to sit four folders below the solution root, and
            // testBin.Parent.Name reuses the test's configuration folder name to reach the
            // program's own bin folder.
            string exe = Path.GetFullPath(Path.Combine(testBin.FullName, "..", "..", "..", "..",
                "ImageProcesser", "bin", testBin.Parent.Name, "net48", "ImageProcesser.exe"));
            // Without the plug-in assembly in Plugins the program would start with no plug-ins, so
            // that is checked first.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(exe), "Plugins", "ImageProcessPlugins.dll")));
            string path = SavePicture();
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + path + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(start))
            {
                // WaitForExit returns true only if the program ends within the five seconds, which
                // counts as a failure here. A program still running is killed so it does not
                // outlive the test.
                bool exited = process.WaitForExit(5000);
                if (!exited)
                    process.Kill();
                // Standard error is read only when the program has exited, and then it explains
                // why it stopped.
                Assert.False(exited, "the program stopped: " + (exited ? process.StandardError.ReadToEnd() : ""));
            }
            File.Delete(path);
        }
    }
}
