/*
 * A control that frees memory and cleans up disk space in one step and shows how much each step
 * released. Clicking Execute records a baseline of available physical memory and of three disk
 * sizes, then starts a memory release and three disk clean-ups on the memory and disk presenters.
 * The presenters' update events, serialised by a shared mutex, compare the new values with those
 * baselines and update the result labels. Once four completions have been counted, Execute is
 * enabled again. A second button toggles an advance-mode flag kept in the registry and raises an
 * event with the new value, and hiding the control resets the run.
 */
using System;
using System.Windows.Forms;
using Alririo.Empowering.Windows.Forms;
using ePerformance.Library;
using ePerformance.Presenter;
using System.Threading;
using System.Runtime.CompilerServices;
using ePerformance.View.Shared;
using ePerformance.View.Resources;
using System.ComponentModel;
namespace ePerformance.View
{

    /// <summary>
    /// ExpressView is UI component used to display all functions for "Express" mode
    /// </summary>
    [ToolboxItem(true)]
    public class ExpressView : Alririo.Empowering.Windows.Forms.UserControl
    {
        /// <summary>
        /// Backing delegate for AdvanceModeSwitchEvent; advanceModeSwitch invokes it with the new
        /// flag value after each toggle.
        /// </summary>
        private AdvanceModeSwitchEventHandler advanceModeSwitchHandler;

        /// <summary>
        /// AdvanceModeSwitchEventHandler name
        /// </summary>
        public event AdvanceModeSwitchEventHandler AdvanceModeSwitchEvent
        {
            // Synchronized makes the accessor lock on this instance, so two threads subscribing or
            // unsubscribing at once cannot lose a handler while the delegate is being combined.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                advanceModeSwitchHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                advanceModeSwitchHandler -= value;
            }
        }
        /// <summary>
        /// Registry value that persists the advance-mode flag between runs; the setter writes 1 or
        /// 0 here, and initExpress reads it back with a default of false.
        /// </summary>
        private readonly string advanceModeRegistry = "HKCU\\SOFTWARE\\Alririo\\Empowering Technology 2.5\\Framework\\Plugins\\ePerformance\\Configuration\\AdvanceMode";
        /// <summary>
        /// AdvanceMode has been enabled or not
        /// </summary>
        public bool AdvanceModeEnabled
        {
            get
            {
                return advanceModeEnabled;
            }
            set
            {
                advanceModeEnabled = value;
                // Each assignment writes through to the registry, even when the value is
                // unchanged.
                RegControl.RegSetValue(advanceModeRegistry, (advanceModeEnabled ? 1 : 0));
            }
        }
        /// <summary>
        /// ExpressView constructor
        /// </summary>
        public ExpressView()
        {
            InitializeComponent();
            initColorSkin();
            // Passing nulls makes initExpress create its own presenters.
            initExpress(null, null);
        }
        /// <summary>
        /// Construct ExpressView with specific components.
        /// </summary>
        /// <param name="memory">Examples:Instance.</param>
        /// <param name="disk">Examples:instance.</param>
        public ExpressView(MemoryPresenter memory, DiskPresenter disk)
        {
            InitializeComponent();
            initColorSkin();
            initExpress(memory, disk);
        }


        
        /// <summary>
        /// Only the AlmostBlack appearance changes anything here, replacing the label colours, the
        /// Execute images and the line colours that InitializeComponent set; any other appearance
        /// keeps the designer values. It must run after InitializeComponent because it uses those
        /// controls.
        /// </summary>
        private void initColorSkin()
        {
            if (UISetting.AppearanceChange == UISetting.ModelEnum.AlmostBlack)
            {
                label1.ForeColor = label2.ForeColor = label3.ForeColor = labelReleasedDisk.ForeColor = labelReleasedMem.ForeColor = System.Drawing.Color.Black;
                this.btnExecute.NormalImage = ViewRes.btnExecute_NormalImage_as;
                this.btnExecute.PressedImage = ViewRes.btnExecute_PressedImage_as;
                this.btnExecute.HoveredImage = ViewRes.btnExecute_HoveredImage_as;
                this.btnExecute.DisabledImage = ViewRes.btnExecute_DisabledImage_as;
                this.lineTop.BackColor = UISetting.UpperLine;
                this.lineBottom.BackColor = UISetting.BottomLine;
            }
        }


