/*
 * A small topmost widget that frees memory and cleans disk areas on request, then reports how much
 * was released. Clicking the optimize button snapshots available physical memory and three disk
 * sizes from the presenters, runs one memory step and three disk cleanups, and shows the positive
 * differences in four labels built in code that take the introduction label's place. Hiding the
 * widget puts the introduction back and zeroes every snapshot. Dragging the icon moves the window,
 * while a click without movement posts a message to another window found by its title; the drag
 * state shared by the mouse handlers is read and written only while holding dragMutex.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Threading;
using ePerformance.Presenter;
using ePerformance.View.Shared;
using ePerformance.Widget.Resources;
using ePerformance.Library;	// FormattedString

namespace ePerformance.Widget
{
    public partial class ePerformanceWidget : Alririo.Empowering.Windows.Forms.BaseWidget
    {
        /// <summary>
        /// Extra height added only by the two-argument constructor, after initWidget has run.
        /// </summary>
        private readonly int heightOffset = 10;

        /// <summary>
        /// LCID for Traditional Chinese (Taiwan); compared with uiCultureID so that labels in this
        /// culture always get the extra offset width.
        /// </summary>
        private const int zh_TW = 1028;
        private const int ja_JP = 1041;
        /// <summary>
        /// Extra pixels added to a released-size label's measured text width in the VisibleChanged
        /// handlers.
        /// </summary>
        private const int offset = 20;

        /// <summary>
        /// Read once by a field initializer when the widget is built, so a later change to the
        /// thread's UI culture does not affect label sizing.
        /// </summary>
        private int uiCultureID = System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;

        private const int WM_USER = 0x400; //WM_USER=1024

        /// <summary>
        /// Message posted by callAP with wParam 5000 and lParam 0.
        /// </summary>
        private const int WM_ETFLAUNCH = 0x0903;

        /// <summary>
        /// Called with a null class name, so the window is matched by its title alone.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Posts the message to the target window's queue and returns without waiting for it to be
        /// handled.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Guards doDrag, noMove and previousLocation, which are shared by all the icon's mouse
        /// handlers and callAP.
        /// </summary>
        private Mutex dragMutex = new Mutex();
        private bool doDrag = false;
        /// <summary>
        /// Stays true until a MouseMove actually shifts the window; callAP treats false as the end
        /// of a drag and launches nothing.
        /// </summary>
        private bool noMove = true;
        private Point previousLocation = Point.Empty;

        /// <summary>
        /// Either supplied by the caller or created by initWidget; expressOpt reads sizes from
        /// these before and after cleaning.
        /// </summary>
        private MemoryPresenter memory;
        private DiskPresenter disk;

        /// <summary>
        /// The four released-size labels are built in initWidget rather than in the designer and
        /// start hidden.
        /// </summary>
        private Label labelReleasedMem = new Label();
        private Label labelReleasedDisk = new Label();
        private Label releasedMemSize = new Label();
        private Label releasedDiskSize = new Label();

        // For showing the released(freed) size
        private long previousAvailMemory;
        /// <summary>
        /// Rise in available physical memory over one expressOpt run, clamped at zero.
        /// </summary>
        private long freedMemory;

        /// <summary>
        /// Sizes recorded at the start of expressOpt; currentFreedDiskSpace sums only the parts
        /// that shrank.
        /// </summary>
        private long previousTmpInternetFiles;
        private long previousTmpSystemFiles;
        private long previousRecycleBin;
        private long currentFreedDiskSpace;

        /// <summary>
        /// Used by Main; initWidget gets nulls, so the widget creates its own presenters and keeps
        /// the designer height.
        /// </summary>
        public ePerformanceWidget()
        {
            InitializeComponent();

            this.initWidget(null, null); // create presenters's objects inside the widget, without passing them from outside...
        }

        /// <summary>
        /// Shares the given presenters with the caller instead of creating new ones, and grows the
        /// window by heightOffset.
        /// </summary>
        public ePerformanceWidget(MemoryPresenter memory, DiskPresenter disk)
        {
            // InitializeComponent must be called first.
            InitializeComponent();

            this.initWidget(memory, disk);

            this.Height += heightOffset;
        }

        /// <summary>
        /// Must run after InitializeComponent, because it reads the designer's BG, label and base
        /// buttonClose and places new labels beside them.
        /// </summary>
        private void initWidget(MemoryPresenter memoryPresenter, DiskPresenter diskPresenter)
        {
            // A null argument is replaced by a new presenter, so memory and disk are never null
            // after this method.
            if (memoryPresenter == null)
                this.memory = new MemoryPresenter();
            else
                this.memory = memoryPresenter; // Presenters's reference

            if (diskPresenter == null)
                this.disk = new DiskPresenter();
            else
                this.disk = diskPresenter; // Presenters's reference

            // Begin : Multilang Text
            stringsResources.Culture = Thread.CurrentThread.CurrentUICulture;
            // End

            this.labelReleasedMem.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.labelReleasedMem.ForeColor = System.Drawing.Color.White;
            // Same spot as the introduction label, so the released-memory text replaces it when
            // the two swap visibility.
            this.labelReleasedMem.Location = new System.Drawing.Point(98, 39);
            this.labelReleasedMem.Name = "labelReleasedMem";
            this.labelReleasedMem.AutoSize = true;
            this.labelReleasedMem.Text = stringsResources.ReleasedMem;
            this.labelReleasedMem.TabIndex = 4;
            this.labelReleasedMem.Visible = false;
            this.labelReleasedMem.VisibleChanged += new EventHandler(labelReleasedMem_VisibleChanged);

            this.releasedMemSize.Font = new Font("Arial", 12F, FontStyle.Bold, GraphicsUnit.Pixel);
            this.releasedMemSize.ForeColor = System.Drawing.Color.White;
            // Placed at the right edge of its caption label; this width is provisional, since the
            // VisibleChanged handler later measures the caption's text and moves this label again.
            this.releasedMemSize.Location = new System.Drawing.Point(this.labelReleasedMem.Location.X + this.labelReleasedMem.Width, this.labelReleasedMem.Location.Y);
            this.releasedMemSize.AutoSize = true;
            this.releasedMemSize.Name = "releasedMemSize";
            this.releasedMemSize.Text = "---";
            this.releasedMemSize.TabIndex = 5;
            this.releasedMemSize.Visible = false;

            this.labelReleasedDisk.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.labelReleasedDisk.ForeColor = System.Drawing.Color.White;
            // Placed 18 pixels under the memory caption, on the second line of the text area.
            this.labelReleasedDisk.Location = new System.Drawing.Point(98, 57);
            this.labelReleasedDisk.Name = "labelReleasedDisk";
            this.labelReleasedDisk.AutoSize = true;
            this.labelReleasedDisk.Text = stringsResources.ReleasedDisk;
            this.labelReleasedDisk.TabIndex = 6;
            this.labelReleasedDisk.Visible = false;
            this.labelReleasedDisk.VisibleChanged += new EventHandler(labelReleasedDisk_VisibleChanged);

            this.releasedDiskSize.Font = new Font("Arial", 12F, FontStyle.Bold, GraphicsUnit.Pixel);
            this.releasedDiskSize.ForeColor = System.Drawing.Color.White;
            this.releasedDiskSize.Location = new System.Drawing.Point(this.labelReleasedDisk.Location.X + this.labelReleasedDisk.Width, this.labelReleasedDisk.Location.Y);
            this.releasedDiskSize.AutoSize = true;
            this.releasedDiskSize.Name = "releasedDiskSize";
            this.releasedDiskSize.Text = "---";
            this.releasedDiskSize.TabIndex = 7;
            this.releasedDiskSize.Visible = false;

            // Moves the base class's close button; resetAllControlsPosSize repeats the same point.
            base.buttonClose.Location = new System.Drawing.Point(370, 34);
            
            // The designer adds only APIcon and optBtn to Controls; BG, the introduction label and
            // the four released-size labels are instead put in the base class's lstOtherObject
            // list.
            this.lstOtherObject.Add(BG);
            this.lstOtherObject.Add(label);
            this.lstOtherObject.Add(this.labelReleasedMem);
            this.lstOtherObject.Add(this.releasedMemSize);
            this.lstOtherObject.Add(this.labelReleasedDisk);
            this.lstOtherObject.Add(this.releasedDiskSize);
        }

        /// <summary>
        /// Handling the label's bug for Traditional Chinese & Japanese
        /// </summary>
        private void labelReleasedMem_VisibleChanged(object sender, EventArgs e)
        {
            // Runs whenever the caption is shown or hidden. Example: width 60 and measured 80 in
            // an English UI gives width 80; a width of 90 or more, or a zh-TW or ja-JP culture,
            // gives measured plus offset, 100.
            Size measuredTxt = TextRenderer.MeasureText(this.labelReleasedMem.Text, this.labelReleasedMem.Font);

            // Handling the label's bug for Traditional Chinese & Japanese
            if (this.labelReleasedMem.Width < measuredTxt.Width && (!uiCultureID.Equals(zh_TW) && !uiCultureID.Equals(ja_JP)))
                this.labelReleasedMem.Width = measuredTxt.Width;
            else
                this.labelReleasedMem.Width = measuredTxt.Width + offset;

            // The label's position: UI adjust, update its Location property when Width is changed.
            this.releasedMemSize.Location = new System.Drawing.Point(this.labelReleasedMem.Location.X + this.labelReleasedMem.Width, this.labelReleasedMem.Location.Y);
        }

        /// <summary>
        /// Handling the label's bug for Traditional Chinese & Japanese
        /// </summary>
        private void labelReleasedDisk_VisibleChanged(object sender, EventArgs e)
        {
            // Same sizing rule as the memory caption, then the disk value label is moved to the
            // new right edge.
            Size measuredTxt = TextRenderer.MeasureText(this.labelReleasedDisk.Text, this.labelReleasedDisk.Font);

            // Handling the label's bug for Traditional Chinese & Japanese
            if (this.labelReleasedDisk.Width < measuredTxt.Width && (!uiCultureID.Equals(zh_TW) && !uiCultureID.Equals(ja_JP)))
                this.labelReleasedDisk.Width = measuredTxt.Width;
            else
                this.labelReleasedDisk.Width = measuredTxt.Width + offset;

            // The label's position: UI adjust, update its Location property when Width is changed.
            this.releasedDiskSize.Location = new System.Drawing.Point(this.labelReleasedDisk.Location.X + this.labelReleasedDisk.Width, this.labelReleasedDisk.Location.Y);
        }


        /// <summary>
        /// Puts the designer controls and the close button back at their design-time points; the
        /// value labels follow the captions' current widths.
        /// </summary>
        private void resetAllControlsPosSize()
        {
            if (this.label != null)
            {
                this.label.Location = new System.Drawing.Point(98, 39);
                this.label.Size = new System.Drawing.Size(285, 33); 
            }

            if (this.optBtn != null)
            {
                this.optBtn.Location = new System.Drawing.Point(97, 76);
                this.optBtn.Size = new System.Drawing.Size(172, 24);
            }            

            base.buttonClose.Location = new System.Drawing.Point(370, 34);

            if (this.labelReleasedMem != null)
            {
                this.labelReleasedMem.Location = new System.Drawing.Point(98, 39);

                if (this.releasedMemSize != null)
                    this.releasedMemSize.Location = new System.Drawing.Point(this.labelReleasedMem.Location.X + this.labelReleasedMem.Width, this.labelReleasedMem.Location.Y); 
            }

            if (this.labelReleasedDisk != null)
            {
                this.labelReleasedDisk.Location = new System.Drawing.Point(98, 57);

                if (this.releasedDiskSize != null)
                    this.releasedDiskSize.Location = new System.Drawing.Point(this.labelReleasedDisk.Location.X + this.labelReleasedDisk.Width, this.labelReleasedDisk.Location.Y); 
            }  
        }

        /// <summary>
        /// The base handler runs first, then positions are reset before the visibility branch acts.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            resetAllControlsPosSize();

            // On hide, the widget returns to its introduction state so the next showing does not
            // display old results.
            if (!Visible)
            {
                this.label.Visible = true;

                // Chained assignment hides both captions and, on the next line, both value labels.
                this.labelReleasedMem.Visible = this.labelReleasedDisk.Visible = false;
                this.releasedMemSize.Visible = this.releasedDiskSize.Visible = false;

                // Clear the old labels' text
                Common.UpdateString(this.releasedMemSize, "---");
                Common.UpdateString(this.releasedDiskSize, "---");
                
                this.previousAvailMemory = 0;
                this.freedMemory = 0;

                this.previousTmpInternetFiles = 0;
                this.previousTmpSystemFiles = 0;
                this.previousRecycleBin = 0;
                this.currentFreedDiskSpace = 0;
            }
            else
                base.OnPaint();
        }
        /// <summary>
        /// Free memory, clean temp internet files, temp system files and recycle bin.
        /// </summary>
        public void expressOpt(Object sender, EventArgs e)
        {
            // The button stays disabled until the end of this method, so a second run cannot start
            // in the middle of one.
            this.optBtn.Enabled = false;

            // Remember the available physical memory size before doing "Express Optimization..."
            this.previousAvailMemory = this.memory.AvailPhysicalMemory;

            // free memory refers to the increased available physical memory size
            this.freedMemory = 0;

            // Remember previous disk spaces before deleting the files...
            this.previousTmpInternetFiles = this.disk.TmpInternetFilesSize;
            // Snapshots must be taken before any cleanup call, or the differences computed below
            // would be zero.
            this.previousTmpSystemFiles = this.disk.TmpSystemFilesSize;
            this.previousRecycleBin = this.disk.RecycleBinSize;

            // To caculate released(freed) space size
            this.currentFreedDiskSpace = 0;

            // Swaps the introduction label out for the four released-size labels, which fires the
            // caption VisibleChanged handlers.
            this.label.Visible = false;

            this.labelReleasedMem.Visible = this.labelReleasedDisk.Visible = true;
            this.releasedMemSize.Visible = this.releasedDiskSize.Visible = true;

            // Clear the old labels' text
            Common.UpdateString(this.releasedMemSize, "---");
            Common.UpdateString(this.releasedDiskSize, "---");

            // Repaints so the cleared "---" values are shown before the cleanup steps run.
            this.OnPaint();

            this.memory.FreeMemory(false);
            this.OnPaint();

            this.disk.EmptyTmpInternetFiles(false);

            this.disk.EmptyTmpSystemFiles(false);

            this.disk.EmptyRecycleBin(false);


            // Reckon for getting my released memory
            if ((this.freedMemory = this.memory.AvailPhysicalMemory - this.previousAvailMemory) < 0)
                this.freedMemory = 0;

            // Reckon for getting my released disk space
            long freed = this.previousTmpInternetFiles - this.disk.TmpInternetFilesSize;
            // Each category counts only if it shrank; growth adds nothing. Example: internet files
            // 500 to 200 adds 300, system files 100 to 120 adds nothing, recycle bin 50 to 0 adds
            // 50, giving 350.
            if (freed > 0)
                this.currentFreedDiskSpace += freed;

            freed = this.previousTmpSystemFiles - this.disk.TmpSystemFilesSize;
            if (freed > 0)
                this.currentFreedDiskSpace += freed;

            freed = this.previousRecycleBin - this.disk.RecycleBinSize;
            if (freed > 0)
                this.currentFreedDiskSpace += freed;


            // Both totals are formatted with SizeEnum.KB by FormattedString.SizeString before
            // being written to the value labels.
            Common.UpdateString(this.releasedDiskSize, FormattedString.SizeString(this.currentFreedDiskSpace, ePerformance.Library.SizeEnum.KB));
            Common.UpdateString(this.releasedMemSize, FormattedString.SizeString(this.freedMemory, ePerformance.Library.SizeEnum.KB));
            
            this.optBtn.Enabled = true;
            
            this.OnPaint();
        }
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new ePerformanceWidget());
        }

        public void callAP(Object sender, EventArgs e)
        {

            // A click that follows a window move ends the drag and launches nothing.
            dragMutex.WaitOne();
            if (!noMove)
            {
                dragMutex.ReleaseMutex();
                cleanUpDrag();
                return;
            }

            dragMutex.ReleaseMutex();

            // If no window has exactly this title, FindWindow returns IntPtr.Zero and no message
            // is posted.
            IntPtr hWnd = FindWindow(null, "Alririo Empowering Technology");
            if (hWnd != IntPtr.Zero)
            {
                PostMessage(hWnd, WM_ETFLAUNCH, 5000, 0);
            }

            // Drag state and the hand cursor are reset on both paths.
            cleanUpDrag();

        }


        public void mouseDownOnAPIcon(Object sender, MouseEventArgs e)
        {
            dragMutex.WaitOne();
            doDrag = true;
            // Screen coordinates are kept because the form itself moves; coordinates relative to
            // the control would shift along with the window.
            previousLocation = PointToScreen(new Point(e.X, e.Y));
            dragMutex.ReleaseMutex();
        }

        public void mouseMoveOnAPIcon(Object sender, MouseEventArgs e)
        {
            dragMutex.WaitOne();
            if (doDrag)
            {
                Point currentLocation = PointToScreen(new Point(e.X, e.Y));
                // A move event with no change in position returns at once and leaves noMove true,
                // so the press can still count as a click.
                if (currentLocation.X == previousLocation.X && currentLocation.Y == previousLocation.Y)
                {
                    dragMutex.ReleaseMutex();
                    return;
                }
                // The window moves by the pointer's screen delta. Example: previous (300,200) and
                // current (305,198) shift it 5 right and 2 up.
                this.Location = new Point(this.Location.X + currentLocation.X - previousLocation.X, this.Location.Y + currentLocation.Y - previousLocation.Y);
                previousLocation = currentLocation;
                noMove = false;
                // The default cursor shows during a drag; cleanUpDrag sets the hand cursor again.
                APIcon.Cursor = Cursors.Default;
            }
            dragMutex.ReleaseMutex();
        }

        private void cleanUpDrag()
        {
            dragMutex.WaitOne();
            doDrag = false;
            noMove = true;
            previousLocation = Point.Empty;
            APIcon.Cursor = Cursors.Hand;
            dragMutex.ReleaseMutex();
        }

        /// <summary>
        /// Releasing the button always clears the drag state, whether or not the window moved.
        /// </summary>
        public void mouseUpOnAPIcon(Object sender, MouseEventArgs e)
        {
            cleanUpDrag();
        }
    }
}
