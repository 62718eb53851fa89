/*
 * Adds a Transform menu and applies flips, quarter turns, resizing, arbitrary rotation and
 * cropping to the current document's bitmap. RegisterMenu ties each item to a command string, and
 * ProcessCommand maps that string back to a private method. Load must run first, because these
 * methods use the stored app to refresh or re-fit the image view. The geometric operations draw
 * the old bitmap into a new one through a GDI+ matrix and then give the new bitmap to the
 * document.
 */
using System;
using System.Drawing.Drawing2D;
using Common;
using System.Windows.Forms;
using System.Drawing;

namespace ImageProcessPlugins
{
    public class TransformPlugins : IProcessorPlugin
    {
        //for each plugin function, we need to register it on the top menu bar so that we
        //can process it when selected by user
        public void RegisterMenu(IMenuRegistry registry)
        {
            // The third argument is the command string ProcessCommand switches on. The two quarter
            // turns get Ctrl+Right and Ctrl+Left, and resize gets Ctrl+H.
            registry.RegisterMenuItem("&Transform", "&Horizontal Flip", "HorizontalFlip", Keys.None, this);
            registry.RegisterMenuItem("&Transform", "&Vertical Flip", "VerticalFlip", Keys.None, this);
            registry.RegisterMenuItem("&Transform", "Rotate 90 degree &clockwise", "Rotate90Degree",
                Keys.Control | Keys.Right, this);
            registry.RegisterMenuItem("&Transform", "Rotate 90 degree coun&ter-clockwise", "Rotate90DegreeCounter",
                Keys.Control | Keys.Left, this);
            registry.RegisterMenuItem("&Transform", "Rotate &Arbitary...", "RotateArbitary", Keys.None, this);
            registry.RegisterMenuItem("&Transform", "&Resize...", "Resize", Keys.Control | Keys.H, this);
            registry.RegisterMenuItem("&Transform", "&Scissor...", "HYScissor", Keys.None, this);
        }

        public void ProcessCommand(string command, Document doc)
        {
            // Unknown commands fall through with no effect, and "Scissor" reaches the same crop
            // dialog as "HYScissor".
            switch (command)
            {
                case "HorizontalFlip":
                    HorizontalFlip(doc);
                    break;
                case "VerticalFlip":
                    VerticalFlip(doc);
                    break;
                case "Rotate90Degree":
                    Rotate90Degree(doc);
                    break;
                case "Rotate90DegreeCounter":
                    Rotate90DegreeCounter(doc);
                    break;
                case "RotateArbitary":
                    RotateArbitary(doc);
                    break;
                case "Resize":
                    Resize(doc);
                    break;
                case "Scissor":
                    Scissor(doc);
                    break;
                case "HYScissor":
                    HY_Scissor(doc);
                    break;
            }
        }

        /// <summary>
        /// Shows the crop dialog on the document's bitmap. On OK, the chosen region is copied 1:1
        /// into a new bitmap of the region's size, which then becomes the document's image.
        /// </summary>
        private void HY_Scissor(Document doc)
        {
            HY_ScissorForm form = new HY_ScissorForm();
            form.SetBitmap(doc.GetBitmap());
            if (form.ShowDialog() == DialogResult.OK)
            {
                Rectangle rect = form.GetImageRectangle();
                if (rect.Height > 0 && rect.Width > 0)
                {
                    Bitmap bmp = new Bitmap(rect.Width, rect.Height);
                    Graphics cut = Graphics.FromImage(bmp);
                    // GraphicsUnit.Pixel makes rect a source region in image pixels, so the
                    // dialog's coordinates are used as they are.
                    cut.DrawImage(doc.GetBitmap(), new Rectangle(0, 0, rect.Width, rect.Height),
                        rect, GraphicsUnit.Pixel);
                    cut.Dispose();
                    doc.SetBitmap(bmp);
                    app.ImageView.ViewMode = app.ImageView.ViewMode;
                    app.ImageView.Refresh();
                }
            }
            form.Dispose();
        }
        /// <summary>
        /// The dialog receives the current size and supplies the new one. The whole image is
        /// stretched into the new size and then shown at original size.
        /// </summary>
        private void Resize(Document doc)
        {
            ResizeForm form = new ResizeForm();
            form.OriHeight = doc.GetBitmap().Height;
            form.OriWidth = doc.GetBitmap().Width;

            if (form.ShowDialog() == DialogResult.OK)
            {
                Bitmap bmp = new Bitmap(form.NewWidth, form.NewHeight);

                Graphics g = Graphics.FromImage(bmp);
                g.DrawImage(doc.GetBitmap(), 0, 0, form.NewWidth, form.NewHeight);
                g.Dispose();
                doc.SetBitmap(bmp);

                app.ImageView.ViewMode = ViewMode.OriginalSize;
            }
            form.Dispose();
        }

