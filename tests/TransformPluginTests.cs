/*
 * Gives shared helpers and tests for the transform plug-in. LoadPlugin puts MarkedPicture into a
 * document, joins it to an app and loads TransformPlugins; the tests then call ProcessCommand by
 * name and check the bitmap's size, its pixels and the undo state. Commands that open a modal
 * dialog run through WithDialog. While the command blocks, its timers find the dialog, pass it to
 * the test's steps, and close and count any message box that opens over it. Type, Click and Mouse
 * act on controls found by name, and Mouse calls Control's protected mouse handlers by reflection.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Common;
using ImageProcessPlugins;
using Xunit;
using View = Common.View;

// The forms share one display connection, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageProcesser.Tests
{
    public class TransformPluginTests
    {
        /// <summary>
        /// Runs a command that shows a modal dialog, while a timer hands the dialog to steps;
        /// returns how many message boxes popped up over it (each is closed at once).
        /// </summary>
        public static int WithDialog(Action command, Action<Form> steps)
        {
            // These locals are captured by both timer handlers and read again once the command has
            // returned.
            int messages = 0;
            Form dialog = null;
            Exception failure = null;
            // Mono runs no timer's Tick inside its own, so a second timer closes the message boxes
            // that the steps raise.
            Timer driver = new Timer { Interval = 50 }, answerer = new Timer { Interval = 50 };
            // The driver checks every 50 ms until a visible modal form appears, then stops, so the
            // steps run only once.
            driver.Tick += (sender, e) =>
            {
                dialog = TopDialog();
                if (dialog == null)
                    return;
                driver.Stop();
                // If a step throws, the dialog is closed so the blocked command can return, and
                // the exception is thrown again after it returns.
                try { steps(dialog); }
                catch (Exception ex) { failure = ex; dialog.Close(); }
            };
            answerer.Tick += (sender, e) =>
            {
                Form top = TopDialog();
                // Any other visible modal form that appears once the dialog has been found counts
                // as a message box.
                if (dialog != null && top != null && top != dialog)
                {
                    messages++;
                    top.Close();
                }
            };
            driver.Start();
            answerer.Start();
            // The command blocks while the dialog runs its own message loop, and both timers tick
            // inside that loop.
            command();
            driver.Dispose();
            answerer.Dispose();
            if (failure != null)
                throw failure;
            // A null dialog means no modal form appeared, so the steps never ran.
            Assert.NotNull(dialog);
            return messages;
        }

        private static Form TopDialog()
        {
            // LastOrDefault picks the most recently opened visible modal form, which is the one on
            // top.
            return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
        }

        internal static void Type(Form form, string box, string text)
        {
            // Passing true to Find also searches nested containers. Indexing [0] throws if no
            // control has that name.
            form.Controls.Find(box, true)[0].Text = text;
        }

        internal static void Click(Form form, string button)
        {
            ((Button)form.Controls.Find(button, true)[0]).PerformClick();
        }

        /// <summary>
        /// A 4 x 3 white picture with its top-left pixel red.
        /// </summary>
        public static Bitmap MarkedPicture()
        {
            // With the red pixel only at (0, 0), every transform's result shows where that corner
            // went.
            Bitmap bmp = new Bitmap(4, 3);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(Color.White);
            bmp.SetPixel(0, 0, Color.Red);
            return bmp;
        }

        /// <summary>
        /// The marked picture in a document joined to an app as the main window joins them.
        /// </summary>
        public static TransformPlugins LoadPlugin(out Document doc, out ImageProcessApp app)
        {
            doc = new Document();
            doc.SetBitmapPreview(MarkedPicture());
            // The undo limit is set so that commands record undo steps.
            doc.SetMaxUndoCount(10);
            app = new ImageProcessApp { CurrentDoc = doc, ImageView = new View(doc) };
            TransformPlugins plugin = new TransformPlugins();
            plugin.Load(app);
            return plugin;
        }

        /// <summary>
        /// Turning a 4 x 3 picture a quarter clockwise maps (x, y) to (2 - y, x), so red ends up at
        /// (2, 0). Counter-clockwise maps it to (y, 3 - x), so red ends up at (0, 3).
        /// </summary>
        [Theory]
        [InlineData("HorizontalFlip", 4, 3, 3, 0)]
        [InlineData("VerticalFlip", 4, 3, 0, 2)]
        [InlineData("Rotate90Degree", 3, 4, 2, 0)]
        [InlineData("Rotate90DegreeCounter", 3, 4, 0, 3)]
        public void FlipsAndQuarterTurnsMoveTheMarkedCorner(string command, int width, int height, int redX, int redY)
        {
            Document doc;
            ImageProcessApp app;
            LoadPlugin(out doc, out app).ProcessCommand(command, doc);
            Bitmap result = doc.GetBitmap();
            // Every pixel is checked, so a stray red pixel or a missing one fails the test.
            Assert.Equal(new Size(width, height), result.Size);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    Assert.Equal(x == redX && y == redY ? Color.Red.ToArgb() : Color.White.ToArgb(), result.GetPixel(x, y).ToArgb());
            // Each transform must leave one undo step.
            Assert.True(doc.CanUndo());
        }

        [Fact]
        public void ResizeRefusesANonPositiveSizeThenScalesThePicture()
        {
            Document doc;
            ImageProcessApp app;
            TransformPlugins plugin = LoadPlugin(out doc, out app);
            // The dialog starts filled with the current size, 4 and 3.
            int messages = WithDialog(() => plugin.ProcessCommand("Resize", doc), form =>
            {
                Assert.Equal("4", form.Controls.Find("widthTextBox", true)[0].Text);
                Assert.Equal("3", form.Controls.Find("heightTextBox", true)[0].Text);
                // A width of 0 is refused: one message box pops up and the dialog stays open,
                // which the Visible check confirms.
                Type(form, "widthTextBox", "0");
                Click(form, "okButton");
                Assert.True(form.Visible);
                Type(form, "widthTextBox", "8");
                Type(form, "heightTextBox", "6");
                Click(form, "okButton");
            });
            Assert.Equal(1, messages);
            Assert.Equal(new Size(8, 6), doc.GetBitmap().Size);
            // After a resize the view is switched to OriginalSize.
            Assert.Equal(ViewMode.OriginalSize, app.ImageView.ViewMode);
        }

        [Fact]
        public void RotateArbitaryPreviewsRecordsOnceOnOkAndRestoresOnCancel()
        {
            Document doc;
            ImageProcessApp app;
            TransformPlugins plugin = LoadPlugin(out doc, out app);
            Bitmap original = doc.GetBitmap();

            WithDialog(() => plugin.ProcessCommand("RotateArbitary", doc), form =>
            {
                Type(form, "angleTextBox", "30");
                // Typing an angle previews the turn at once by giving the document a new bitmap.
                Assert.NotSame(original, doc.GetBitmap());
                Click(form, "cancelButton");
            });
            // Cancel puts back the very same bitmap object and records no undo step.
            Assert.Same(original, doc.GetBitmap());
            Assert.False(doc.CanUndo());

            int messages = WithDialog(() => plugin.ProcessCommand("RotateArbitary", doc), form =>
            {
                // Text that is not a number is refused with the one message box, and the dialog
                // stays open for the second try.
                Type(form, "angleTextBox", "ninety");
                Click(form, "okButton");
                Type(form, "angleTextBox", "45");
                Click(form, "okButton");
            });
            Assert.Equal(1, messages);
            // The rotated bounds of 4 x 3 at 45 degrees: (4 + 3) / sqrt(2) on each side.
            Assert.Equal(new Size(5, 5), doc.GetBitmap().Size);
            // The corners outside the turned picture are transparent, while the centre stays
            // white.
            Assert.Equal(0, doc.GetBitmap().GetPixel(0, 0).A);
            Assert.Equal(Color.White.ToArgb(), doc.GetBitmap().GetPixel(2, 2).ToArgb());
            // A single undo returns to the original bitmap, so the previews were not recorded as
            // separate steps.
            doc.Undo();
            Assert.Same(original, doc.GetBitmap());
            Assert.False(doc.CanUndo());
        }

        [Fact]
        public void ScissorRefusesAnEmptyRectangleThenCropsToTheTypedOne()
        {
            Document doc;
            ImageProcessApp app;
            TransformPlugins plugin = LoadPlugin(out doc, out app);
            // The blue pixel at (1, 1) marks where the crop should begin.
            doc.GetBitmap().SetPixel(1, 1, Color.Blue);
            int messages = WithDialog(() => plugin.ProcessCommand("Scissor", doc), form =>
            {
                // Pressing OK before any rectangle is entered is the single refusal counted below.
                Click(form, "okButton");
                Type(form, "xTextBox", "1");
                Type(form, "yTextBox", "1");
                Type(form, "widthTextBox", "2");
                // A rectangle from y 1 with height 5 runs past the 3-pixel bottom. It ends as x 1
                // to 2 and y 0 to 2, so the blue pixel lands at (0, 1).
                Type(form, "heightTextBox", "5");
                Click(form, "okButton");
            });
            Assert.Equal(1, messages);
            // A height past the bottom moves the rectangle up, and shrinks it to the picture.
            Assert.Equal(new Size(2, 3), doc.GetBitmap().Size);
            Assert.Equal(Color.Blue.ToArgb(), doc.GetBitmap().GetPixel(0, 1).ToArgb());
            Assert.Equal(Color.White.ToArgb(), doc.GetBitmap().GetPixel(1, 0).ToArgb());

            // Dragging up and left from the press point selects what lies between the two points.
            WithDialog(() => plugin.ProcessCommand("Scissor", doc), form =>
            {
                View view = (View)form.Controls.Find("view", true)[0];
                // The picture is now 2 x 3. Pressing at (2, 2) and releasing at (0, 1) selects x 0
                // to 1 on row 1, a 2 x 1 crop whose first pixel is the blue one.
                Mouse(view, "OnMouseDown", 2, 2);
                Mouse(view, "OnMouseMove", 0, 1);
                Mouse(view, "OnMouseUp", 0, 1);
                Click(form, "okButton");
                Assert.Equal(DialogResult.OK, form.DialogResult);
            });
            Assert.Equal(new Size(2, 1), doc.GetBitmap().Size);
            Assert.Equal(Color.Blue.ToArgb(), doc.GetBitmap().GetPixel(0, 0).ToArgb());
        }

        private static void Mouse(View view, string handler, int x, int y)
        {
            // The point is converted to screen space first, because the view maps event
            // coordinates back into image space.
            Point p = view.ImageSpacePointToScreenSpacePoint(new Point(x, y));
            // OnMouseDown, OnMouseMove and OnMouseUp are protected members of Control, so they can
            // only be reached by reflection.
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(view, new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
        }
    }
}
