/*
 * Shows physical memory use in a control backed by a MemoryPresenter, with two toggles and two
 * buttons. The constructors build the controls, apply the color scheme, then attach a presenter
 * and subscribe to its update event. A usage-change event computes the used amount and a
 * percentage, then hands both to updaterProc on the UI thread to refresh the labels and progress
 * bar. State-change events copy the presenter's flags into the checkboxes, and checkbox changes
 * write back through one shared handler. Dispose removes the subscription so the presenter stops
 * calling into the control.
 */
namespace ePerformance.View
{
    using Alririo.Empowering.Windows.Forms;
    using ePerformance.Library;
    using ePerformance.Presenter;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Text;
    using System.Windows.Forms;

    /// <summary>
    /// The presenter may outlive this control, so the subscription made in initMemory is removed in
    /// Dispose.
    /// </summary>
    public class MemoryView : Alririo.Empowering.Windows.Forms.UserControl
    {
        /// <summary>
        /// The signature matches updaterProc so Invoke can pass the two computed values across
        /// threads as an object array.
        /// </summary>
        private delegate void updaterDelegate(long usedMem, int usedPercent);
        private IContainer components;
        private System.Windows.Forms.Panel lineBottom;
        private System.Windows.Forms.Panel lineTop;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private Alririo.Empowering.Windows.Forms.Label lblTitle1;
        private Alririo.Empowering.Windows.Forms.Label lbl1;
        private Alririo.Empowering.Windows.Forms.Button btnOptimize;
        private Alririo.Empowering.Windows.Forms.Label lblTitle2;
        private Alririo.Empowering.Windows.Forms.Label lbl2;
        private Alririo.Empowering.Windows.Forms.CheckBox chkOpt;
        private Alririo.Empowering.Windows.Forms.Label lbl3;
        private Alririo.Empowering.Windows.Forms.Button btnCheck;
        private Alririo.Empowering.Windows.Forms.CheckBox chkInform;
        private Alririo.Empowering.Windows.Forms.ProgressBar pgbMemory;
        private Alririo.Empowering.Windows.Forms.ValueLabel lblUsed;
        private Alririo.Empowering.Windows.Forms.ValueLabel lblFree;
        /// <summary>
        /// Set by both constructors before anything else reads it. All shown values and flags come
        /// from here.
        /// </summary>
        private MemoryPresenter memory;
        private updaterDelegate updater;
        /// <summary>
        /// Slot 0 holds a boxed long and slot 1 a boxed int. updaterProc unboxes them by exact
        /// type, so storing other numeric types would throw InvalidCastException.
        /// </summary>
        private object[] updaterArgs = new object[2];