        /// <summary>
        /// Uses the given presenters or creates new ones when an argument is null, then subscribes
        /// this control's handlers to them. Dispose removes these same subscriptions.
        /// </summary>
        private void initExpress(MemoryPresenter memoryPresenter, DiskPresenter diskPresenter)
        {
            if (memoryPresenter == null)
                memory = new MemoryPresenter();
            else memory = memoryPresenter;
            memory.MemoryPresenterUpdateEvent += new MemoryPresenterUpdateEventHandler(memory_MemoryPresenterUpdateEvent);

            if (diskPresenter == null)
                disk = new DiskPresenter();
            else disk = diskPresenter;
            disk.DiskPresenterUpdateEvent += new DiskPresenterUpdateEventHandler(disk_DiskPresenterUpdateEvent);

            // Assigns the field, not the property, so loading the flag does not write it straight
            // back to the registry.
            advanceModeEnabled = RegControl.GetBoolRegistryConfig(advanceModeRegistry, false);

            // Resource strings follow the current thread's UI culture.
            stringsResources.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            // The button shows "Show" while advance mode is off and "Hide" while it is on;
            // advanceModeSwitch keeps the same mapping.
            if (!AdvanceModeEnabled)
            {
                Common.UpdateString(this.button1, stringsResources.Show);
            }
            else
            {
                Common.UpdateString(this.button1, stringsResources.Hide);
            }
        }

        /// <summary>
        /// Called by both update handlers while they hold displayMutex. A run is complete after one
        /// memory completion and three disk completions (1 + 3 = 4). The counters are then cleared
        /// for the next click, and Execute and the mode button's tab stop are restored.
        /// </summary>
        private void checkEnableExecuteButtonOrNot()
        {
            if (finishedUpdates.Equals(4))
            {
                freedMemory = currentFreedDiskSpace = 0;
                finishedUpdates = 0;
                Common.UpdateEnabled(btnExecute, true);
                Common.UpdateTabStop(button1, true);
            }
        }

