/*
 * Shows MainView in a window as the host does and drives its parts through their designer fields:
 * ExpressView's one-click run, switching to the advanced memory and disk views, the memory
 * figures, Optimize and Check, the service option boxes, and the disk view's figures and Clear.
 * AdvanceMode under HKCU is written before each MainView is built, and it decides whether the view
 * opens in express or advanced mode. Tests seed the temp folder, cache and trash through Suite,
 * set the service running or stopped where the outcome depends on it, and read results from labels
 * and check boxes by field name.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ePerformance.Library;
using ePerformance.Presenter;
using ePerformance.View;
using Xunit;

namespace ePerformance.Tests
{
    [Collection("suite")]
    public class ViewTests
    {
        /// <summary>
        /// The view keeps its mode under HKCU, apart from the service settings under HKLM in
        /// Suite.Configuration.
        /// </summary>
        private const string AdvanceMode = @"HKCU\SOFTWARE\Alririo\Empowering Technology 2.5\Framework\Plugins\ePerformance\Configuration\AdvanceMode";

        /// <summary>
        /// MainView in a window, as the host shows it, in the given mode.
        /// </summary>
        private static MainView show(bool advanced, out Form form)
        {
            RegControl.RegSetValue(AdvanceMode, advanced ? 1 : 0);
            MainView main = new MainView();
            // Suite.Show also stops the memory presenter's timer when the form is disposed, so
            // leaving each using block ends the refresh.
            form = Suite.Show(main);
            return main;
        }

        [Fact]
        public void ExecuteFreesMemoryEmptiesTheDiskAndComesBack()
        {
            Suite.Service(true);
            Suite.ClearDisk();
            Suite.Write(Path.Combine(Suite.Temp, "a.tmp"), 2000000);
            Suite.Write(Path.Combine(Suite.Cache, "Content", "page.html"), 1000000);
            Suite.Write(Path.Combine(Suite.Trash, "old.txt"), 1000000);
            Form form;
            MainView main = show(false, out form);
            ExpressView express = Suite.Field<ExpressView>(main, "expressView");
            DiskPresenter disk = Suite.Field<DiskPresenter>(main, "disk");
            using (form)
            {
                // Execute is clicked only after the presenter has measured the temp folder, so the
                // run has something to release.
                Assert.True(Suite.Pump(() => disk.TmpSystemFilesSize > 0));
                Suite.Click(express, "btnExecute");
                // The released disk figure is the sum of the three seeded files, 2000000 + 1000000
                // + 1000000 = 4000000 bytes, shown in MB; released memory depends on the machine,
                // so only its unit is checked.
                Assert.Equal(FormattedString.SizeString(4000000, SizeEnum.MB), Suite.Field<Control>(express, "indicatorLabelReleasedDisk").Text);
                Assert.EndsWith(" MB", Suite.Field<Control>(express, "indicatorLabelReleasedMem").Text);
                Assert.True(Suite.Field<Control>(express, "btnExecute").Enabled);
                Assert.False(File.Exists(Path.Combine(Suite.Temp, "a.tmp")));

                // Hidden before all four results are in, it is ready for the next run when shown.
                DiskPresenterUpdateEventHandler hide = (item, value) => { if (item == DiskPresenterUpdateItem.EndOfEmptyTmpInternetFiles) express.Hide(); };
                disk.DiskPresenterUpdateEvent += hide;
                // The results are in once Click returns, so the handler can be removed before the
                // view is shown again.
                Suite.Click(express, "btnExecute");
                disk.DiskPresenterUpdateEvent -= hide;
                express.Show();
                Assert.True(Suite.Field<Control>(express, "btnExecute").Enabled);
            }
        }

        [Fact]
        public void ShowAndHideSwitchTheAdvancedViewsAndSurviveARestart()
        {
            Form form;
            // Express mode is stored first, so the memory view starts hidden.
            MainView main = show(false, out form);
            using (form)
            {
                ExpressView express = Suite.Field<ExpressView>(main, "expressView");
                Assert.False(Suite.Field<MemoryView>(main, "memoryView").Visible);
                // button1 shows the memory and disk views, changes its text to Hide, and stores 1
                // in AdvanceMode.
                Suite.Click(express, "button1");
                Assert.True(Suite.Field<MemoryView>(main, "memoryView").Visible);
                Assert.True(Suite.Field<DiskView>(main, "diskView").Visible);
                Assert.Equal("Hide", Suite.Field<Control>(express, "button1").Text);
                Assert.Equal(1, RegControl.RegGetValue(AdvanceMode));
            }
            // A new MainView built while AdvanceMode is 1 opens advanced; clicking button1 there
            // hides the views and stores 0.
            using (Form again = Suite.Show(new MainView()))
            {
                MainView restarted = (MainView)again.Controls[0];
                Assert.True(Suite.Field<DiskView>(restarted, "diskView").Visible);
                Suite.Click(Suite.Field<ExpressView>(restarted, "expressView"), "button1");
                Assert.False(Suite.Field<DiskView>(restarted, "diskView").Visible);
                Assert.Equal(0, RegControl.RegGetValue(AdvanceMode));
            }
        }

        /// <summary>
        /// A label's "N.NN MB (P%)" as { N.NN, P }.
        /// </summary>
        private static double[] figures(Control label)
        {
            string[] parts = label.Text.Split(' ');
            // "512.00 MB (25%)" splits into "512.00", "MB", "(25%)", and trimming the brackets and
            // % from the third part gives 25.
            return new[] { double.Parse(parts[0]), double.Parse(parts[2].Trim('(', '%', ')')) };
        }

        [Fact]
        public void MemoryFiguresFollowTheSystemEverySecond()
        {
            Form form;
            MemoryView memory = Suite.Field<MemoryView>(show(true, out form), "memoryView");
            using (form)
            {
                Control used = Suite.Field<Control>(memory, "lblUsed");
                Control free = Suite.Field<Control>(memory, "lblFree");
                // Used is /proc/meminfo's total less available, free the available, in MB and in percent.
                Func<bool> followsTheSystem = () =>
                {
                    string[] meminfo = File.ReadAllLines("/proc/meminfo");
                    // /proc/meminfo is in kB, so dividing by 1024 gives MB.
                    Func<string, double> mb = key => double.Parse(meminfo.First(line => line.StartsWith(key)).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024;
                    double total = mb("MemTotal:"), available = mb("MemAvailable:");
                    double[] shownUsed = figures(used), shownFree = figures(free);
                    // The tolerances are 64 MB for the figures and 2 points for the percent, and
                    // the progress bar must hold exactly the label's percent.
                    return Math.Abs(shownUsed[0] - (total - available)) < 64 && Math.Abs(shownFree[0] - available) < 64
                        && Math.Abs(shownUsed[1] - (total - available) * 100 / total) <= 2 && shownUsed[1] == Suite.Field<ProgressBar>(memory, "pgbMemory").Value;
                };
                Assert.True(Suite.Pump(() => used.Text.Length > 0 && followsTheSystem(), 3000));

                double before = figures(used)[0];
                // 512 MB is allocated and one byte written every 4096 bytes so that each page
                // becomes resident; within 5 seconds the used figure must rise by over 400 MB.
                byte[] block = new byte[512 << 20];
                for (int i = 0; i < block.Length; i += 4096)
                    block[i] = 1;
                Assert.True(Suite.Pump(() => figures(used)[0] > before + 400 && followsTheSystem(), 5000));
                // Keeps the block from being collected before the check ends.
                GC.KeepAlive(block);
            }
        }

        [Fact]
        public void OptimizeTrimsTheProcesses()
        {
            Form form;
            MainView main = show(true, out form);
            using (form)
            using (Suite.PageHolder holder = new Suite.PageHolder())
            {
                int before = holder.ResidentFileKB;
                // The 32 MB mapping must be resident, over 30000 kB, before Optimize; afterwards
                // it must fall below a quarter of that within 30 seconds.
                Assert.True(before > 30000);
                Suite.Click(Suite.Field<MemoryView>(main, "memoryView"), "btnOptimize");
                Assert.True(Suite.Pump(() => holder.ResidentFileKB < before / 4, 30000));
            }
        }

        [Fact]
        public void OptionBoxesFollowTheService()
        {
            Suite.Service(false);
            Form form;
            MemoryView memory = Suite.Field<MemoryView>(show(true, out form), "memoryView");
            using (form)
            {
                CheckBox optimize = Suite.Field<CheckBox>(memory, "chkOpt");
                Assert.False(optimize.Checked);
                optimize.Checked = true;
                // With the service reported stopped, ticking the box must not store AutoMemOpt as
                // 1; a missing value counts as 0.
                Assert.Equal(0, RegControl.RegGetValue(Suite.Configuration + "AutoMemOpt") ?? 0);
            }

            // With the service running, each box starts unticked, and every tick or untick stores
            // 1 or 0.
            Suite.Service(true);
            memory = Suite.Field<MemoryView>(show(true, out form), "memoryView");
            using (form)
            {
                foreach (string[] box in new[] { new[] { "chkOpt", "AutoMemOpt" }, new[] { "chkInform", "AutoInform" } })
                {
                    CheckBox check = Suite.Field<CheckBox>(memory, box[0]);
                    Assert.False(check.Checked);
                    check.Checked = true;
                    Assert.Equal(1, RegControl.RegGetValue(Suite.Configuration + box[1]));
                    check.Checked = false;
                    Assert.Equal(0, RegControl.RegGetValue(Suite.Configuration + box[1]));
                }
            }
        }

        /// <summary>
        /// Clicks Check and returns the sentence of the dialog it opens, closing it with OK.
        /// </summary>
        private static string check()
        {
            Form form;
            MemoryView memory = Suite.Field<MemoryView>(show(true, out form), "memoryView");
            using (form)
            {
                string said = null;
                // The dialog is handled from a timer because Click stays in the dialog's message
                // loop until it closes; the timer takes the text and clicks OK, so said is set
                // before Click returns.
                Timer timer = new Timer();
                timer.Interval = 200;
                timer.Tick += delegate
                {
                    DiskDialog dialog = Application.OpenForms.OfType<DiskDialog>().FirstOrDefault();
                    if (dialog != null && dialog.Visible)
                    {
                        timer.Stop();
                        said = dialog.InfoText;
                        Suite.Click(dialog, "rightButton");
                    }
                };
                timer.Start();
                Suite.Click(memory, "btnCheck");
                return said;
            }
        }

        [Fact]
        public void CheckSaysWhetherAnUpgradeIsRecommended()
        {
            Suite.Service(true);
            // The running service's 85% history makes an upgrade recommended; reported stopped,
            // the view calls memory use normal.
            Assert.Equal("Memory use has often been high. A memory upgrade is recommended.", check());
            Suite.Service(false);
            Assert.Equal("Memory use has been normal. No memory upgrade is needed.", check());
        }

        [Fact]
        public void DiskViewShowsTheSixKindsAndTheQueryRefreshesThem()
        {
            Suite.Service(true);
            Suite.ClearDisk();
            Suite.Write(Path.Combine(Suite.Temp, "a.tmp"), 1536);
            Suite.Write(Path.Combine(Suite.Cache, "Content", "page.html"), 3072);
            Suite.Write(Path.Combine(Suite.Cache, "Cookies", "a"), 1);
            Suite.Write(Path.Combine(Suite.Cache, "History", "b"), 1);
            Suite.Write(Path.Combine(Suite.Trash, "old.txt"), 2048);
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Internet Explorer\IntelliForms", false);
            RegControl.RegSetValue(@"HKCU\SOFTWARE\Microsoft\Internet Explorer\IntelliForms\SPW\site", "x");
            Form form;
            DiskView disk = Suite.Field<DiskView>(show(true, out form), "diskView");
            using (form)
            {
                // The three sizes use BestFit, for example 3072 bytes as 3.00 KB; the other three
                // kinds show record counts of one each.
                string[] expected = { FormattedString.SizeString(3072, SizeEnum.BestFit), FormattedString.SizeString(1536, SizeEnum.BestFit),
                    FormattedString.SizeString(2048, SizeEnum.BestFit), "1 records", "1 records", "1 records" };
                Control[] labels = new[] { "labelTmpInternetFiles", "labelTmpSystemFiles", "labelRecycleBinFiles", "labelInternetCookies",
                    "labelRecentlyAccessedURLs", "labelSavedInternetPwds" }.Select(name => Suite.Field<Control>(disk, name)).ToArray();
                // This Pump's result is not asserted; the next line checks the labels so that a
                // failure shows their actual text.
                Suite.Pump(() => labels.Select(label => label.Text).SequenceEqual(expected), 45000);
                Assert.Equal(expected, labels.Select(label => label.Text).ToArray());

                // The added 1024 bytes must appear as 4096 on a later refresh, with no click.
                Suite.Write(Path.Combine(Suite.Cache, "Content", "more.html"), 1024);
                Assert.True(Suite.Pump(() => labels[0].Text == FormattedString.SizeString(4096, SizeEnum.BestFit), 45000));
            }
        }

        [Fact]
        public void ClearEmptiesTheTickedKindsAndUnticksThem()
        {
            Suite.Service(true);
            Suite.ClearDisk();
            string temp = Suite.Write(Path.Combine(Suite.Temp, "a.tmp"), 100);
            string cookie = Suite.Write(Path.Combine(Suite.Cache, "Cookies", "a"), 1);
            string trash = Suite.Write(Path.Combine(Suite.Trash, "old.txt"), 100);
            string history = Suite.Write(Path.Combine(Suite.Cache, "History", "b"), 1);
            Form form;
            DiskView disk = Suite.Field<DiskView>(show(true, out form), "diskView");
            using (form)
            {
                Control clear = Suite.Field<Control>(disk, "buttonClear");
                // Clear starts disabled; each box enables it alone and disables it again when
                // unticked.
                Assert.False(clear.Enabled);
                foreach (string name in new[] { "checkBoxTmpInternetFiles", "checkBoxTmpSystemFiles", "checkBoxInternetCookies",
                    "checkBoxRecycleBinFiles", "checkBoxRecntlyAccessedURLs", "checkBoxSavedInternetPwds" })
                {
                    CheckBox box = Suite.Field<CheckBox>(disk, name);
                    box.Checked = true;
                    Assert.True(clear.Enabled, name);
                    box.Checked = false;
                    Assert.False(clear.Enabled, name);
                }
                // Only temp files, cookies and trash are ticked, so the history file must survive,
                // and the ticked boxes are cleared after the run.
                CheckBox[] boxes = new[] { "checkBoxTmpSystemFiles", "checkBoxInternetCookies", "checkBoxRecycleBinFiles" }
                    .Select(name => Suite.Field<CheckBox>(disk, name)).ToArray();
                foreach (CheckBox box in boxes)
                    box.Checked = true;

                Suite.Click(disk, "buttonClear");
                Assert.True(Suite.Pump(() => !File.Exists(temp) && !File.Exists(cookie) && !File.Exists(trash)));
                Assert.True(File.Exists(history));
                Assert.All(boxes, box => Assert.False(box.Checked));
                Assert.False(clear.Enabled);
            }
        }
    }
}
