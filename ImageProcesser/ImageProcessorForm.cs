/*
 * Main window that ties the shared application object, the current document and the view together.
 * The constructor gets the shared app and hands it the view. It then opens the command-line file
 * or a new Document, and finally lets each plug-in add menu items through RegisterMenuItem.
 * SetDocument is the one place a document becomes current: it sets the undo limit, stores document
 * and file name in app, points the view at it and refreshes the title and the Undo and Redo items.
 * Actions that may change the picture or its size reapply the view mode and refresh Undo and Redo
 * afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common;
using View = Common.View;

namespace ImageProcesser
{
    /// <summary>
    /// Main window: shows the current Document in a View, and holds the File, Edit and View menus
    /// and the menus that plug-ins register.
    /// </summary>
    public class ImageProcessorForm : Form, IMenuRegistry
    {
        /// <summary>
        /// Edits each document keeps for Undo; without a positive count nothing is recorded.
        /// </summary>
        private const int MaxUndoCount = 20;

        private System.ComponentModel.IContainer components = null;
        private View view;
        private MenuStrip menuStrip;
        private ToolStripMenuItem fileMenu;
        private ToolStripMenuItem openMenuItem;
        private ToolStripMenuItem saveAsMenuItem;
        private ToolStripSeparator fileSeparator;
        private ToolStripMenuItem exitMenuItem;
        private ToolStripMenuItem editMenu;
        private ToolStripMenuItem undoMenuItem;
        private ToolStripMenuItem redoMenuItem;
        private ToolStripMenuItem viewMenu;
        private ToolStripMenuItem bestFitMenuItem;
        private ToolStripMenuItem originalSizeMenuItem;
        private Panel zoomPanel;
        private CompactTrackBar zoomTrackBar;
        private Label zoomLabel;
        private OpenFileDialog openFileDialog;
        private SaveFileDialog saveFileDialog;

        private ImageProcessApp app;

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
            this.view = new View();
            this.menuStrip = new MenuStrip();
            this.fileMenu = new ToolStripMenuItem();
            this.openMenuItem = new ToolStripMenuItem();
            this.saveAsMenuItem = new ToolStripMenuItem();
            this.fileSeparator = new ToolStripSeparator();
            this.exitMenuItem = new ToolStripMenuItem();
            this.editMenu = new ToolStripMenuItem();
            this.undoMenuItem = new ToolStripMenuItem();
            this.redoMenuItem = new ToolStripMenuItem();
            this.viewMenu = new ToolStripMenuItem();
            this.bestFitMenuItem = new ToolStripMenuItem();
            this.originalSizeMenuItem = new ToolStripMenuItem();
            this.zoomPanel = new Panel();
            this.zoomTrackBar = new CompactTrackBar();
            this.zoomLabel = new Label();
            this.openFileDialog = new OpenFileDialog();
            this.saveFileDialog = new SaveFileDialog();
            this.menuStrip.SuspendLayout();
            this.zoomPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.zoomTrackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // view
            // 
            this.view.BackColor = SystemColors.Window;
            this.view.Dock = DockStyle.Fill;
            this.view.EnableMoving = true;
            this.view.Location = new Point(0, 24);
            this.view.Name = "view";
            this.view.Size = new Size(800, 546);
            this.view.TabIndex = 0;
            this.view.ZoomFactorChanged += new View.ZoomFactorChangedEvent(this.view_ZoomFactorChanged);
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new ToolStripItem[] {
                this.fileMenu,
                this.editMenu,
                this.viewMenu});
            this.menuStrip.Location = new Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new Size(800, 24);
            this.menuStrip.TabIndex = 1;
            // 
            // fileMenu
            // 
            this.fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
                this.openMenuItem,
                this.saveAsMenuItem,
                this.fileSeparator,
                this.exitMenuItem});
            this.fileMenu.Name = "fileMenu";
            this.fileMenu.Text = "&File";
            // 
            // openMenuItem
            // 
            this.openMenuItem.Name = "openMenuItem";
            this.openMenuItem.ShortcutKeys = Keys.Control | Keys.O;
            this.openMenuItem.Text = "&Open...";
            this.openMenuItem.Click += new EventHandler(this.openMenuItem_Click);
            // 
            // saveAsMenuItem
            // 
            this.saveAsMenuItem.Name = "saveAsMenuItem";
            this.saveAsMenuItem.ShortcutKeys = Keys.Control | Keys.S;
            this.saveAsMenuItem.Text = "Save &As...";
            this.saveAsMenuItem.Click += new EventHandler(this.saveAsMenuItem_Click);
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "exitMenuItem";
            this.exitMenuItem.Text = "E&xit";
            this.exitMenuItem.Click += new EventHandler(this.exitMenuItem_Click);
            // 
            // editMenu
            // 
            this.editMenu.DropDownItems.AddRange(new ToolStripItem[] {
                this.undoMenuItem,
                this.redoMenuItem});
            this.editMenu.Name = "editMenu";
            this.editMenu.Text = "&Edit";
            // 
            // undoMenuItem
            // 
            this.undoMenuItem.Name = "undoMenuItem";
            this.undoMenuItem.ShortcutKeys = Keys.Control | Keys.Z;
            this.undoMenuItem.Text = "&Undo";
            this.undoMenuItem.Click += new EventHandler(this.undoMenuItem_Click);
            // 
            // redoMenuItem
            // 
            this.redoMenuItem.Name = "redoMenuItem";
            this.redoMenuItem.ShortcutKeys = Keys.Control | Keys.Y;
            this.redoMenuItem.Text = "&Redo";
            this.redoMenuItem.Click += new EventHandler(this.redoMenuItem_Click);
            // 
            // viewMenu
            // 
            this.viewMenu.DropDownItems.AddRange(new ToolStripItem[] {
                this.bestFitMenuItem,
                this.originalSizeMenuItem});
            this.viewMenu.Name = "viewMenu";
            this.viewMenu.Text = "&View";
            // 
            // bestFitMenuItem
            // 
            this.bestFitMenuItem.Name = "bestFitMenuItem";
            this.bestFitMenuItem.Text = "&Best Fit";
            this.bestFitMenuItem.Click += new EventHandler(this.bestFitMenuItem_Click);
            // 
            // originalSizeMenuItem
            // 
            this.originalSizeMenuItem.Name = "originalSizeMenuItem";
            this.originalSizeMenuItem.Text = "&Original Size";
            this.originalSizeMenuItem.Click += new EventHandler(this.originalSizeMenuItem_Click);
            // 
            // zoomPanel
            // 
            this.zoomPanel.Controls.Add(this.zoomTrackBar);
            this.zoomPanel.Controls.Add(this.zoomLabel);
            this.zoomPanel.Dock = DockStyle.Bottom;
            this.zoomPanel.Location = new Point(0, 570);
            this.zoomPanel.Name = "zoomPanel";
            this.zoomPanel.Size = new Size(800, 30);
            this.zoomPanel.TabIndex = 2;
            // 
            // zoomTrackBar
            // 
            this.zoomTrackBar.Location = new Point(4, 3);
            this.zoomTrackBar.Maximum = 20;
            this.zoomTrackBar.Minimum = 1;
            this.zoomTrackBar.Name = "zoomTrackBar";
            this.zoomTrackBar.Size = new Size(200, 24);
            this.zoomTrackBar.TabIndex = 0;
            this.zoomTrackBar.Value = 10;
            this.zoomTrackBar.Scroll += new EventHandler(this.zoomTrackBar_Scroll);
            // 
            // zoomLabel
            // 
            this.zoomLabel.AutoSize = true;
            this.zoomLabel.Location = new Point(210, 8);
            this.zoomLabel.Name = "zoomLabel";
            this.zoomLabel.Size = new Size(33, 13);
            this.zoomLabel.TabIndex = 1;
            this.zoomLabel.Text = "100%";
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Pictures|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|All files|*.*";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "png";
            this.saveFileDialog.Filter = "PNG picture|*.png";
            // 
            // ImageProcessorForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 600);
            this.Controls.Add(this.view);
            this.Controls.Add(this.zoomPanel);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "ImageProcessorForm";
            this.Text = "ImageProcesser";
            this.FormClosed += new FormClosedEventHandler(this.ImageProcessorForm_FormClosed);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.zoomPanel.ResumeLayout(false);
            this.zoomPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.zoomTrackBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public ImageProcessorForm()
        {
            InitializeComponent();

            app = AppInstance.GetApplication();
            // Set before any plug-in registers, since plug-in dialogs such as the rotate form
            // reach the view through app.ImageView.
            app.ImageView = view;
            // An empty name means no file was given on the command line, and the window starts
            // with a Document built without a file.
            if (Program.CommandLineFileName != "")
                SetDocument(new Document(Program.CommandLineFileName), Program.CommandLineFileName);
            else
                SetDocument(new Document(), "");

            // The built-in File, Edit and View menus already exist, so new top-level plug-in menus
            // are appended to their right.
            foreach (IProcessorPlugin plugin in AppInstance.GetPlugins())
                plugin.RegisterMenu(this);
        }

        private void SetDocument(Document doc, string fileName)
        {
            doc.SetMaxUndoCount(MaxUndoCount);
            app.CurrentDoc = doc;
            app.FileName = fileName;
            view.SetDocument(doc);
            UpdateTitle();
            UpdateUndoRedo();
        }

        private void UpdateTitle()
        {
            // For a file named cat.png in any folder, the title reads "cat.png - ImageProcesser";
            // with no file it is just the program name.
            this.Text = app.FileName == "" ? "ImageProcesser" : System.IO.Path.GetFileName(app.FileName) + " - ImageProcesser";
        }

        private void UpdateUndoRedo()
        {
            undoMenuItem.Enabled = app.CurrentDoc.CanUndo();
            redoMenuItem.Enabled = app.CurrentDoc.CanRedo();
        }

        /// <summary>
        /// One top-level menu per ParentMenuString, reused by later items; choosing an item runs
        /// the plug-in's command on the current document.
        /// </summary>
        public void RegisterMenuItem(string ParentMenuString, string MenuString, string MenuID, Keys shortCut, IProcessorPlugin plugin)
        {
            // The match is on the full Text, access-key ampersand included: a plug-in passing
            // "&File" joins the built-in File menu, while "File" creates a second one. If several
            // items match, the last one wins.
            ToolStripMenuItem parent = null;
            foreach (ToolStripItem item in menuStrip.Items)
            {
                if (item.Text == ParentMenuString)
                    parent = (ToolStripMenuItem)item;
            }
            if (parent == null)
            {
                parent = new ToolStripMenuItem(ParentMenuString);
                menuStrip.Items.Add(parent);
            }

            ToolStripMenuItem menuItem = new ToolStripMenuItem(MenuString);
            menuItem.ShortcutKeys = shortCut;
            // The handler captures MenuID and plugin, so one plug-in can register many items and
            // tell them apart by ID. It reads app.CurrentDoc at click time, so it acts on
            // whichever document is open then.
            menuItem.Click += (sender, e) =>
            {
                plugin.ProcessCommand(MenuID, app.CurrentDoc);
                UpdateUndoRedo();
            };
            parent.DropDownItems.Add(menuItem);
        }

        private void openMenuItem_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                SetDocument(new Document(openFileDialog.FileName), openFileDialog.FileName);
        }

        private void saveAsMenuItem_Click(object sender, EventArgs e)
        {
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                // The file name and title change only after Save returns; if Save throws, the old
                // name stays.
                app.CurrentDoc.Save(saveFileDialog.FileName);
                app.FileName = saveFileDialog.FileName;
                UpdateTitle();
            }
        }

        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void undoMenuItem_Click(object sender, EventArgs e)
        {
            app.CurrentDoc.Undo();
            // The size may have changed, so the current mode is applied again.
            view.ViewMode = view.ViewMode;
            UpdateUndoRedo();
        }

        private void redoMenuItem_Click(object sender, EventArgs e)
        {
            app.CurrentDoc.Redo();
            view.ViewMode = view.ViewMode;
            UpdateUndoRedo();
        }

        private void bestFitMenuItem_Click(object sender, EventArgs e)
        {
            view.ViewMode = ViewMode.BestFit;
        }

        private void originalSizeMenuItem_Click(object sender, EventArgs e)
        {
            view.ViewMode = ViewMode.OriginalSize;
        }

        private void zoomTrackBar_Scroll(object sender, EventArgs e)
        {
            // The bar's steps 1 to 20 go to the view unchanged; step 10 is the starting position,
            // shown as 100% until the view reports a zoom.
            view.ZoomFactor = zoomTrackBar.Value;
        }

        /// <summary>
        /// Keeps the bar and label in step with the view's zoom, whatever changed it.
        /// </summary>
        private void view_ZoomFactorChanged(int zoom, float rate)
        {
            // A picture far larger than the window fits below step 1.
            zoomTrackBar.Value = Math.Max(zoom, zoomTrackBar.Minimum);
            // rate is a scale factor: 1.5 shows as 150%, 0.333 as 33%.
            zoomLabel.Text = Math.Round(rate * 100) + "%";
        }

        private void ImageProcessorForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Pairs with AppInstance.GetApplication in the constructor and runs once the main
            // window has closed.
            AppInstance.UnInitialize();
        }
    }
}
