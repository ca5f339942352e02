using System;
using ePerformance.Presenter;

namespace ePerformance.View
{
    /// <summary>
    /// The plug-in's start: the express view on top, and the memory and disk views below it while
    /// the advanced mode is on. The disk figures are queried while the disk view shows.
    /// </summary>
    public class MainView : Alririo.Empowering.Windows.Forms.UserControl
    {
        private MemoryPresenter memory;
        private DiskPresenter disk;
        private ExpressView expressView;
        private MemoryView memoryView;
        private DiskView diskView;

        public MainView()
        {
            memory = new MemoryPresenter();
            disk = new DiskPresenter();
            expressView = new ExpressView(memory, disk);
            memoryView = new MemoryView(memory);
            diskView = new DiskView(this, disk);

            memoryView.Top = expressView.Bottom;
            diskView.Top = memoryView.Bottom;
            this.Size = new System.Drawing.Size(Math.Max(expressView.Width, Math.Max(memoryView.Width, diskView.Width)), diskView.Bottom);
            this.Controls.Add(expressView);
            this.Controls.Add(memoryView);
            this.Controls.Add(diskView);

            diskView.VisibleChanged += new EventHandler(diskView_VisibleChanged);
            expressView.AdvanceModeSwitchEvent += new AdvanceModeSwitchEventHandler(advanceModeSwitch);
            advanceModeSwitch(expressView, expressView.AdvanceModeEnabled);
        }

        private void advanceModeSwitch(object sender, bool advanceModeEnabled)
        {
            memoryView.Visible = diskView.Visible = advanceModeEnabled;
        }

        private void diskView_VisibleChanged(object sender, EventArgs e)
        {
            if (diskView.Visible)
                disk.StartQuery();
            else
                disk.StopQuery();
        }
    }
}
