// Stand-in for the suite's host program: one window titled "Alririo Empowering Technology" that
// holds the ePerformance plug-in's MainView.
using System;
using System.Windows.Forms;

namespace Alririo.Empowering.Host
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form form = new Form();
            form.Text = "Alririo Empowering Technology";
            form.AutoSize = true;
            form.Controls.Add(new ePerformance.View.MainView());
            Application.Run(form);
        }
    }
}
