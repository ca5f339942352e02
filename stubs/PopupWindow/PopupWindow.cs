// Stand-in for ePerformance.PopupWindow.exe, the suite's program that the service launches when
// memory use has been high: one window with that message.
using System;
using System.Windows.Forms;

namespace ePerformance.PopupWindow
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form form = new Form();
            form.Text = "ePerformance";
            form.Controls.Add(new Label { Text = "Memory use has been high for a long time. A memory upgrade is recommended.", Dock = DockStyle.Fill });
            Application.Run(form);
        }
    }
}
