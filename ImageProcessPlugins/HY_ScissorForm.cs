/*
 * Lets the user pick a crop rectangle on a bitmap, either by dragging on the View or by typing X,
 * Y, W and H. The rectangle is kept in image pixels in imgRect. Mouse handlers move the state
 * field from Start through CreatingRectangle to CreatedRectangle, then into a move or one of eight
 * resize modes chosen by hit-testing handles in screen space. After each mouse move or text edit
 * the rectangle is clamped to the bitmap and the overlay is redrawn. The overlay shades everything
 * outside the rectangle and paints the handles. SetBitmap must be called before the dialog is
 * shown, and after OK the caller reads the result through GetImageRectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Common;
using View = Common.View;

namespace ImageProcessPlugins
{
    public class HY_ScissorForm : Form
    {
        /// <summary>
        /// Half the side of each square handle, in screen pixels. Handles are 8x8 and centred on
        /// the corners and edge midpoints, and the same size is used both for drawing and for
        /// hit-testing.
        /// </summary>
        private const int ControlPointSize = 4;

        private System.ComponentModel.IContainer components = null;
        private View view;
        private Panel panel1;
        private Panel panel2;
        private Button cancelButton;
        private Button okButton;
        private Label label4;
        private TextBox widthTextBox;
        private TextBox heightTextBox;
        private Label label3;
        private TextBox yTextBox;
        private Label label2;
        private TextBox xTextBox;
        private Label label1;

        /// <summary>
        /// Only the size of this bitmap is used here, by ClampImageRectangle.
        /// </summary>
        private Bitmap bitmap;
        /// <summary>
        /// ox/oy first hold the press point in image space. While moving or resizing they hold the
        /// previous pointer position, so each event applies only the change since the last one.
        /// </summary>
        private int ox;
        private int oy;
        /// <summary>
        /// nx/ny hold the latest pointer position while creating or moving.
        /// </summary>
        private int nx;
        private int ny;
        /// <summary>
        /// Current step of the mouse interaction. It decides what every mouse handler does and
        /// whether the overlay is drawn at all.
        /// </summary>
        private OperationState state;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The View fills the form and raises the image-space mouse events and the overlay event
        /// handled below. A bottom panel holds the four coordinate boxes and the OK/Cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.view = new View();
            this.panel1 = new Panel();
            this.panel2 = new Panel();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.label4 = new Label();
            this.widthTextBox = new TextBox();
            this.heightTextBox = new TextBox();
            this.label3 = new Label();
            this.yTextBox = new TextBox();
            this.label2 = new Label();
            this.xTextBox = new TextBox();
            this.label1 = new Label();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // view
            // 
            this.view.BackColor = SystemColors.Window;
            this.view.Dock = DockStyle.Fill;
            this.view.EnableMoving = true;
            this.view.Location = new Point(0, 0);
            this.view.Name = "view";
            this.view.Size = new Size(659, 434);
            this.view.TabIndex = 0;
            this.view.ViewMode = ViewMode.CustomZoomFactor;
            this.view.ZoomFactor = 20;
            this.view.ImageMouseMove += new View.ImageMouseEvent(this.view_ImageMouseMove);
            this.view.ImageMouseDown += new View.ImageMouseEvent(this.view_ImageMouseDown);
            this.view.ImageMouseUp += new View.ImageMouseEvent(this.view_ImageMouseUp);
            this.view.DrawOverlay += new View.DrawOverlayDelegate(this.view_DrawOverlay);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.widthTextBox);
            this.panel1.Controls.Add(this.heightTextBox);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.yTextBox);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.xTextBox);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 434);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(659, 46);
            this.panel1.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.cancelButton);
            this.panel2.Controls.Add(this.okButton);
            this.panel2.Dock = DockStyle.Right;
            this.panel2.Location = new Point(486, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(173, 46);
            this.panel2.TabIndex = 7;
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new Point(86, 14);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "&Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // okButton
            // 
            this.okButton.Location = new Point(4, 14);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 5;
            this.okButton.Text = "&OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(290, 17);
            this.label4.Name = "label4";
            this.label4.Size = new Size(18, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "H:";
            // 
            // widthTextBox
            // 
            this.widthTextBox.Location = new Point(225, 14);
            this.widthTextBox.Name = "widthTextBox";
            this.widthTextBox.Size = new Size(59, 20);
            this.widthTextBox.TabIndex = 3;
            this.widthTextBox.TextChanged += new EventHandler(this.widthTextBox_TextChanged);
            // 
            // heightTextBox
            // 
            this.heightTextBox.Location = new Point(323, 14);
            this.heightTextBox.Name = "heightTextBox";
            this.heightTextBox.Size = new Size(58, 20);
            this.heightTextBox.TabIndex = 4;
            this.heightTextBox.TextChanged += new EventHandler(this.heightTextBox_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(189, 17);
            this.label3.Name = "label3";
            this.label3.Size = new Size(21, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "W:";
            // 
            // yTextBox
            // 
            this.yTextBox.Location = new Point(126, 14);
            this.yTextBox.Name = "yTextBox";
            this.yTextBox.Size = new Size(57, 20);
            this.yTextBox.TabIndex = 2;
            this.yTextBox.TextChanged += new EventHandler(this.yTextBox_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(103, 17);
            this.label2.Name = "label2";
            this.label2.Size = new Size(17, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Y:";
            // 
            // xTextBox
            // 
            this.xTextBox.Location = new Point(37, 14);
            this.xTextBox.Name = "xTextBox";
            this.xTextBox.Size = new Size(60, 20);
            this.xTextBox.TabIndex = 1;
            this.xTextBox.TextChanged += new EventHandler(this.xTextBox_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(14, 17);
            this.label1.Name = "label1";
            this.label1.Size = new Size(17, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "X:";
            // 
            // HY_ScissorForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(659, 480);
            this.Controls.Add(this.view);
            this.Controls.Add(this.panel1);
            this.MinimizeBox = false;
            this.Name = "HY_ScissorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Scissor";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public HY_ScissorForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call this before the dialog gets mouse or text events: ClampImageRectangle reads
        /// bitmap's size. BestFit overrides the CustomZoomFactor mode set in InitializeComponent.
        /// </summary>
        public void SetBitmap(Bitmap bmp)
        {
            // The View gets its own Document wrapping the same bitmap, while the field keeps the
            // bitmap for clamping.
            bitmap = bmp;
            Document doc = new Document();
            doc.SetBitmap(bmp);
            view.SetDocument(doc);
            view.ViewMode = ViewMode.BestFit;
        }

        /// <summary>
        /// Selected region in image pixels, with X/Y as the top-left corner. It starts empty, so OK
        /// is refused until a region with positive size exists.
        /// </summary>
        private Rectangle imgRect = new Rectangle(0, 0, 0, 0);

        //Return to next STATE
        private OperationState GetNextState(int x, int y)
        {
            // Hit-testing is done in screen space so the handles keep a fixed pixel size at any
            // zoom. The order is top-left, left, bottom-left, bottom, bottom-right, right,
            // top-right, top, and the first hit wins. A miss returns CreatedRectangle, which
            // leaves the state idle. Example: for a screen rect at (100,50) sized 40x20, the left
            // handle is Rectangle(96,56,8,8).
            Rectangle rect = GetScreenSpaceRectangle();
            Point p = view.ImageSpacePointToScreenSpacePoint(new Point(x, y));
            Rectangle PointPos = new Rectangle(rect.Left - ControlPointSize, rect.Top - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            if (PointPos.Contains(p))
                return OperationState.ResizeTopLeft;
            PointPos = new Rectangle(rect.Left - ControlPointSize, rect.Top + rect.Size.Height / 2 - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            if (PointPos.Contains(p))
                return OperationState.ResizeLeft;
            PointPos = new Rectangle(rect.Left - ControlPointSize, rect.Top + rect.Size.Height - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            if (PointPos.Contains(p))
                return OperationState.ResizeLeftBottom;
            PointPos = new Rectangle(rect.Left + rect.Size.Width / 2 - ControlPointSize, rect.Top + rect.Size.Height - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            if (PointPos.Contains(p))
                return OperationState.ResizeBottom;
            PointPos = new Rectangle(rect.Left + rect.Size.Width - ControlPointSize, rect.Top + rect.Size.Height - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            if (PointPos.Contains(p))
                return OperationState.ResizeRightBottom;
            PointPos = new Rectangle(rect.Left + rect.Size.Width - ControlPointSize, rect.Top + rect.Size.Height / 2 - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            if (PointPos.Contains(p))
                return OperationState.ResizeRight;
            PointPos = new Rectangle(rect.Left + rect.Size.Width - ControlPointSize, rect.Top - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            if (PointPos.Contains(p))
                return OperationState.ResizeTopRight;
            PointPos = new Rectangle(rect.Left + rect.Size.Width / 2 - ControlPointSize, rect.Top - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            if (PointPos.Contains(p))
                return OperationState.ResizeTop;

            return OperationState.CreatedRectangle;
        }

        //处理鼠标时间
        private void view_ImageMouseDown(int x, int y)
        {
            // A press acts only in Start, where it anchors the new rectangle's corner, or in
            // CreatedRectangle, where it picks a move or a resize. In every other state it is
            // ignored.
            switch (state)
            {
                case OperationState.Start:
                    //鼠标位置
                    ox = x;
                    oy = y;
                    imgRect.X = ox;
                    imgRect.Y = oy;
                    state = OperationState.CreatingRectangle;
                    break;
                case OperationState.CreatedRectangle:
                    // These become the reference for the deltas in view_ImageMouseMove.
                    // imgRect.Contains is tested before the handles, so a press inside the
                    // rectangle moves it even where a handle overlaps.
                    ox = x; oy = y;
                    if (imgRect.Contains(new Point(x, y)))
                    {
                        state = OperationState.MoveRectangle;
                        break;
                    }
                    state = GetNextState(x, y);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies the pointer to the rectangle according to state. The move and resize cases use
        /// the change since the previous event and then store the new position in ox/oy, so the
        /// rectangle follows the pointer step by step.
        /// </summary>
        private void view_ImageMouseMove(int x, int y)
        {
            switch (state)
            {
                case OperationState.Start:
                    this.view.Cursor = Cursors.Cross;
                    // Before a rectangle exists the boxes echo the pointer. Their TextChanged
                    // handlers are attached here, so this also writes the position into
                    // imgRect.X/Y and redraws.
                    yTextBox.Text = y.ToString();
                    xTextBox.Text = x.ToString();
                    break;
                case OperationState.CreatingRectangle:
                    this.view.Cursor = Cursors.Cross;

                    //创建时的矩形
                    UpdateRect_CreateRect(x, y);
                    UpdateTextBox();
                    break;
                case OperationState.CreatedRectangle:
                    // This only sets the cursor to hint at what a press would do; the state itself
                    // changes on mouse down.
                    if (imgRect.Contains(new Point(x, y)))
                        view.Cursor = Cursors.SizeAll;
                    else
                        switch (GetNextState(x, y))
                        {
                            case OperationState.ResizeBottom:
                            case OperationState.ResizeTop:
                                view.Cursor = Cursors.SizeNS;
                                break;
                            case OperationState.ResizeLeft:
                            case OperationState.ResizeRight:
                                view.Cursor = Cursors.SizeWE;
                                break;
                            case OperationState.ResizeRightBottom:
                            case OperationState.ResizeTopLeft:
                                view.Cursor = Cursors.SizeNWSE;
                                break;
                            case OperationState.ResizeLeftBottom:
                            case OperationState.ResizeTopRight:
                                view.Cursor = Cursors.SizeNESW;
                                break;
                            default:
                                view.Cursor = Cursors.Default;
                                break;
                        }
                    break;
                case OperationState.MoveRectangle:
                    // Example: a press at (10,10) followed by a move to (13,8) shifts the
                    // rectangle by (+3,-2), and (13,8) becomes the new reference.
                    nx = x; ny = y;
                    int deltaX = nx - ox;
                    int deltaY = ny - oy;
                    imgRect.X = imgRect.X + deltaX;
                    imgRect.Y = imgRect.Y + deltaY;
                    ox = nx; oy = ny;

                    UpdateTextBox();

                    view.Cursor = Cursors.SizeAll;
                    break;
                case OperationState.ResizeBottom:

                    // An edge moves only while the size stays positive, but the reference is
                    // updated anyway. A drag past the opposite edge is therefore dropped rather
                    // than flipping the rectangle.
                    int deltay1 = y - oy;
                    oy = y;//oy 是之前上一次的值
                    if (imgRect.Height + deltay1 > 0)
                    {
                        imgRect.Height += deltay1;
                    }
                    UpdateTextBox();
                    break;
                case OperationState.ResizeTop:

                    // Moving the top edge shifts Y and shrinks Height by the same amount, which
                    // keeps Bottom fixed. Example: Y=20, Height=30, pointer down 5 gives Y=25,
                    // Height=25, Bottom still 50.
                    int deltay2 = y - oy;
                    oy = y;
                    if (imgRect.Height - deltay2 > 0)
                    {
                        imgRect.Y += deltay2;
                        imgRect.Height -= deltay2;
                    }
                    UpdateTextBox();
                    break;
                case OperationState.ResizeLeft:
                    int deltax1 = x - ox;
                    ox = x;
                    if (imgRect.Width - deltax1 > 0)
                    {
                        imgRect.X += deltax1;
                        imgRect.Width -= deltax1;
                    }
                    UpdateTextBox();
                    break;
                case OperationState.ResizeRight:
                    int deltax2 = x - ox;
                    ox = x;
                    if (imgRect.Width + deltax2 > 0)
                    {
                        imgRect.Width += deltax2;
                    }
                    UpdateTextBox();
                    break;
                case OperationState.ResizeRightBottom:
                    // Corner cases combine the two edge rules and check each axis separately, so
                    // one axis can stop while the other keeps following the pointer.
                    int deltax3 = x - ox;
                    ox = x;
                    if (imgRect.Width + deltax3 > 0)
                    {
                        imgRect.Width += deltax3;
                    }
                    int deltay3 = y - oy;
                    oy = y;
                    if (imgRect.Height + deltay3 > 0)
                    {
                        imgRect.Height += deltay3;
                    }
                    UpdateTextBox();
                    break;
                case OperationState.ResizeTopLeft:
                    int deltay4 = y - oy;
                    oy = y;
                    if (imgRect.Height - deltay4 > 0)
                    {
                        imgRect.Y += deltay4;
                        imgRect.Height -= deltay4;
                    }
                    int deltax4 = x - ox;
                    ox = x;
                    if (imgRect.Width - deltax4 > 0)
                    {
                        imgRect.X += deltax4;
                        imgRect.Width -= deltax4;
                    }
                    UpdateTextBox();
                    break;
                case OperationState.ResizeTopRight:
                    int deltay5 = y - oy;
                    oy = y;
                    if (imgRect.Height - deltay5 > 0)
                    {
                        imgRect.Y += deltay5;
                        imgRect.Height -= deltay5;
                    }
                    int deltax5 = x - ox;
                    ox = x;
                    if (imgRect.Width + deltax5 > 0)
                    {
                        imgRect.Width += deltax5;
                    }
                    UpdateTextBox();
                    break;
                case OperationState.ResizeLeftBottom:
                    int deltay6 = y - oy;
                    oy = y;
                    if (imgRect.Height + deltay6 > 0)
                    {
                        imgRect.Height += deltay6;
                    }
                    int deltax6 = x - ox;
                    ox = x;
                    if (imgRect.Width - deltax6 > 0)
                    {
                        imgRect.X += deltax6;
                        imgRect.Width -= deltax6;
                    }
                    UpdateTextBox();
                    break;
                default:
                    break;
            }

            // This runs after every move, including hovering in CreatedRectangle, so the rectangle
            // lies within the bitmap before the overlay is redrawn.
            ClampImageRectangle();
            this.view.RefreshOverlay();
        }

        /// <summary>
        /// The handlers are detached while writing so that the values shown from imgRect are not
        /// fed back through the text handlers, which would clamp and redraw once per box
        /// mid-update. Refresh repaints the boxes during a drag.
        /// </summary>
        private void UpdateTextBox()
        {
            xTextBox.TextChanged -= xTextBox_TextChanged;
            yTextBox.TextChanged -= yTextBox_TextChanged;
            widthTextBox.TextChanged -= widthTextBox_TextChanged;
            heightTextBox.TextChanged -= heightTextBox_TextChanged;

            xTextBox.Text = imgRect.X.ToString();
            yTextBox.Text = imgRect.Y.ToString();
            widthTextBox.Text = imgRect.Width.ToString();
            heightTextBox.Text = imgRect.Height.ToString();

            xTextBox.TextChanged += xTextBox_TextChanged;
            yTextBox.TextChanged += yTextBox_TextChanged;
            widthTextBox.TextChanged += widthTextBox_TextChanged;
            heightTextBox.TextChanged += heightTextBox_TextChanged;

            xTextBox.Refresh();
            yTextBox.Refresh();
            widthTextBox.Refresh();
            heightTextBox.Refresh();
        }

        /// <summary>
        /// Negative X/Y go to 0. A rectangle past the bottom or right edge is shifted back, and it
        /// is shrunk only when it is larger than the bitmap. Example: bitmap 100 wide, X=80,
        /// Width=30 gives X=70. With Width=130, X would be -30, so X=0 and Width=100.
        /// </summary>
        private void ClampImageRectangle()
        {
            if (imgRect.X < 0) imgRect.X = 0;
            if (imgRect.Y < 0) imgRect.Y = 0;
            if (imgRect.Bottom > bitmap.Height)
            {
                imgRect.Y = bitmap.Height - imgRect.Height;
                if (imgRect.Y < 0)
                {
                    imgRect.Y = 0;
                    imgRect.Height = bitmap.Height - imgRect.Y;
                }
            }
            if (imgRect.Right > bitmap.Width)
            {
                imgRect.X = bitmap.Width - imgRect.Width;
                if (imgRect.X < 0)
                {
                    imgRect.X = 0;
                    imgRect.Width = bitmap.Width - imgRect.X;
                }
            }
        }

        private void UpdateRect_CreateRect(int x, int y)
        {
            nx = x;
            ny = y;

            // Size is the absolute distance from the press point, never negative. The origin
            // takes the smaller of the press point and the pointer on each axis, so the press point
            // stays the anchor.
            imgRect.Height = Math.Abs(ny - oy);
            imgRect.Width = Math.Abs(nx - ox);

            imgRect.X = ox;
            imgRect.Y = oy;
            if (nx < ox)
            {
                imgRect.X = nx;
            }
            if (ny < oy)
            {
                imgRect.Y = ny;
            }
        }

        private void view_ImageMouseUp(int x, int y)
        {
            // Releasing ends any drag. Creation takes the release point as the final corner, and
            // every other state, Start included, goes to CreatedRectangle.
            switch (state)
            {
                case OperationState.CreatingRectangle:
                    //Create Rectangle
                    UpdateRect_CreateRect(x, y);
                    UpdateTextBox();
                    state = OperationState.CreatedRectangle;
                    break;
                default:
                    state = OperationState.CreatedRectangle;
                    break;
            }

            this.view.RefreshOverlay();
        }
        //得到矩形
        private Rectangle GetScreenSpaceRectangle()//得到可见的矩形
        {
            // The two opposite corners are converted separately so the screen rectangle follows
            // the View's zoom and scroll. Right/Bottom are exclusive, so whole pixels are covered.
            Point p1 = new Point(imgRect.Left, imgRect.Top);
            Point p2 = new Point(imgRect.Right, imgRect.Bottom);


            Point op1 = view.ImageSpacePointToScreenSpacePoint(p1);//转换为实际的矩形点
            Point op2 = view.ImageSpacePointToScreenSpacePoint(p2);

            return new Rectangle(op1.X, op1.Y, op2.X - op1.X, op2.Y - op1.Y);//转换为实际的矩形
        }

        private void view_DrawOverlay(Graphics g, Rectangle imageRect)
        {
            // Nothing is drawn until a first press leaves Start.
            if (state == OperationState.Start)
                return;

            Rectangle rect = GetScreenSpaceRectangle();//遮蔽区
            // XOR of the client area with the selection leaves everything outside the selection,
            // which is then shaded black at alpha 128.
            Region region = new Region(ClientRectangle);
            region.Xor(rect);
            SolidBrush shade = new SolidBrush(Color.FromArgb(128, 0, 0, 0));
            g.FillRegion(shade, region);//region填充
            shade.Dispose();
            region.Dispose();
            g.DrawRectangle(Pens.Red, rect);
            //绘制控制点

            Rectangle rect1 = GetScreenSpaceRectangle();
            // The handles use the same positions, in the same order, as GetNextState, so each
            // painted square is the area that starts its resize.
            Rectangle temp = new Rectangle(rect1.Left - ControlPointSize, rect1.Top - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            g.FillRectangle(Brushes.Red, temp);

            temp = new Rectangle(rect1.Left - ControlPointSize, rect1.Top + rect1.Size.Height / 2 - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            g.FillRectangle(Brushes.Red, temp);

            temp = new Rectangle(rect1.Left - ControlPointSize, rect1.Top + rect1.Size.Height - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            g.FillRectangle(Brushes.Red, temp);

            temp = new Rectangle(rect1.Left + rect1.Size.Width / 2 - ControlPointSize, rect1.Top + rect1.Size.Height - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            g.FillRectangle(Brushes.Red, temp);

            temp = new Rectangle(rect1.Left + rect1.Size.Width - ControlPointSize, rect1.Top + rect1.Size.Height - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            g.FillRectangle(Brushes.Red, temp);

            temp = new Rectangle(rect1.Left + rect1.Size.Width - ControlPointSize, rect1.Top + rect1.Size.Height / 2 - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            g.FillRectangle(Brushes.Red, temp);

            temp = new Rectangle(rect1.Left + rect1.Size.Width - ControlPointSize, rect1.Top - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            g.FillRectangle(Brushes.Red, temp);

            temp = new Rectangle(rect1.Left + rect1.Size.Width / 2 - ControlPointSize, rect1.Top - ControlPointSize, 2 * ControlPointSize, 2 * ControlPointSize);
            g.FillRectangle(Brushes.Red, temp);
        }

        /// <summary>
        /// Typing updates imgRect immediately. Text that does not parse sets the field to 0,
        /// because TryParse outputs 0 on failure, and the result is then clamped.
        /// </summary>
        private void xTextBox_TextChanged(object sender, EventArgs e)
        {
            int value;
            int.TryParse(xTextBox.Text, out value);
            imgRect.X = value;

            ClampImageRectangle();
            this.view.RefreshOverlay();
        }

        private void yTextBox_TextChanged(object sender, EventArgs e)
        {
            int value;
            int.TryParse(yTextBox.Text, out value);
            imgRect.Y = value;

            ClampImageRectangle();
            this.view.RefreshOverlay();
        }

        /// <summary>
        /// ClampImageRectangle does not raise a zero or negative width, so such a value stays until
        /// OK refuses it.
        /// </summary>
        private void widthTextBox_TextChanged(object sender, EventArgs e)
        {
            int value;
            int.TryParse(widthTextBox.Text, out value);
            imgRect.Width = value;

            ClampImageRectangle();
            this.view.RefreshOverlay();
        }

        private void heightTextBox_TextChanged(object sender, EventArgs e)
        {
            int value;
            int.TryParse(heightTextBox.Text, out value);
            imgRect.Height = value;

            ClampImageRectangle();
            this.view.RefreshOverlay();
        }

        /// <summary>
        /// Image-space result, read by the caller after ShowDialog returns OK.
        /// </summary>
        public Rectangle GetImageRectangle()
        {
            return imgRect;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Only a positive-size rectangle with a non-negative origin is accepted. Otherwise a
            // message is shown and DialogResult stays unset, so the dialog remains open.
            if (imgRect.Height > 0 && imgRect.Width > 0 && imgRect.X >= 0 && imgRect.Y >= 0)
            {
                this.DialogResult = DialogResult.OK;
            }
            else MessageBox.Show("Illegal clipping rectangle.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }
}
