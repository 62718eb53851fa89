/*
 * Asks for a new width and height for a picture. The caller fills OriWidth and OriHeight before
 * showing the dialog, and the Load handler copies them into the two boxes. On OK the typed text is
 * parsed into NewWidth and NewHeight. The dialog closes only when both values are positive
 * integers, so a caller that gets DialogResult.OK can use the two fields directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ImageProcessPlugins
{
    /// <summary>
    /// Resize dialog. Set OriWidth and OriHeight before showing it; NewWidth and NewHeight hold the
    /// new size once it closes with OK.
    /// </summary>
    public class ResizeForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private TextBox widthTextBox;
        private Label label2;
        private TextBox heightTextBox;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// Read only in the Load handler, so they must be set before the form is shown; later
        /// changes never reach the boxes.
        /// </summary>
        public int OriWidth;
        public int OriHeight;
        /// <summary>
        /// TryParse writes these on every OK click, even for a rejected 0 or bad text, so they
        /// count as the new size only after an OK close.
        /// </summary>
        public int NewWidth;
        public int NewHeight;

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
            this.widthTextBox = new TextBox();
            this.label2 = new Label();
            this.heightTextBox = new TextBox();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 17);
            this.label1.Name = "label1";
            this.label1.Size = new Size(21, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "W:";
            // 
            // widthTextBox
            // 
            this.widthTextBox.Location = new Point(39, 14);
            this.widthTextBox.Name = "widthTextBox";
            this.widthTextBox.Size = new Size(60, 20);
            this.widthTextBox.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(110, 17);
            this.label2.Name = "label2";
            this.label2.Size = new Size(18, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "H:";
            // 
            // heightTextBox
            // 
            this.heightTextBox.Location = new Point(134, 14);
            this.heightTextBox.Name = "heightTextBox";
            this.heightTextBox.Size = new Size(60, 20);
            this.heightTextBox.TabIndex = 3;
            // 
            // okButton
            // 
            this.okButton.Location = new Point(38, 48);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "&OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new Point(119, 48);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "&Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // ResizeForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(210, 83);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.widthTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.heightTextBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ResizeForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Resize";
            this.Load += new EventHandler(this.ResizeForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public ResizeForm()
        {
            InitializeComponent();
        }

        private void ResizeForm_Load(object sender, EventArgs e)
        {
            widthTextBox.Text = OriWidth.ToString();
            heightTextBox.Text = OriHeight.ToString();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The dialog closes with OK only for a positive width and height; otherwise it stays
            // open.
            if (int.TryParse(widthTextBox.Text, out NewWidth) && int.TryParse(heightTextBox.Text, out NewHeight)
                && NewWidth > 0 && NewHeight > 0)
            {
                this.DialogResult = DialogResult.OK;
            }
            else MessageBox.Show("Width and height must be positive numbers.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }
}
