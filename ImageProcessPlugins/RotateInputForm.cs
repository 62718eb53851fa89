/*
 * Asks for a rotation angle and previews it live on the current document. SetCurrentDoc and
 * SetImageProcessApp must both be called before the form is shown, because every handler uses doc
 * and app. SetCurrentDoc also keeps the unrotated picture in original. Each edit of the angle box
 * rotates that original afresh, so previews never add up. OK writes the original back and then
 * sets the rotated picture once; any other close restores the original in FormClosed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common;

namespace ImageProcessPlugins
{
    /// <summary>
    /// Rotate dialog. While the angle is typed the main view previews the rotation; OK records it
    /// once in the document, any other close puts the original picture back.
    /// </summary>
    public class RotateInputForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private TextBox angleTextBox;
        private Label label2;
        private Button okButton;
        private Button cancelButton;

        private Document doc;
        private ImageProcessApp app;
        /// <summary>
        /// The picture as it was when SetCurrentDoc ran; every preview and the final result start
        /// from it, so typing 30 and then 45 gives 45 degrees, not 75.
        /// </summary>
        private Bitmap original;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.angleTextBox = new TextBox();
            this.label2 = new Label();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 17);
            this.label1.Name = "label1";
            this.label1.Size = new Size(37, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Angle:";
            // 
            // angleTextBox
            // 
            this.angleTextBox.Location = new Point(55, 14);
            this.angleTextBox.Name = "angleTextBox";
            this.angleTextBox.Size = new Size(60, 20);
            this.angleTextBox.TabIndex = 1;
            this.angleTextBox.TextChanged += new EventHandler(this.angleTextBox_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(121, 17);
            this.label2.Name = "label2";
            this.label2.Size = new Size(96, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "degrees clockwise";
            // 
            // okButton
            // 
            this.okButton.Location = new Point(61, 48);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "&OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new Point(142, 48);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "&Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // RotateInputForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(232, 83);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.angleTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RotateInputForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Rotate";
            this.FormClosed += new FormClosedEventHandler(this.RotateInputForm_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public RotateInputForm()
        {
            InitializeComponent();
        }

        public void SetCurrentDoc(Document document)
        {
            doc = document;
            original = doc.GetBitmap();
        }

        public void SetImageProcessApp(ImageProcessApp App)
        {
            app = App;
        }

        /// <summary>
        /// The result is as large as the rotated bounds, so no corner is cut off; the uncovered
        /// corners stay transparent.
        /// </summary>
        private static Bitmap Rotate(Bitmap bmp, float angle)
        {
            double radians = angle * Math.PI / 180;
            double cos = Math.Abs(Math.Cos(radians));
            double sin = Math.Abs(Math.Sin(radians));
            // Bounding box of the turned rectangle. For a 100 x 50 picture at 90 degrees, cos is
            // about 0 and sin 1, giving 50 x 100; at 45 degrees both are about 0.707, giving 106 x
            // 106. Max(1, ...) keeps each side at least one pixel.
            Bitmap result = new Bitmap(Math.Max(1, (int)Math.Round(bmp.Width * cos + bmp.Height * sin)),
                Math.Max(1, (int)Math.Round(bmp.Width * sin + bmp.Height * cos)));
            Graphics g = Graphics.FromImage(result);
            // Centre on the new picture, turn, then draw the old picture around that centre.
            g.TranslateTransform(result.Width / 2f, result.Height / 2f);
            // With y pointing down, a positive angle turns clockwise on screen, which matches the
            // label beside the box.
            g.RotateTransform(angle);
            g.TranslateTransform(-bmp.Width / 2f, -bmp.Height / 2f);
            g.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
            g.Dispose();
            return result;
        }

        private void angleTextBox_TextChanged(object sender, EventArgs e)
        {
            float angle;
            // Text that does not parse, such as an empty box or a lone minus sign, leaves the last
            // preview on screen.
            if (float.TryParse(angleTextBox.Text, out angle))
            {
                doc.SetBitmapPreview(Rotate(original, angle));
                // Assigning the current mode again makes the view take the new size.
                app.ImageView.ViewMode = app.ImageView.ViewMode;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            float angle;
            if (float.TryParse(angleTextBox.Text, out angle))
            {
                // The original goes back first, so the undo list gets it and not the preview.
                doc.SetBitmapPreview(original);
                doc.SetBitmap(Rotate(original, angle));
                // After a committed rotation the view fits the new size instead of keeping the
                // previous mode.
                app.ImageView.ViewMode = ViewMode.BestFit;
                this.DialogResult = DialogResult.OK;
            }
            else MessageBox.Show("The angle must be a number of degrees.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        private void RotateInputForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Cancel, Escape and the close box all leave the picture as it was.
            if (this.DialogResult != DialogResult.OK)
            {
                doc.SetBitmapPreview(original);
                app.ImageView.ViewMode = app.ImageView.ViewMode;
            }
        }
    }
}