        //we store the ImageProcessApp object when plugin is load, since we need
        //to use it to get note of image resize to update to the app window
        private ImageProcessApp app;
        public void Load(ImageProcessApp App)
        {
            app = App;
        }

        public void Unload()
        {
        }

        /// <summary>
        /// The matrix maps the source's top-left, top-right and bottom-left corners to (0,H), (W,H)
        /// and (0,0), so y becomes H - y. For H=100 a point at y=10 lands at y=90.
        /// </summary>
        private void VerticalFlip(Document doc)
        {
            Bitmap oldbmp = doc.GetBitmap();
            Bitmap newbmp = new Bitmap(oldbmp.Width, oldbmp.Height);
            Graphics g = Graphics.FromImage(newbmp);
            g.Transform = new Matrix(new RectangleF(0, 0, oldbmp.Width, oldbmp.Height),
                new PointF[] {new PointF(0, oldbmp.Height),
                    new PointF(oldbmp.Width, oldbmp.Height),
                    new PointF(0, 0)});
            g.DrawImage(oldbmp, new Rectangle(0, 0, oldbmp.Width, oldbmp.Height), 0, 0, 
                oldbmp.Width, oldbmp.Height, GraphicsUnit.Pixel);
            g.Dispose();
            doc.SetBitmap(newbmp);
            // The size is unchanged, so a redraw is enough, unlike the quarter turns, which switch
            // to BestFit.
            app.ImageView.Refresh();
        }

        private void HorizontalFlip(Document doc)
        {
            Bitmap oldbmp = doc.GetBitmap();
            Bitmap newbmp = new Bitmap(oldbmp.Width, oldbmp.Height);
            Graphics g = Graphics.FromImage(newbmp);
            // Matrix (-1,0,0,1,W,0) maps x to W - x, so for W=200 a point at x=50 lands at x=150,
            // mirroring left to right.
            g.Transform = new Matrix(-1, 0, 0, 1, oldbmp.Width, 0);
            g.DrawImage(oldbmp, 0, 0, oldbmp.Width, oldbmp.Height);
            g.Dispose();
            doc.SetBitmap(newbmp);
            app.ImageView.Refresh();
        }

        private void Rotate90Degree(Document doc)
        {
            Bitmap oldbmp = doc.GetBitmap();
            // Width and height swap. Matrix (0,1,-1,0,H,0) maps (x,y) to (H - y, x), so the
            // top-left corner goes to (H,0) and the top-right to (H,W), turning the image
            // clockwise.
            Bitmap newbmp = new Bitmap(oldbmp.Height, oldbmp.Width);
            Graphics g = Graphics.FromImage(newbmp);
            g.Transform = new Matrix(0, 1, -1, 0, oldbmp.Height, 0);
            g.DrawImage(oldbmp, 0, 0, oldbmp.Width, oldbmp.Height);
            g.Dispose();
            doc.SetBitmap(newbmp);
            app.ImageView.ViewMode = ViewMode.BestFit;
        }

        private void Rotate90DegreeCounter(Document doc)
        {
            Bitmap oldbmp = doc.GetBitmap();
            Bitmap newbmp = new Bitmap(oldbmp.Height, oldbmp.Width);
            Graphics g = Graphics.FromImage(newbmp);
            // Matrix (0,-1,1,0,0,W) maps (x,y) to (y, W - x), so the top-left corner goes to (0,W)
            // and the top-right to (0,0), turning the image counter-clockwise.
            g.Transform = new Matrix(0, -1, 1, 0, 0, oldbmp.Width);
            g.DrawImage(oldbmp, 0, 0, oldbmp.Width, oldbmp.Height);
            g.Dispose();
            doc.SetBitmap(newbmp);
            app.ImageView.ViewMode = ViewMode.BestFit;
        }

        private void RotateArbitary(Document doc)
        {
            // RotateInputForm receives the document and the app and does the rotation itself. The
            // using block disposes the form however the dialog ends.
            using (RotateInputForm form = new RotateInputForm())
            {
                form.SetCurrentDoc(doc);
                form.SetImageProcessApp(app);
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Rotates about the origin by angle in radians and truncates toward zero. Example: (10,0)
        /// at π/2 gives (0,10).
        /// </summary>
        private Point RotatePoint(Point point, float angle)
        {
            int newx = (int)(Math.Cos(angle) * point.X - Math.Sin(angle) * point.Y);
            int newy = (int)(Math.Sin(angle) * point.X + Math.Cos(angle) * point.Y);
            return new Point(newx, newy);
        }

        private void Scissor(Document doc)
        {
            // Uses the same crop dialog as the HYScissor command.
            HY_Scissor(doc);
        }

    }
}