        /// <summary>
        /// Removing the handler is what stops a presenter that outlives this control from raising
        /// events into it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            if (disposing)
            {
                // memory is assigned in every constructor path, so it is non-null here.
                this.memory.MemoryPresenterUpdateEvent -= new MemoryPresenterUpdateEventHandler(this.memory_MemoryPresenterUpdateEvent);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Position, size and text come from the resource file, matched by each control's name
        /// through ApplyResources. The colors set here are defaults that initColorSkin may replace.
        /// Layout is suspended while controls are added, and both checkboxes are wired to the same
        /// checkedChanged handler.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MemoryView));
            this.lineBottom = new System.Windows.Forms.Panel();
            this.lineTop = new System.Windows.Forms.Panel();
            this.lblTitle1 = new Alririo.Empowering.Windows.Forms.Label();
            this.lbl1 = new Alririo.Empowering.Windows.Forms.Label();
            this.pgbMemory = new Alririo.Empowering.Windows.Forms.ProgressBar();
            this.btnOptimize = new Alririo.Empowering.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblTitle2 = new Alririo.Empowering.Windows.Forms.Label();
            this.lbl2 = new Alririo.Empowering.Windows.Forms.Label();
            this.chkOpt = new Alririo.Empowering.Windows.Forms.CheckBox();
            this.lbl3 = new Alririo.Empowering.Windows.Forms.Label();
            this.btnCheck = new Alririo.Empowering.Windows.Forms.Button();
            this.chkInform = new Alririo.Empowering.Windows.Forms.CheckBox();
            this.lblUsed = new Alririo.Empowering.Windows.Forms.ValueLabel();
            this.lblFree = new Alririo.Empowering.Windows.Forms.ValueLabel();
            base.SuspendLayout();
            this.lineBottom.BackColor = Color.FromArgb(0xf1, 0xec, 240);
            resources.ApplyResources(this.lineBottom, "lineBottom");
            this.lineBottom.Name = "lineBottom";
            this.lineTop.BackColor = Color.FromArgb(80, 0x6c, 0x7c);
            resources.ApplyResources(this.lineTop, "lineTop");
            this.lineTop.Name = "lineTop";
            this.lblTitle1.BackColor = Color.Transparent;
            this.lblTitle1.DrawLine = false;
            resources.ApplyResources(this.lblTitle1, "lblTitle1");
            this.lblTitle1.ForeColor = Color.FromArgb(3, 0x3e, 0x68);
            this.lblTitle1.Image = null;
            this.lblTitle1.Image2 = null;
            this.lblTitle1.ImageCount = 0;
            this.lblTitle1.Name = "lblTitle1";
            this.lbl1.BackColor = Color.Transparent;
            this.lbl1.DrawLine = false;
            resources.ApplyResources(this.lbl1, "lbl1");
            this.lbl1.ForeColor = Color.FromArgb(3, 0x3e, 0x68);
            this.lbl1.Image = null;
            this.lbl1.Image2 = null;
            this.lbl1.ImageCount = 0;
            this.lbl1.Name = "lbl1";
            resources.ApplyResources(this.pgbMemory, "pgbMemory");
            this.pgbMemory.Maximum = 100;
            this.pgbMemory.Name = "pgbMemory";
            this.pgbMemory.Percentage = 0;
            this.pgbMemory.Step = 1;
            this.pgbMemory.Value = 0;
            this.btnOptimize.AutoResizeWithText = false;
            this.btnOptimize.BackColor = Color.FromArgb(0xc2, 0xcf, 0xda);
            this.btnOptimize.ButtonIcon = null;
            this.btnOptimize.DisableTextColor = Color.FromArgb(0xe7, 0xf2, 0xf7);
            resources.ApplyResources(this.btnOptimize, "btnOptimize");
            this.btnOptimize.ForeColor = Color.White;
            this.btnOptimize.Name = "btnOptimize";
            this.btnOptimize.TextRendering = TextRenderingHint.SystemDefault;
            this.btnOptimize.UseVisualStyleBackColor = false;
            this.btnOptimize.Click += new EventHandler(this.btnOptimize_Click);
            this.panel1.BackColor = Color.FromArgb(0xf1, 0xec, 240);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            this.panel2.BackColor = Color.FromArgb(80, 0x6c, 0x7c);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            this.lblTitle2.BackColor = Color.Transparent;
            this.lblTitle2.DrawLine = false;
            resources.ApplyResources(this.lblTitle2, "lblTitle2");
            this.lblTitle2.ForeColor = Color.FromArgb(3, 0x3e, 0x68);
            this.lblTitle2.Image = null;
            this.lblTitle2.Image2 = null;
            this.lblTitle2.ImageCount = 0;
            this.lblTitle2.Name = "lblTitle2";
            this.lbl2.BackColor = Color.Transparent;
            this.lbl2.DrawLine = false;
            resources.ApplyResources(this.lbl2, "lbl2");
            this.lbl2.ForeColor = Color.FromArgb(3, 0x3e, 0x68);
            this.lbl2.Image = null;
            this.lbl2.Image2 = null;
            this.lbl2.ImageCount = 0;
            this.lbl2.Name = "lbl2";
            this.chkOpt.AutoResize = false;
            this.chkOpt.BackColor = Color.Transparent;
            resources.ApplyResources(this.chkOpt, "chkOpt");
            this.chkOpt.ForeColor = Color.FromArgb(3, 0x3e, 0x68);
            this.chkOpt.Name = "chkOpt";
            this.chkOpt.UseVisualStyleBackColor = false;
            this.chkOpt.CheckedChanged += new EventHandler(this.checkedChanged);
            this.lbl3.BackColor = Color.Transparent;
            this.lbl3.DrawLine = false;
            resources.ApplyResources(this.lbl3, "lbl3");
            this.lbl3.ForeColor = Color.FromArgb(3, 0x3e, 0x68);
            this.lbl3.Image = null;
            this.lbl3.Image2 = null;
            this.lbl3.ImageCount = 0;
            this.lbl3.Name = "lbl3";
            this.btnCheck.AutoResizeWithText = false;
            this.btnCheck.BackColor = Color.FromArgb(0xc2, 0xcf, 0xda);
            this.btnCheck.ButtonIcon = null;
            this.btnCheck.DisableTextColor = Color.FromArgb(0xe7, 0xf2, 0xf7);
            resources.ApplyResources(this.btnCheck, "btnCheck");
            this.btnCheck.ForeColor = Color.White;
            this.btnCheck.Name = "btnCheck";
            this.btnCheck.TextRendering = TextRenderingHint.SystemDefault;
            this.btnCheck.UseVisualStyleBackColor = false;
            this.btnCheck.Click += new EventHandler(this.btnCheck_Click);
            this.chkInform.AutoResize = false;
            this.chkInform.BackColor = Color.Transparent;
            resources.ApplyResources(this.chkInform, "chkInform");
            this.chkInform.ForeColor = Color.FromArgb(3, 0x3e, 0x68);
            this.chkInform.Name = "chkInform";
            this.chkInform.UseVisualStyleBackColor = false;
            this.chkInform.CheckedChanged += new EventHandler(this.checkedChanged);
            this.lblUsed.BackColor = Color.Transparent;
            resources.ApplyResources(this.lblUsed, "lblUsed");
            this.lblUsed.ForeColor = Color.White;
            this.lblUsed.Name = "lblUsed";
            this.lblFree.BackColor = Color.Transparent;
            resources.ApplyResources(this.lblFree, "lblFree");
            this.lblFree.ForeColor = Color.White;
            this.lblFree.Name = "lblFree";
            base.Controls.Add(this.lblFree);
            base.Controls.Add(this.lblUsed);
            base.Controls.Add(this.chkInform);
            base.Controls.Add(this.btnCheck);
            base.Controls.Add(this.lbl3);
            base.Controls.Add(this.chkOpt);
            base.Controls.Add(this.lbl2);
            base.Controls.Add(this.panel1);
            base.Controls.Add(this.panel2);
            base.Controls.Add(this.btnOptimize);
            base.Controls.Add(this.pgbMemory);
            base.Controls.Add(this.lbl1);
            base.Controls.Add(this.lineBottom);
            base.Controls.Add(this.lineTop);
            base.Controls.Add(this.lblTitle1);
            base.Controls.Add(this.lblTitle2);
            base.Name = "MemoryView";
            resources.ApplyResources(this, "$this");
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Passing null makes initMemory create a private presenter.
        /// </summary>
        public MemoryView()
        {
            this.InitializeComponent();
            this.initColorSkin();
            this.initMemory(null);
        }

        /// <summary>
        /// A supplied presenter can be shared by several views. Each view subscribes on its own,
        /// and a null argument behaves like the parameterless constructor.
        /// </summary>
        public MemoryView(MemoryPresenter memory)
        {
            this.InitializeComponent();
            this.initColorSkin();
            this.initMemory(memory);
        }

        /// <summary>
        /// Must run after InitializeComponent because it overwrites the colors set there. Only the
        /// AlmostBlack scheme changes anything; any other scheme keeps the default colors.
        /// </summary>
        private void initColorSkin()
        {
            if (UISetting.AppearanceChange == UISetting.ModelEnum.AlmostBlack)
            {
                this.lblTitle1.ForeColor = this.lblTitle2.ForeColor = this.lbl1.ForeColor = this.lbl2.ForeColor = this.lbl3.ForeColor = this.chkOpt.ForeColor = this.chkInform.ForeColor = Color.Black;
                this.lineTop.BackColor = this.panel2.BackColor = UISetting.UpperLine;
                this.lineBottom.BackColor = this.panel1.BackColor = UISetting.BottomLine;
            }
        }

        private void initMemory(MemoryPresenter memoryPresenter)
        {
            if (memoryPresenter == null)
            {
                // With no presenter supplied, the view owns a fresh presenter, so two views
                // created this way never share state.
                this.memory = new MemoryPresenter();
            }
            else
            {
                this.memory = memoryPresenter;
            }
            // Subscribe before reading the flags so that changes made after this point reach the
            // view.
            this.memory.MemoryPresenterUpdateEvent += new MemoryPresenterUpdateEventHandler(this.memory_MemoryPresenterUpdateEvent);
            this.updater = new updaterDelegate(this.updaterProc);
            // Setting Checked here raises checkedChanged, which writes the same value back to the
            // presenter.
            this.chkOpt.Checked = this.memory.AutoMemOptEanbled;
            this.chkInform.Checked = this.memory.AutoInformEnabled;
        }

        /// <summary>
        /// usedMem is in the presenter's units and is shown in MB through SizeString.
        /// </summary>
        private void updaterProc(long usedMem, int usedPercent)
        {
            // Invoke can arrive while the control is being torn down, and writing to disposed
            // labels would fail.
            if (!base.Disposing)
            {
                this.lblUsed.Text = string.Format("{0} ({1}%)", FormattedString.SizeString(usedMem, SizeEnum.MB), usedPercent);
                // Free is derived as total minus used, so the two percentages always add up to
                // 100.
                this.lblFree.Text = string.Format("{0} ({1}%)", FormattedString.SizeString(this.memory.TotalPhysicalMemory - usedMem, SizeEnum.MB), 100 - usedPercent);
                // The bar's Maximum is 100, so the percentage maps directly onto its Value.
                this.pgbMemory.Value = usedPercent;
            }
        }

        private void memory_MemoryPresenterUpdateEvent(object sender, MemoryPresenterUpdateItem item)
        {
            switch (item)
            {
                case MemoryPresenterUpdateItem.MemoryUsageChange:
                    // Used is derived as total minus available. For example, 8192 MB total and
                    // 2048 MB available gives 6144 MB used.
                    this.updaterArgs[0] = this.memory.TotalPhysicalMemory - this.memory.AvailPhysicalMemory;
                    // Multiplying before dividing keeps integer precision, so 6144 * 100 / 8192
                    // gives 75. A total of zero throws DivideByZeroException. The shared args
                    // array is rewritten on every event, so concurrent events could overwrite each
                    // other's values.
                    this.updaterArgs[1] = (int) ((((long) this.updaterArgs[0]) * 100L) / this.memory.TotalPhysicalMemory);
                    // When the event is already on the UI thread, updaterProc is called directly
                    // with the same unboxed values.
                    if (base.InvokeRequired)
                    {
                        // Presenter events may arrive on a worker thread. The labels and bar must
                        // be updated on the UI thread.
                        base.Invoke(this.updater, this.updaterArgs);
                    }
                    else
                    {
                        this.updaterProc((long) this.updaterArgs[0], (int) this.updaterArgs[1]);
                    }
                    break;

                case MemoryPresenterUpdateItem.AutoMemOptStateChange:
                    // Comparing first avoids raising CheckedChanged, which would otherwise write
                    // the same value back to the presenter and could loop.
                    if (this.chkOpt.Checked != this.memory.AutoMemOptEanbled)
                    {
                        this.chkOpt.Checked = this.memory.AutoMemOptEanbled;
                    }
                    break;

                case MemoryPresenterUpdateItem.AutoInformStateChange:
                    // The same guard as above keeps CheckedChanged from writing an unchanged value
                    // back to the presenter.
                    if (this.chkInform.Checked != this.memory.AutoInformEnabled)
                    {
                        this.chkInform.Checked = this.memory.AutoInformEnabled;
                    }
                    break;

                // Other update kinds need no change in this view.
                default:
                    break;
            }
        }

        /// <summary>
        /// Frees memory on request. The gauge changes only when the presenter later raises a
        /// usage-change event.
        /// </summary>
        private void btnOptimize_Click(object sender, EventArgs e)
        {
            // The argument's meaning is defined by MemoryPresenter.
            this.memory.FreeMemory(true);
        }

        private void btnCheck_Click(object sender, EventArgs e)
        {
            // The dialog reuses the section title as its caption and is shown modally over this
            // control.
            DiskDialog dialog = new DiskDialog();
            dialog.CaptionText = this.lblTitle2.Text;
            // The presenter decides between the two messages. This view only picks the matching
            // resource string.
            if (this.memory.MemoryUpgradRecommendation)
            {
                dialog.InfoText = ePerformance.View.Resources.stringsResources.NeedMemoryUpgrade;
            }
            else
            {
                dialog.InfoText = ePerformance.View.Resources.stringsResources.NoNeedMemoryUpgrade;
            }
            dialog.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is released
            // explicitly.
            dialog.Dispose();
        }

        /// <summary>
        /// Both checkboxes share this handler, so the sender is matched against each field to pick
        /// the presenter flag to update.
        /// </summary>
        private void checkedChanged(object sender, EventArgs e)
        {
            // The as cast gives null for any sender that is not this library's CheckBox, and the
            // handler then does nothing.
            Alririo.Empowering.Windows.Forms.CheckBox box = sender as Alririo.Empowering.Windows.Forms.CheckBox;
            if (box != null)
            {
                // Equals is not overridden in the shown code, so it compares references and
                // matches only the field's own instance.
                if (box.Equals(this.chkOpt))
                {
                    this.memory.AutoMemOptEanbled = box.Checked;
                }
                else if (box.Equals(this.chkInform))
                {
                    this.memory.AutoInformEnabled = box.Checked;
                }
            }
        }
    }
}
