/*
 * Lets the user tick kinds of disk clutter, shows each kind's size or record count, and clears the
 * ticked kinds through a DiskPresenter. A second class is a one-button dialog. Each DiskView
 * constructor builds the controls, applies the color skin, then binds a presenter with an update
 * callback that rewrites the matching label. The shared check box handler keeps the clear button
 * enabled only while a box is ticked. The clear click empties each ticked kind in order and
 * un-ticks it, and Dispose removes the callback from the presenter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using Alririo.Empowering.Windows.Forms;
using ePerformance.View.Shared;
using ePerformance.Library;
using ePerformance.Presenter;
using ePerformance.View.Resources;


namespace ePerformance.View
{
    /// <summary>
    /// Makes the control available in the Windows Forms designer toolbox.
    /// </summary>
    [ToolboxItem(true)]
    public class DiskView : Alririo.Empowering.Windows.Forms.UserControl
    {

        #region ui component

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The two panels are drawn as colored bars. The alternate appearance replaces their
        /// designer colors with UISetting values.
        /// </summary>
        private System.Windows.Forms.Panel lineBottom;
        private System.Windows.Forms.Panel lineTop;

        private Alririo.Empowering.Windows.Forms.Button buttonClear;

        /// <summary>
        /// Each check box pairs with one of the six labels below. The box selects a kind for
        /// clearing, and the label shows that kind's latest reported size or count.
        /// </summary>
        private Alririo.Empowering.Windows.Forms.CheckBox checkBoxRecntlyAccessedURLs;
        private Alririo.Empowering.Windows.Forms.CheckBox checkBoxRecycleBinFiles;
        private Alririo.Empowering.Windows.Forms.CheckBox checkBoxInternetCookies;
        private Alririo.Empowering.Windows.Forms.CheckBox checkBoxTmpSystemFiles;
        private Alririo.Empowering.Windows.Forms.CheckBox checkBoxTmpInternetFiles;
        private Alririo.Empowering.Windows.Forms.Label label1;

        private Alririo.Empowering.Windows.Forms.CheckBox checkBoxSavedInternetPwds;

        /// <summary>
        /// These six labels are written only by disk_DiskPresenterUpdateEvent, one label per
        /// clutter kind.
        /// </summary>
        private System.Windows.Forms.Label labelTmpInternetFiles;
        private System.Windows.Forms.Label labelTmpSystemFiles;
        private System.Windows.Forms.Label labelInternetCookies;
        private System.Windows.Forms.Label labelRecycleBinFiles;
        private System.Windows.Forms.Label labelRecentlyAccessedURLs;
        private System.Windows.Forms.Label labelSavedInternetPwds;



        #endregion


        /// <summary>
        /// Used only by the update callback, which skips label writes while this view is disposing.
        /// A null main view makes every update a no-op.
        /// </summary>
        private MainView mainView;
        /// <summary>
        /// Set once in initDisk and never null afterwards. Dispose here never disposes the
        /// presenter, whether it was supplied or created.
        /// </summary>
        private DiskPresenter disk;



        // free managed resource, e.g. image object
        protected override void Dispose(bool disposing)
        {
            // Releases designer-owned components only on an explicit dispose, not from the
            // finalizer path.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                // Delegate removal matches by target and method, so this new delegate instance
                // removes an earlier subscription of the same handler on this event.
                disk.DiskPresenterUpdateEvent -= new DiskPresenterUpdateEventHandler(disk_DiskPresenterUpdateEvent);
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiskView));
            this.lineBottom = new System.Windows.Forms.Panel();
            this.lineTop = new System.Windows.Forms.Panel();
            this.buttonClear = new Alririo.Empowering.Windows.Forms.Button();
            this.checkBoxSavedInternetPwds = new Alririo.Empowering.Windows.Forms.CheckBox();
            this.checkBoxRecntlyAccessedURLs = new Alririo.Empowering.Windows.Forms.CheckBox();
            this.checkBoxRecycleBinFiles = new Alririo.Empowering.Windows.Forms.CheckBox();
            this.checkBoxInternetCookies = new Alririo.Empowering.Windows.Forms.CheckBox();
            this.checkBoxTmpSystemFiles = new Alririo.Empowering.Windows.Forms.CheckBox();
            this.checkBoxTmpInternetFiles = new Alririo.Empowering.Windows.Forms.CheckBox();
            this.label1 = new Alririo.Empowering.Windows.Forms.Label();
            this.labelTmpInternetFiles = new System.Windows.Forms.Label();
            this.labelTmpSystemFiles = new System.Windows.Forms.Label();
            this.labelInternetCookies = new System.Windows.Forms.Label();
            this.labelRecycleBinFiles = new System.Windows.Forms.Label();
            this.labelRecentlyAccessedURLs = new System.Windows.Forms.Label();
            this.labelSavedInternetPwds = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lineBottom
            // 
            this.lineBottom.AccessibleDescription = null;
            this.lineBottom.AccessibleName = null;
            resources.ApplyResources(this.lineBottom, "lineBottom");
            this.lineBottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(236)))), ((int)(((byte)(240)))));
            this.lineBottom.BackgroundImage = null;
            this.lineBottom.Font = null;
            this.lineBottom.Name = "lineBottom";
            // 
            // lineTop
            // 
            this.lineTop.AccessibleDescription = null;
            this.lineTop.AccessibleName = null;
            resources.ApplyResources(this.lineTop, "lineTop");
            this.lineTop.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(108)))), ((int)(((byte)(124)))));
            this.lineTop.BackgroundImage = null;
            this.lineTop.Font = null;
            this.lineTop.Name = "lineTop";
            // 
            // buttonClear
            // 
            this.buttonClear.AccessibleDescription = null;
            this.buttonClear.AccessibleName = null;
            resources.ApplyResources(this.buttonClear, "buttonClear");
            this.buttonClear.AutoResizeWithText = true;
            this.buttonClear.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(207)))), ((int)(((byte)(218)))));
            this.buttonClear.BackgroundImage = null;
            this.buttonClear.ButtonIcon = null;
            this.buttonClear.DisableTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(231)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.buttonClear.ForeColor = System.Drawing.Color.White;
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.TextRendering = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.buttonClear.UseVisualStyleBackColor = false;
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // checkBoxSavedInternetPwds
            // 
            this.checkBoxSavedInternetPwds.AccessibleDescription = null;
            this.checkBoxSavedInternetPwds.AccessibleName = null;
            resources.ApplyResources(this.checkBoxSavedInternetPwds, "checkBoxSavedInternetPwds");
            this.checkBoxSavedInternetPwds.AutoResize = false;
            this.checkBoxSavedInternetPwds.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxSavedInternetPwds.BackgroundImage = null;
            this.checkBoxSavedInternetPwds.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.checkBoxSavedInternetPwds.Name = "checkBoxSavedInternetPwds";
            this.checkBoxSavedInternetPwds.UseVisualStyleBackColor = false;
            this.checkBoxSavedInternetPwds.CheckedChanged += new System.EventHandler(this.checkBoxCheckedChanged);
            // 
            // checkBoxRecntlyAccessedURLs
            // 
            this.checkBoxRecntlyAccessedURLs.AccessibleDescription = null;
            this.checkBoxRecntlyAccessedURLs.AccessibleName = null;
            resources.ApplyResources(this.checkBoxRecntlyAccessedURLs, "checkBoxRecntlyAccessedURLs");
            this.checkBoxRecntlyAccessedURLs.AutoResize = false;
            this.checkBoxRecntlyAccessedURLs.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxRecntlyAccessedURLs.BackgroundImage = null;
            this.checkBoxRecntlyAccessedURLs.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.checkBoxRecntlyAccessedURLs.Name = "checkBoxRecntlyAccessedURLs";
            this.checkBoxRecntlyAccessedURLs.UseVisualStyleBackColor = false;
            this.checkBoxRecntlyAccessedURLs.CheckedChanged += new System.EventHandler(this.checkBoxCheckedChanged);
            // 
            // checkBoxRecycleBinFiles
            // 
            this.checkBoxRecycleBinFiles.AccessibleDescription = null;
            this.checkBoxRecycleBinFiles.AccessibleName = null;
            resources.ApplyResources(this.checkBoxRecycleBinFiles, "checkBoxRecycleBinFiles");
            this.checkBoxRecycleBinFiles.AutoResize = false;
            this.checkBoxRecycleBinFiles.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxRecycleBinFiles.BackgroundImage = null;
            this.checkBoxRecycleBinFiles.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.checkBoxRecycleBinFiles.Name = "checkBoxRecycleBinFiles";
            this.checkBoxRecycleBinFiles.UseVisualStyleBackColor = false;
            this.checkBoxRecycleBinFiles.CheckedChanged += new System.EventHandler(this.checkBoxCheckedChanged);
            // 
            // checkBoxInternetCookies
            // 
            this.checkBoxInternetCookies.AccessibleDescription = null;
            this.checkBoxInternetCookies.AccessibleName = null;
            resources.ApplyResources(this.checkBoxInternetCookies, "checkBoxInternetCookies");
            this.checkBoxInternetCookies.AutoResize = false;
            this.checkBoxInternetCookies.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxInternetCookies.BackgroundImage = null;
            this.checkBoxInternetCookies.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.checkBoxInternetCookies.Name = "checkBoxInternetCookies";
            this.checkBoxInternetCookies.UseVisualStyleBackColor = false;
            this.checkBoxInternetCookies.CheckedChanged += new System.EventHandler(this.checkBoxCheckedChanged);
            // 
            // checkBoxTmpSystemFiles
            // 
            this.checkBoxTmpSystemFiles.AccessibleDescription = null;
            this.checkBoxTmpSystemFiles.AccessibleName = null;
            resources.ApplyResources(this.checkBoxTmpSystemFiles, "checkBoxTmpSystemFiles");
            this.checkBoxTmpSystemFiles.AutoResize = false;
            this.checkBoxTmpSystemFiles.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxTmpSystemFiles.BackgroundImage = null;
            this.checkBoxTmpSystemFiles.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.checkBoxTmpSystemFiles.Name = "checkBoxTmpSystemFiles";
            this.checkBoxTmpSystemFiles.UseVisualStyleBackColor = false;
            this.checkBoxTmpSystemFiles.CheckedChanged += new System.EventHandler(this.checkBoxCheckedChanged);
            // 
            // checkBoxTmpInternetFiles
            // 
            this.checkBoxTmpInternetFiles.AccessibleDescription = null;
            this.checkBoxTmpInternetFiles.AccessibleName = null;
            resources.ApplyResources(this.checkBoxTmpInternetFiles, "checkBoxTmpInternetFiles");
            this.checkBoxTmpInternetFiles.AutoResize = false;
            this.checkBoxTmpInternetFiles.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxTmpInternetFiles.BackgroundImage = null;
            this.checkBoxTmpInternetFiles.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.checkBoxTmpInternetFiles.Name = "checkBoxTmpInternetFiles";
            this.checkBoxTmpInternetFiles.UseVisualStyleBackColor = false;
            this.checkBoxTmpInternetFiles.CheckedChanged += new System.EventHandler(this.checkBoxCheckedChanged);
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.DrawLine = false;
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.label1.Image = null;
            this.label1.Image2 = null;
            this.label1.ImageCount = 0;
            this.label1.Name = "label1";
            // 
            // labelTmpInternetFiles
            // 
            this.labelTmpInternetFiles.AccessibleDescription = null;
            this.labelTmpInternetFiles.AccessibleName = null;
            resources.ApplyResources(this.labelTmpInternetFiles, "labelTmpInternetFiles");
            this.labelTmpInternetFiles.BackColor = System.Drawing.Color.Transparent;
            this.labelTmpInternetFiles.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.labelTmpInternetFiles.Name = "labelTmpInternetFiles";
            // 
            // labelTmpSystemFiles
            // 
            this.labelTmpSystemFiles.AccessibleDescription = null;
            this.labelTmpSystemFiles.AccessibleName = null;
            resources.ApplyResources(this.labelTmpSystemFiles, "labelTmpSystemFiles");
            this.labelTmpSystemFiles.BackColor = System.Drawing.Color.Transparent;
            this.labelTmpSystemFiles.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.labelTmpSystemFiles.Name = "labelTmpSystemFiles";
            // 
            // labelInternetCookies
            // 
            this.labelInternetCookies.AccessibleDescription = null;
            this.labelInternetCookies.AccessibleName = null;
            resources.ApplyResources(this.labelInternetCookies, "labelInternetCookies");
            this.labelInternetCookies.BackColor = System.Drawing.Color.Transparent;
            this.labelInternetCookies.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.labelInternetCookies.Name = "labelInternetCookies";
            // 
            // labelRecycleBinFiles
            // 
            this.labelRecycleBinFiles.AccessibleDescription = null;
            this.labelRecycleBinFiles.AccessibleName = null;
            resources.ApplyResources(this.labelRecycleBinFiles, "labelRecycleBinFiles");
            this.labelRecycleBinFiles.BackColor = System.Drawing.Color.Transparent;
            this.labelRecycleBinFiles.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.labelRecycleBinFiles.Name = "labelRecycleBinFiles";
            // 
            // labelRecentlyAccessedURLs
            // 
            this.labelRecentlyAccessedURLs.AccessibleDescription = null;
            this.labelRecentlyAccessedURLs.AccessibleName = null;
            resources.ApplyResources(this.labelRecentlyAccessedURLs, "labelRecentlyAccessedURLs");
            this.labelRecentlyAccessedURLs.BackColor = System.Drawing.Color.Transparent;
            this.labelRecentlyAccessedURLs.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.labelRecentlyAccessedURLs.Name = "labelRecentlyAccessedURLs";
            // 
            // labelSavedInternetPwds
            // 
            this.labelSavedInternetPwds.AccessibleDescription = null;
            this.labelSavedInternetPwds.AccessibleName = null;
            resources.ApplyResources(this.labelSavedInternetPwds, "labelSavedInternetPwds");
            this.labelSavedInternetPwds.BackColor = System.Drawing.Color.Transparent;
            this.labelSavedInternetPwds.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.labelSavedInternetPwds.Name = "labelSavedInternetPwds";
            // 
            // DiskView
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.labelSavedInternetPwds);
            this.Controls.Add(this.labelRecentlyAccessedURLs);
            this.Controls.Add(this.labelRecycleBinFiles);
            this.Controls.Add(this.labelInternetCookies);
            this.Controls.Add(this.labelTmpSystemFiles);
            this.Controls.Add(this.labelTmpInternetFiles);
            this.Controls.Add(this.lineBottom);
            this.Controls.Add(this.lineTop);
            this.Controls.Add(this.buttonClear);
            this.Controls.Add(this.checkBoxSavedInternetPwds);
            this.Controls.Add(this.checkBoxRecntlyAccessedURLs);
            this.Controls.Add(this.checkBoxRecycleBinFiles);
            this.Controls.Add(this.checkBoxInternetCookies);
            this.Controls.Add(this.checkBoxTmpSystemFiles);
            this.Controls.Add(this.checkBoxTmpInternetFiles);
            this.Controls.Add(this.label1);
            this.Font = null;
            this.Name = "DiskView";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Builds its own DiskPresenter when none is supplied.
        /// </summary>
        public DiskView(MainView mainview)
        {
            // Must run first, because initColorSkin writes to controls that exist only after this
            // call.
            InitializeComponent();
            // Assigned before initDisk, so the callback's main view check already sees the owner
            // once the presenter is attached.
            this.mainView = mainview;
            initColorSkin();
            initDisk(null);
        }

        /// <summary>
        /// Uses the supplied presenter. A null here falls back to a new one, the same as the
        /// single-argument constructor.
        /// </summary>
        public DiskView(MainView mainview, DiskPresenter disk)
        {
            // Same sequence as the other constructor. Only where the presenter comes from differs.
            InitializeComponent();
            this.mainView = mainview;
            initColorSkin();
            initDisk(disk);
        }

        // Initialize view color skin
        private void initColorSkin()
        {
            // Only the alternate appearance overrides the designer colors. It sets all labels and
            // check boxes to black and takes line colors from UISetting. Other appearances keep
            // the designer values.
            if (UISetting.AppearanceChange == UISetting.ModelEnum.AlmostBlack)
            {
                // A chained assignment: each assignment yields Color.Black, so all thirteen
                // controls (seven labels, six check boxes) get the same color.
                this.label1.ForeColor = this.labelTmpInternetFiles.ForeColor = this.labelTmpSystemFiles.ForeColor = this.labelRecycleBinFiles.ForeColor = this.labelRecentlyAccessedURLs.ForeColor = this.labelSavedInternetPwds.ForeColor = this.labelInternetCookies.ForeColor = this.checkBoxInternetCookies.ForeColor = this.checkBoxTmpInternetFiles.ForeColor = this.checkBoxTmpSystemFiles.ForeColor = this.checkBoxRecycleBinFiles.ForeColor = this.checkBoxRecntlyAccessedURLs.ForeColor = this.checkBoxSavedInternetPwds.ForeColor = Color.Black;
                this.lineTop.BackColor = UISetting.UpperLine;
                this.lineBottom.BackColor = UISetting.BottomLine;
            }
        }


        // Initialize DiskPresenter
        // using supplied disk presenter
        private void initDisk(DiskPresenter diskPresenter)
        {
            // A null argument means this view creates and owns a fresh presenter.
            if (diskPresenter == null)
            {
                disk = new DiskPresenter();
            }
            else
            {
                // A supplied presenter may be shared with other code. This view only attaches its
                // own handler to it.
                disk = diskPresenter;
            }

            // attach disk presenter update event handler
            disk.AttachUpdateEvent(new DiskPresenterUpdateEventHandler(disk_DiskPresenterUpdateEvent));

            // Sets the resource culture to the current thread's UI culture, so the Record suffix in
            // update labels matches the UI language.
            stringsResources.Culture = Thread.CurrentThread.CurrentUICulture;
        }




        /// <summary>
        /// Presenter callback for one clutter kind. Each kind arrives under two enum values that
        /// share a case, so both write the same label. SizeOrNumber is a byte count for file kinds
        /// and a record count for cookies, URLs and passwords.
        /// </summary>
        private void disk_DiskPresenterUpdateEvent(DiskPresenterUpdateItem item, long SizeOrNumber)
        {

            // There is no default branch, so any item value not listed here is ignored and no
            // label changes.
            switch (item)
            {
                case DiskPresenterUpdateItem.TmpInternetFiles:
                case DiskPresenterUpdateItem.EndOfEmptyTmpInternetFiles:

                    // Skips the write once the main view or this label is being torn down, so a
                    // late update does not touch a control mid-dispose.
                    if (mainView != null && !mainView.Disposing && !labelTmpInternetFiles.Disposing)
                    {
                        // Byte counts go through SizeString with SizeEnum.BestFit, which picks the
                        // unit for display.
                        Common.UpdateString(labelTmpInternetFiles, FormattedString.SizeString(SizeOrNumber, SizeEnum.BestFit));
                    }
                    break;

                case DiskPresenterUpdateItem.TmpSystemFiles:
                case DiskPresenterUpdateItem.EndOfEmptyTmpSystemFiles:

                    // The same guard as the first kind, checked against this kind's own label.
                    if (mainView != null && !mainView.Disposing && !labelTmpSystemFiles.Disposing)
                    {
                        Common.UpdateString(labelTmpSystemFiles, FormattedString.SizeString(SizeOrNumber, SizeEnum.BestFit));
                    }
                    break;

                case DiskPresenterUpdateItem.InternetCookies:
                case DiskPresenterUpdateItem.EndOfEmptyInternetCookies:

                    if (mainView != null && !mainView.Disposing && !labelInternetCookies.Disposing)
                    {
                        // Count kinds show the raw number followed by the localized Record suffix,
                        // with no unit scaling.
                        Common.UpdateString(labelInternetCookies, SizeOrNumber.ToString() + stringsResources.Record);
                    }
                    break;

                case DiskPresenterUpdateItem.RecycleBinFiles:
                case DiskPresenterUpdateItem.EndOfEmptyRecycleBinFiles:

                    if (mainView != null && !mainView.Disposing && !labelRecycleBinFiles.Disposing)
                    {
                        Common.UpdateString(labelRecycleBinFiles, FormattedString.SizeString(SizeOrNumber, SizeEnum.BestFit));
                    }
                    break;

                case DiskPresenterUpdateItem.RecentlyAccessedURLs:
                case DiskPresenterUpdateItem.EndOfEmptyRecentlyAccessedURLs:

                    if (mainView != null && !mainView.Disposing && !labelRecentlyAccessedURLs.Disposing)
                    {
                        // For example, 12 records become "12" joined directly to the Record
                        // resource text. No separator is added here.
                        Common.UpdateString(labelRecentlyAccessedURLs, SizeOrNumber.ToString() + stringsResources.Record);
                    }
                    break;

                case DiskPresenterUpdateItem.SavedInternetPWDs:
                case DiskPresenterUpdateItem.EndOfEmptySavedInternetPWDs:
                    if (mainView != null && !mainView.Disposing && !labelSavedInternetPwds.Disposing)
                    {
                        Common.UpdateString(labelSavedInternetPwds, SizeOrNumber.ToString() + stringsResources.Record);
                    }
                    break;
            }

        }

        // empty selected disk usage file
        private void buttonClear_Click(object sender, EventArgs e)
        {
            // Disabled before clearing. Each un-check below raises checkBoxCheckedChanged, which
            // recomputes Enabled, so the button ends disabled once every box is cleared.
            this.buttonClear.Enabled = false;

            // Steps run in a fixed order and each runs only if its box is ticked. Every cleared
            // kind has its box un-ticked right after.
            if (this.checkBoxTmpInternetFiles.Checked)
            {
                // empty temporary internet files
                disk.EmptyTmpInternetFiles(true);

                // un-check checkbox
                this.checkBoxTmpInternetFiles.Checked = false;
            }

            // Between steps the button can turn on again. If the un-check raises CheckedChanged,
            // the handler recomputes from the boxes still ticked. With two boxes ticked, clearing
            // the first sets Enabled to true and clearing the second sets it to false.
            if (this.checkBoxTmpSystemFiles.Checked)
            {
                // empty temporary system files
                disk.EmptyTmpSystemFiles(true);

                // un-check checkbox
                this.checkBoxTmpSystemFiles.Checked = false;
            }

            if (this.checkBoxInternetCookies.Checked)
            {
                // empty internet cookies
                disk.EmptyInternetCookies(true);

                // un-check checkbox
                this.checkBoxInternetCookies.Checked = false;
            }

            // This step passes false, while the other five Empty calls pass true.
            if (this.checkBoxRecycleBinFiles.Checked)
            {
                // empty recycle bin files
                disk.EmptyRecycleBin(false);

                // un-check checkbox
                this.checkBoxRecycleBinFiles.Checked = false;
            }

            // Kinds not ticked are skipped entirely, so their boxes and labels stay as they were.
            if (this.checkBoxRecntlyAccessedURLs.Checked)
            {
                // empty recently accessed URLs
                disk.EmptyRecentlyAccessedURLs(true);

                // un-check checkbox
                this.checkBoxRecntlyAccessedURLs.Checked = false;
            }

            // The last step. Once it un-ticks, no box remains ticked, so the button stays disabled
            // after the click.
            if (this.checkBoxSavedInternetPwds.Checked)
            {
                // empty saved internet passwords
                disk.EmptySavedInternetPwds(true);

                // un-check checkbox
                this.checkBoxSavedInternetPwds.Checked = false;
            }
        }

        /// <summary>
        /// Shared handler for all six check boxes, wired up in InitializeComponent.
        /// </summary>
        private void checkBoxCheckedChanged(object sender, EventArgs e)
        {
            // Non-short-circuit OR over all six boxes. The button is enabled only while at least
            // one box is ticked.
            this.buttonClear.Enabled = this.checkBoxTmpInternetFiles.Checked |
                this.checkBoxTmpSystemFiles.Checked |
                this.checkBoxInternetCookies.Checked |
                this.checkBoxRecycleBinFiles.Checked |
                this.checkBoxRecntlyAccessedURLs.Checked |
                this.checkBoxSavedInternetPwds.Checked;
        }
    }

    // provide confirmation dialog for cleaning disk usage
    public class DiskDialog : DialogTemplate
    {
        /// <summary>
        /// Both controls are created in InitializeComponent. infoText backs the InfoText property.
        /// </summary>
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label infoText;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Message shown in the dialog body. It reads and writes the label text directly.
        /// </summary>
        public string InfoText
        {
            set
            {
                // The value is stored straight into the label with no checks, so the dialog text
                // changes immediately.
                infoText.Text = value;
            }

            get
            {
                return infoText.Text;
            }
        }

        /// <summary>
        /// The dialog builds its controls from the DialogTemplate base and adds an icon and a
        /// message label.
        /// </summary>
        public DiskDialog()
        {
            InitializeComponent();
            // The confirmation shows a single OK button, so the left button is hidden even though
            // InitializeComponent sets LeftButtonVisible to true.
            this.leftButton.Visible = false;

            // The same appearance check as DiskView, but only the message text is recolored here.
            if (UISetting.AppearanceChange == UISetting.ModelEnum.AlmostBlack)
            {
                infoText.ForeColor = Color.Black;
            }
        }

        #region Release resources if needed
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region
        /// <summary>
        /// Configures the template's two buttons, then adds the picture and message. Each
        /// SetChildIndex call moves a control to index 0 in turn, so infoText, moved last, ends at
        /// the front of the z-order and the left button ends behind the others.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiskDialog));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.infoText = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // leftButton
            // 
            this.leftButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(207)))), ((int)(((byte)(218)))));
            this.leftButton.Enabled = false;
            this.leftButton.Location = new System.Drawing.Point(219, 188);
            this.leftButton.Visible = false;
            // 
            // rightButton
            // 
            this.rightButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(194)))), ((int)(((byte)(207)))), ((int)(((byte)(218)))));
            this.rightButton.Location = new System.Drawing.Point(329, 188);
            this.rightButton.Text = "OK";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(32, 67);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(56, 56);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // infoText
            // 
            this.infoText.BackColor = System.Drawing.Color.Transparent;
            this.infoText.Font = new System.Drawing.Font("Arial", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.infoText.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(62)))), ((int)(((byte)(104)))));
            this.infoText.Location = new System.Drawing.Point(106, 90);
            this.infoText.Name = "infoText";
            this.infoText.Size = new System.Drawing.Size(286, 48);
            this.infoText.TabIndex = 4;
            // 
            // DiskDialog
            // 
            this.CaptionIcon = ((System.Drawing.Bitmap)(resources.GetObject("$this.CaptionIcon")));
            this.ClientSize = new System.Drawing.Size(446, 226);
            this.Controls.Add(this.infoText);
            this.Controls.Add(this.pictureBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.LeftButtonVisible = true;
            this.Name = "DiskDialog";
            this.RightButtonLabel = "OK";
            this.RightButtonVisible = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Memory Usage Check";
            this.rightButtonClickHandler += new System.EventHandler(this.DiskDialog_rightButtonClickHandler);
            this.Controls.SetChildIndex(this.leftButton, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.rightButton, 0);
            this.Controls.SetChildIndex(this.infoText, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// OK sets DialogResult before closing, so a caller of ShowDialog gets DialogResult.OK.
        /// </summary>
        private void DiskDialog_rightButtonClickHandler(object sender, EventArgs e)
        {
            // DialogResult is assigned before Close, so the result is already set when the form
            // closes.
            this.DialogResult = DialogResult.OK;
            Close();
        }
    }
}
