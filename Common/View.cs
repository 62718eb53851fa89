/*
 * A Panel that shows a Document's bitmap scaled by a zoom factor, centred, and draggable along any
 * axis where it is larger than the client area. Drawing takes two stages: Refresh renders the
 * background and scaled image into bitBuffer, then the paint handler copies that into bitScreen,
 * lets DrawOverlay subscribers draw on top and blits bitScreen to the control. Mouse events are
 * converted into image coordinates and re-raised as ImageMouseDown, ImageMouseMove and
 * ImageMouseUp. BestFit, OriginalSize and the ZoomFactor setter each set factor, recentre the
 * image, raise ZoomFactorChanged and refresh.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Common {
    public class View : Panel {
        private Document doc;
        private Bitmap bitBuffer;
        private Bitmap bitScreen;
        /// <summary>
        /// Screen pixels per image pixel; at 2 each image pixel covers a 2×2 block.
        /// </summary>
        private float factor;
        private bool enableMoving = true;

        /// <summary>
        /// Client-space top-left of the drawn image, negative when the scaled image is larger than
        /// the client or has been panned.
        /// </summary>
        private int oriX;
        private int oriY;
        private int dispWidth;
        private int dispHeight;
        private bool mousePressed;
        /// <summary>
        /// Mouse position at the previous drag step, so each move pans only by the change since the
        /// last event.
        /// </summary>
        private int mouseOriX;
        private int mouseOriY;


        public View () : this(new Document()) {}

        public View (Document document) {
            Init(document);
        }

        private void Init(Document document) {
            doc = document;

            BackColor = SystemColors.Window;

            bitBuffer = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
            bitScreen = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);

            Paint += new PaintEventHandler(ViewPaint);
            Resize += new EventHandler(ViewResize);
            MouseDown += new MouseEventHandler(ViewMouseDown);
            MouseMove += new MouseEventHandler(ViewMouseMove);
            MouseUp += new MouseEventHandler(ViewMouseUp);

            BestFit();
        }

        /* ---------------------------- ViewMode -------------------------------- */

        private ViewMode viewMode;
        public ViewMode ViewMode {
            get { return viewMode; }
            set {
                viewMode = value;
                if (viewMode == ViewMode.BestFit) BestFit();
                else if (viewMode == ViewMode.OriginalSize) OriginalSize();
                else {
                    // CustomZoomFactor keeps the current factor and only recentres.
                    ResetImagePosition();
                    Refresh();
                }
            }
        }

        protected void OriginalSize() {
            factor = 1;

            ResetImagePosition();

            OnZoomRateChanged();

            Refresh();
        }

        protected void BestFit() {
            dispHeight = doc.GetBitmap().Height;
            dispWidth = doc.GetBitmap().Width;

            float f_w = (float)dispWidth / dispHeight;
            float s_w = (float)ClientRectangle.Width / ClientRectangle.Height;

            // Scales along the relatively longer side: a 400×200 image (ratio 2) in a 300×300
            // client (ratio 1) gets factor 300/400 = 0.75 and shows as 300×150 at oriY 75.
            if (f_w > s_w)
                factor = (float)(ClientRectangle.Width) / dispWidth;
            else
                factor = (float)(ClientRectangle.Height) / dispHeight;

            ResetImagePosition();

            OnZoomRateChanged();

            Refresh();
        }

        /* --------------------------- MouseEvents ------------------------------ */

        public delegate void ImageMouseEvent (int x, int y);

        private event ImageMouseEvent imageMouseDown;
        public event ImageMouseEvent ImageMouseDown {
            add { imageMouseDown += value; }
            remove { imageMouseDown -= value; }
        }

        private event ImageMouseEvent imageMouseUp;
        public event ImageMouseEvent ImageMouseUp {
            add { imageMouseUp += value; }
            remove { imageMouseUp -= value; }
        }

        private event ImageMouseEvent imageMouseMove;
        public event ImageMouseEvent ImageMouseMove {
            add { imageMouseMove += value; }
            remove { imageMouseMove -= value; }
        }

        public bool EnableMoving {
            get { return enableMoving; }
            set { enableMoving = value; }
        }

        private void OnImageMouseDown (int x, int y) {
            if (imageMouseDown != null) imageMouseDown(x, y);
        }

        private void OnImageMouseUp (int x, int y) {
            if (imageMouseUp != null) imageMouseUp(x, y);
        }

        private void OnImageMouseMove (int x, int y) {
            if (imageMouseMove != null) imageMouseMove(x, y);
        }

        private void ViewMouseUp(object sender, MouseEventArgs e) {
            mousePressed = false;
            // Inverse of ImageSpacePointToScreenSpacePoint: with oriX 50 and factor 2, a click at
            // e.X 70 maps to image x 10.
            OnImageMouseUp((int)Math.Round((e.X - oriX) / factor), (int)Math.Round((e.Y - oriY) / factor));
        }

        private void ViewMouseMove(object sender, MouseEventArgs e) {
            OnImageMouseMove((int)Math.Round((e.X - oriX) / factor), (int)Math.Round((e.Y - oriY) / factor));

            // Panning applies only along an axis where the scaled image exceeds the client.
            if (mousePressed && enableMoving) {
                int dx = e.X - mouseOriX;
                int dy = e.Y - mouseOriY;

                if (dispWidth > ClientRectangle.Width) {
                    int x = oriX + dx;
                    // Keeps oriX between client width minus dispWidth and 0, so no gap opens
                    // beside the image; a 500-wide image in a 300-wide client stays within -200 to
                    // 0.
                    if (x > 0)
                        x = 0;
                    if (x + dispWidth < this.ClientRectangle.Width)
                        x = ClientRectangle.Width - dispWidth;
                    oriX = x;
                }

                if (dispHeight > ClientRectangle.Height) {
                    int y = oriY + dy;
                    if (y > 0)
                        y = 0;
                    if (y + dispHeight < ClientRectangle.Height)
                        y = ClientRectangle.Height - dispHeight;
                    oriY = y;
                }

                mouseOriX = e.X;
                mouseOriY = e.Y;
                Refresh();
            }
        }

        private void ViewMouseDown(object sender, MouseEventArgs e) {
            OnImageMouseDown((int)Math.Round((e.X - oriX) / factor), (int)Math.Round((e.Y - oriY) / factor));

            mousePressed = true;
            mouseOriX = e.X;
            mouseOriY = e.Y;
        }

        public void ViewResize(object sender, EventArgs e) {
            // A minimised form reports a zero-sized client, and a Bitmap with a zero dimension
            // throws, so such resizes are skipped.
            if (ClientRectangle.Width > 0 && ClientRectangle.Height > 0) {
                bitBuffer.Dispose();
                bitBuffer = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
                bitScreen.Dispose();
                bitScreen = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);

                if (viewMode == ViewMode.BestFit) BestFit();
                else {
                    // Outside best fit the factor is kept, but the image is recentred and any pan
                    // is lost.
                    ResetImagePosition();
                    Refresh();
                }
            }
        }

        public void ViewPaint(object sender, PaintEventArgs e) {
            Graphics g = Graphics.FromImage(bitScreen);

            // Overlays draw onto a copy of bitBuffer, so they can be redrawn without re-rendering
            // the scaled image.
            g.DrawImageUnscaled(bitBuffer, 0, 0);

            // Overlay Draw Event
            OnDrawOverlay(g, new Rectangle(oriX, oriY, dispWidth, dispHeight));

            // Screen draw
            Graphics screen = CreateGraphics();
            // Drawing through CreateGraphics is not clipped to the invalidated region, so the 1×1
            // Invalidate calls elsewhere still repaint the whole control.
            screen.DrawImageUnscaled(bitScreen, 0, 0);
            screen.Dispose();
            g.Dispose();
        }

        /* --------------------- 'Screen' Drawing Event ------------------------- */
        
        public delegate void DrawOverlayDelegate (Graphics g, Rectangle imageRect);

        private event DrawOverlayDelegate drawOverlay;
        public event DrawOverlayDelegate DrawOverlay {
            add { drawOverlay += value; }
            remove { drawOverlay -= value; }
        }

        private void OnDrawOverlay (Graphics g, Rectangle imageRect) {
            if (drawOverlay != null) drawOverlay(g, imageRect);
        }

        /// <summary>
        /// The cast truncates: p.X 10 with factor 0.75 and oriX 5 gives 7 + 5 = 12.
        /// </summary>
        public Point ImageSpacePointToScreenSpacePoint(Point p) {
            return new Point() {
                X = (int) (p.X * factor) + oriX,
                Y = (int) (p.Y * factor) + oriY,
            };
        }

        /* ------------------------------- Util --------------------------------- */

        public override void Refresh() {
            // Renders into bitBuffer only; the 1×1 Invalidate then schedules Paint, which copies
            // it to the screen.
            Graphics g = Graphics.FromImage(bitBuffer);

            g.FillRectangle(SystemBrushes.MenuBar, ClientRectangle);
            g.DrawImage(doc.GetBitmap(), new Rectangle(oriX, oriY, dispWidth, dispHeight));
            g.Dispose();
            Invalidate(new Rectangle(0, 0, 1, 1));
        }

        /// <summary>
        /// Calls ViewPaint directly for an immediate redraw of overlays from the existing
        /// bitBuffer, without re-rendering the image.
        /// </summary>
        public void RefreshOverlay() {
            Invalidate(new Rectangle(0, 0, 1, 1));
            using (Graphics g = CreateGraphics())
                ViewPaint(this, new PaintEventArgs(g, ClientRectangle));
        }

        /// <summary>
        /// Maps factor onto 20 steps: 1–10 are 0.1 to 1.0 in 0.1 steps, 11–20 are 1.5 to 6.0 in 0.5
        /// steps. A best-fit factor falls on a nearby step, e.g. 0.33 gives 3 and 2.2 gives 12, and
        /// factors below 0.05 give 0.
        /// </summary>
        public int ZoomFactor {
            get {
                if (factor < 1) {
                    return (int)Math.Round(factor / 0.1f);
                } else {
                    return Math.Min((int)(((factor - 1) / 0.5f)) + 10, 20);
                }
            }
            set {
                viewMode = ViewMode.CustomZoomFactor;

                // Out-of-range steps clamp: 0 or less acts as 1 (factor 0.1), and anything above
                // 20 acts as 20 (factor 6.0).
                if (value <= 10) {
                    factor = Math.Max(1, value) / 10f;
                } else {
                    factor = (Math.Min(value, 20) - 10) * 0.5f + 1;
                }
                ResetImagePosition();

                OnZoomRateChanged();

                Refresh();
            }
        }

        /// <summary>
        /// Centring can make oriX negative: a 500-wide scaled image in a 300-wide client gets oriX
        /// -100.
        /// </summary>
        protected void ResetImagePosition() {
            dispWidth = (int)(doc.GetBitmap().Width * factor);
            dispHeight = (int)(doc.GetBitmap().Height * factor);
            oriX = (ClientRectangle.Width - dispWidth) / 2;
            oriY = (ClientRectangle.Height - dispHeight) / 2;
        }

        public float GetZoomRate() {
            return factor;
        }

        /* -------- Event ------- */

        public delegate void ZoomFactorChangedEvent (int zoom, float rate);

        private event ZoomFactorChangedEvent zoomFactorChanged;
        public event ZoomFactorChangedEvent ZoomFactorChanged {
            add { zoomFactorChanged += value; }
            remove { zoomFactorChanged -= value; }
        }

        protected void OnZoomRateChanged() {
            if (zoomFactorChanged != null) zoomFactorChanged(ZoomFactor, factor);
        }

        /// <summary>
        /// Fits the new image whatever viewMode holds, and leaves that field unchanged.
        /// </summary>
        public void SetDocument (Document document) {
            doc = document;
            BestFit();
        }
    }
}