        private void memory_MemoryPresenterUpdateEvent(object sender, MemoryPresenterUpdateItem item)
        {
            // Events are ignored until Execute sets displayResult, and again after the control is
            // hidden.
            if (displayResult)
            {
                switch (item)
                {
                    case MemoryPresenterUpdateItem.EndOfFreeMemory:
                        {
                          
                            displayMutex.WaitOne();
                            // Freed memory is the rise in available physical memory since the
                            // click. For example, a baseline of 1000 and a current value of 1300
                            // gives 300, while a current value of 900 gives -100, which is clamped
                            // to 0.
                            freedMemory = memory.AvailPhysicalMemory - previousAvailMemory;
                            if (freedMemory < 0)
                                freedMemory = 0;
                            Common.UpdateString(indicatorLabelReleasedMem, FormattedString.SizeString(freedMemory, SizeEnum.MB));
                            finishedUpdates++;
                            checkEnableExecuteButtonOrNot();
                            displayMutex.ReleaseMutex();
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// SizeOrNumber is treated as the size remaining after a clean-up. Each of the three end
        /// events adds its baseline minus that remainder, floored at 0, to the running total. For
        /// example, 500 before and 120 after adds 380.
        /// </summary>
        private void disk_DiskPresenterUpdateEvent(DiskPresenterUpdateItem item, long SizeOrNumber)
        {
            if (!this.Disposing && displayResult)
            {
                displayMutex.WaitOne();
                switch (item)
                {
                    case DiskPresenterUpdateItem.EndOfEmptyTmpInternetFiles:
                        {
                            currentFreedDiskSpace = currentFreedDiskSpace + ((previousTmpInternetFiles - SizeOrNumber > 0) ? previousTmpInternetFiles - SizeOrNumber : 0);
                            break;
                        }
                    case DiskPresenterUpdateItem.EndOfEmptyTmpSystemFiles:
                        {

                            currentFreedDiskSpace = currentFreedDiskSpace + ((previousTmpSystemFiles - SizeOrNumber > 0) ? previousTmpSystemFiles - SizeOrNumber : 0);
                            break;
                        }
                    case DiskPresenterUpdateItem.EndOfEmptyRecycleBinFiles:
                        {
                            currentFreedDiskSpace = currentFreedDiskSpace + ((previousRecycleBin - SizeOrNumber > 0) ? previousRecycleBin - SizeOrNumber : 0);
                            break;
                        }
                    default:
                        // Any other update item releases the mutex before leaving, so it is not
                        // left held, and it is not counted toward the four completions.
                        displayMutex.ReleaseMutex();
                        return;
                }

                Common.UpdateString(indicatorLabelReleasedDisk, FormattedString.SizeString(currentFreedDiskSpace, SizeEnum.MB));
                finishedUpdates++;
                checkEnableExecuteButtonOrNot();
                displayMutex.ReleaseMutex();
            }
        }
        MemoryPresenter memory;
        DiskPresenter disk;
        /// <summary>
        /// Shared by both update handlers, so that reading and updating the freed totals and
        /// finishedUpdates happen one handler at a time.
        /// </summary>
        Mutex displayMutex = new Mutex(false);
        private bool advanceModeEnabled;
        /// <summary>
        /// True only between an Execute click and the control being hidden; the update handlers
        /// check it before doing anything.
        /// </summary>
        private bool displayResult = false;
        /// <summary>
        /// Baselines captured on each Execute click and compared against as the completion events
        /// arrive.
        /// </summary>
        private long previousAvailMemory = 0;
        private long freedMemory = 0;
        private long previousTmpInternetFiles = 0;
        private long previousTmpSystemFiles = 0;
        private long previousRecycleBin = 0;

        private long currentFreedDiskSpace = 0;

        /// <summary>
        /// Number of completion events counted in the current run; checkEnableExecuteButtonOrNot
        /// resets it to 0 when it reaches 4.
        /// </summary>
        private int finishedUpdates = 0;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelReleasedMem;
        private System.Windows.Forms.Label labelReleasedDisk;
        private Alririo.Empowering.Windows.Forms.ImageButton btnExecute;
        private Alririo.Empowering.Windows.Forms.ValueLabel indicatorLabelReleasedMem;
        private Alririo.Empowering.Windows.Forms.ValueLabel indicatorLabelReleasedDisk;
        private System.Windows.Forms.Panel lineBottom;
        private System.Windows.Forms.Panel lineTop;
        private Alririo.Empowering.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private Alririo.Empowering.Windows.Forms.Button button1;

        /// <summary>
        /// Besides disposing the components, this unsubscribes from the presenters, which may have
        /// been passed in and outlive this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            if (disposing)
            {
                memory.MemoryPresenterUpdateEvent -= new MemoryPresenterUpdateEventHandler(memory_MemoryPresenterUpdateEvent);
                disk.DiskPresenterUpdateEvent -= new DiskPresenterUpdateEventHandler(disk_DiskPresenterUpdateEvent);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout from the resource file; the colours and images set here are the
        /// defaults that initColorSkin may replace.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExpressView));
            this.label1 = new System.Windows.Forms.Label();
            this.btnExecute = new Alririo.Empowering.Windows.Forms.ImageButton();
            this.labelReleasedMem = new System.Windows.Forms.Label();
            this.labelReleasedDisk = new System.Windows.Forms.Label();
            this.indicatorLabelReleasedMem = new Alririo.Empowering.Windows.Forms.ValueLabel();
            this.indicatorLabelReleasedDisk = new Alririo.Empowering.Windows.Forms.ValueLabel();
            this.lineBottom = new System.Windows.Forms.Panel();
            this.lineTop = new System.Windows.Forms.Panel();
            this.label3 = new Alririo.Empowering.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.button1 = new Alririo.Empowering.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.FromArgb(3, 62, 104);
            this.label1.Name = "label1";
            // 
            // btnExecute
            // 
            this.btnExecute.AccessibleDescription = null;
            this.btnExecute.AccessibleName = null;
            resources.ApplyResources(this.btnExecute, "btnExecute");
            this.btnExecute.BackColor = System.Drawing.Color.Transparent;
            this.btnExecute.BackgroundImage = null;
            this.btnExecute.DisabledImage = ((System.Drawing.Bitmap)(resources.GetObject("btnExecute.DisabledImage")));
            this.btnExecute.HoveredImage = ((System.Drawing.Bitmap)(resources.GetObject("btnExecute.HoveredImage")));
            this.btnExecute.Name = "btnExecute";
            this.btnExecute.NormalImage = ((System.Drawing.Bitmap)(resources.GetObject("btnExecute.NormalImage")));
            this.btnExecute.PressedImage = ((System.Drawing.Bitmap)(resources.GetObject("btnExecute.PressedImage")));
            this.btnExecute.Strechable = false;
            this.btnExecute.TextVisiable = false;
            this.btnExecute.UseVisualStyleBackColor = false;
            this.btnExecute.Click += new System.EventHandler(this.btnExecute_Click);
            // 
            // labelReleasedMem
            // 
            this.labelReleasedMem.AccessibleDescription = null;
            this.labelReleasedMem.AccessibleName = null;
            resources.ApplyResources(this.labelReleasedMem, "labelReleasedMem");
            this.labelReleasedMem.BackColor = System.Drawing.Color.Transparent;
            this.labelReleasedMem.ForeColor = System.Drawing.Color.FromArgb(3, 62, 104);
            this.labelReleasedMem.Name = "labelReleasedMem";
            // 
            // labelReleasedDisk
            // 
            this.labelReleasedDisk.AccessibleDescription = null;
            this.labelReleasedDisk.AccessibleName = null;
            resources.ApplyResources(this.labelReleasedDisk, "labelReleasedDisk");
            this.labelReleasedDisk.BackColor = System.Drawing.Color.Transparent;
            this.labelReleasedDisk.ForeColor = System.Drawing.Color.FromArgb(3, 62, 104);
            this.labelReleasedDisk.Name = "labelReleasedDisk";
            // 
            // indicatorLabelReleasedMem
            // 
            this.indicatorLabelReleasedMem.AccessibleDescription = null;
            this.indicatorLabelReleasedMem.AccessibleName = null;
            resources.ApplyResources(this.indicatorLabelReleasedMem, "indicatorLabelReleasedMem");
            this.indicatorLabelReleasedMem.BackColor = System.Drawing.Color.FromArgb(194, 207, 218);
            this.indicatorLabelReleasedMem.ForeColor = System.Drawing.Color.White;
            this.indicatorLabelReleasedMem.Name = "indicatorLabelReleasedMem";
            // 
            // indicatorLabelReleasedDisk
            // 
            this.indicatorLabelReleasedDisk.AccessibleDescription = null;
            this.indicatorLabelReleasedDisk.AccessibleName = null;
            resources.ApplyResources(this.indicatorLabelReleasedDisk, "indicatorLabelReleasedDisk");
            this.indicatorLabelReleasedDisk.BackColor = System.Drawing.Color.FromArgb(194, 207, 218);
            this.indicatorLabelReleasedDisk.ForeColor = System.Drawing.Color.White;
            this.indicatorLabelReleasedDisk.Name = "indicatorLabelReleasedDisk";
            // 
            // lineBottom
            // 
            this.lineBottom.AccessibleDescription = null;
            this.lineBottom.AccessibleName = null;
            resources.ApplyResources(this.lineBottom, "lineBottom");
            this.lineBottom.BackColor = System.Drawing.Color.FromArgb(241, 236, 240);
            this.lineBottom.BackgroundImage = null;
            this.lineBottom.Font = null;
            this.lineBottom.Name = "lineBottom";
            // 
            // lineTop
            // 
            this.lineTop.AccessibleDescription = null;
            this.lineTop.AccessibleName = null;
            resources.ApplyResources(this.lineTop, "lineTop");
            this.lineTop.BackColor = System.Drawing.Color.FromArgb(80, 108, 124);
            this.lineTop.BackgroundImage = null;
            this.lineTop.Font = null;
            this.lineTop.Name = "lineTop";
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.DrawLine = false;
            this.label3.ForeColor = System.Drawing.Color.FromArgb(3, 62, 104);
            this.label3.Image = null;
            this.label3.Image2 = null;
            this.label3.ImageCount = 0;
            this.label3.Name = "label3";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.ForeColor = System.Drawing.Color.FromArgb(3, 62, 104);
            this.label2.Name = "label2";
            // 
            // button1
            // 
            this.button1.AccessibleDescription = null;
            this.button1.AccessibleName = null;
            resources.ApplyResources(this.button1, "button1");
            this.button1.AutoResizeWithText = true;
            this.button1.BackColor = System.Drawing.Color.FromArgb(194, 207, 218);
            this.button1.BackgroundImage = null;
            this.button1.ButtonIcon = null;
            this.button1.DisableTextColor = System.Drawing.Color.FromArgb(231, 242, 247);
            this.button1.ForeColor = System.Drawing.Color.White;
            this.button1.Name = "button1";
            this.button1.TextRendering = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.advanceModeSwitch);
            // 
            // ExpressView
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lineBottom);
            this.Controls.Add(this.lineTop);
            this.Controls.Add(this.indicatorLabelReleasedDisk);
            this.Controls.Add(this.indicatorLabelReleasedMem);
            this.Controls.Add(this.labelReleasedDisk);
            this.Controls.Add(this.labelReleasedMem);
            this.Controls.Add(this.btnExecute);
            this.Controls.Add(this.label1);
            this.Font = null;
            this.Name = "ExpressView";
            this.VisibleChanged += new System.EventHandler(this.ExpressView_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Disables Execute and removes the mode button's tab stop until the run's four completions
        /// arrive.
        /// </summary>
        private void btnExecute_Click(object sender, EventArgs e)
        {
            if (!this.Disposing)
            {
                Common.UpdateTabStop(this.button1, false);
                Common.UpdateEnabled(btnExecute, false);
                // Set before any operation starts, so completion events raised during the calls
                // below are not dropped.
                displayResult = true;
                // All baselines are read before any clean-up begins; reading them afterwards would
                // measure against already-reduced values and report nothing freed.
                previousAvailMemory = memory.AvailPhysicalMemory;
                freedMemory = 0;

                previousTmpInternetFiles = disk.TmpInternetFilesSize;
                previousTmpSystemFiles = disk.TmpSystemFilesSize;
                previousRecycleBin = disk.RecycleBinSize;

                currentFreedDiskSpace = 0;

                labelReleasedMem.Visible = labelReleasedDisk.Visible = true;
                indicatorLabelReleasedMem.Visible = indicatorLabelReleasedDisk.Visible = true;
                // Resets both result labels to zero so that figures from an earlier run are not
                // shown.
                Common.UpdateString(indicatorLabelReleasedMem, FormattedString.SizeString(0, SizeEnum.MB));
                Common.UpdateString(indicatorLabelReleasedDisk, FormattedString.SizeString(0, SizeEnum.MB));

                // The memory release is started first, followed by the three disk clean-ups; each
                // reports its completion through the presenter events handled above.
                memory.FreeMemory(false);
                disk.EmptyTmpInternetFiles(false);
                disk.EmptyTmpSystemFiles(false);
                disk.EmptyRecycleBin(false);
            }
        }

        private void ExpressView_VisibleChanged(object sender, EventArgs e)
        {
            // Hiding the control clears the result display and all baselines and ends the run, so
            // Execute comes back. Updates that arrive after this are ignored until Execute is
            // clicked again.
            if (!this.Visible)
            {
                labelReleasedMem.Visible = labelReleasedDisk.Visible = false;
                indicatorLabelReleasedMem.Visible = indicatorLabelReleasedDisk.Visible = false;
                displayResult = false;
                previousAvailMemory = 0;
                freedMemory = 0;

                previousTmpInternetFiles = 0;
                previousTmpSystemFiles = 0;
                previousRecycleBin = 0;

                currentFreedDiskSpace = 0;
                // Clearing the count here stops completions from an abandoned run from being added
                // to the next run's total of four.
                finishedUpdates = 0;
                Common.UpdateEnabled(btnExecute, true);
                Common.UpdateTabStop(button1, true);
            }
        }

        /// <summary>
        /// Toggles advance mode through the property, which stores the new value in the registry.
        /// It then updates the button text and notifies subscribers with the new value.
        /// </summary>
        private void advanceModeSwitch(object sender, EventArgs e)
        {
            if (!this.Disposing)
            {
                if (AdvanceModeEnabled)
                {
                    AdvanceModeEnabled = false;
                    Common.UpdateString(this.button1, stringsResources.Show);
                }
                else
                {
                    AdvanceModeEnabled = true;
                    Common.UpdateString(this.button1, stringsResources.Hide);
                }
                // The null check skips the call when no handler is subscribed.
                if (this.advanceModeSwitchHandler != null)
                    this.advanceModeSwitchHandler(this, this.AdvanceModeEnabled);
            }
        }
    }
}
