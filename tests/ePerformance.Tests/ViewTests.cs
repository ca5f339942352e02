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
        private const string AdvanceMode = @"HKCU\SOFTWARE\Alririo\Empowering Technology 2.5\Framework\Plugins\ePerformance\Configuration\AdvanceMode";

        /// <summary>
        /// MainView in a window, as the host shows it, in the given mode.
        /// </summary>
        private static MainView show(bool advanced, out Form form)
        {
            RegControl.RegSetValue(AdvanceMode, advanced ? 1 : 0);
            MainView main = new MainView();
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
            using (form)
            {
                Assert.True(Suite.Pump(() => Suite.Field<DiskPresenter>(main, "disk").TmpSystemFilesSize > 0));
                Suite.Click(express, "btnExecute_Click");
                Assert.Equal(FormattedString.SizeString(4000000, SizeEnum.MB), Suite.Field<Control>(express, "indicatorLabelReleasedDisk").Text);
                Assert.EndsWith(" MB", Suite.Field<Control>(express, "indicatorLabelReleasedMem").Text);
                Assert.True(Suite.Field<Control>(express, "btnExecute").Enabled);
                Assert.False(File.Exists(Path.Combine(Suite.Temp, "a.tmp")));
            }
        }

        [Fact]
        public void ShowAndHideSwitchTheAdvancedViewsAndSurviveARestart()
        {
            Form form;
            MainView main = show(false, out form);
            using (form)
            {
                ExpressView express = Suite.Field<ExpressView>(main, "expressView");
                Assert.False(Suite.Field<MemoryView>(main, "memoryView").Visible);
                Suite.Click(express, "advanceModeSwitch");
                Assert.True(Suite.Field<MemoryView>(main, "memoryView").Visible);
                Assert.True(Suite.Field<DiskView>(main, "diskView").Visible);
                Assert.Equal("Hide", Suite.Field<Control>(express, "button1").Text);
                Assert.Equal(1, RegControl.RegGetValue(AdvanceMode));
            }
            using (Form again = Suite.Show(new MainView()))
            {
                MainView restarted = (MainView)again.Controls[0];
                Assert.True(Suite.Field<DiskView>(restarted, "diskView").Visible);
                Suite.Click(Suite.Field<ExpressView>(restarted, "expressView"), "advanceModeSwitch");
                Assert.False(Suite.Field<DiskView>(restarted, "diskView").Visible);
                Assert.Equal(0, RegControl.RegGetValue(AdvanceMode));
            }
        }

        [Fact]
        public void MemoryFiguresRefreshEverySecond()
        {
            Form form;
            MemoryView memory = Suite.Field<MemoryView>(show(true, out form), "memoryView");
            using (form)
            {
                Control used = Suite.Field<Control>(memory, "lblUsed");
                Control free = Suite.Field<Control>(memory, "lblFree");
                Assert.True(Suite.Pump(() => used.Text.Length > 0, 3000));
                int usedPercent = int.Parse(used.Text.Split('(')[1].TrimEnd('%', ')'));
                int freePercent = int.Parse(free.Text.Split('(')[1].TrimEnd('%', ')'));
                Assert.Equal(100, usedPercent + freePercent);
                Assert.Equal(usedPercent, Suite.Field<ProgressBar>(memory, "pgbMemory").Value);
            }
        }

        [Fact]
        public void OptimizeFreesMemory()
        {
            Form form;
            MainView main = show(true, out form);
            using (form)
            {
                bool freed = false;
                Suite.Field<MemoryPresenter>(main, "memory").MemoryPresenterUpdateEvent += (sender, item) => freed |= item == MemoryPresenterUpdateItem.EndOfFreeMemory;
                Suite.Click(Suite.Field<MemoryView>(main, "memoryView"), "btnOptimize_Click");
                Assert.True(Suite.Pump(() => freed));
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
                Assert.Equal(0, RegControl.RegGetValue(Suite.Configuration + "AutoMemOpt") ?? 0);
            }

            Suite.Service(true);
            memory = Suite.Field<MemoryView>(show(true, out form), "memoryView");
            using (form)
            {
                CheckBox inform = Suite.Field<CheckBox>(memory, "chkInform");
                Assert.False(inform.Checked);
                inform.Checked = true;
                Assert.Equal(1, RegControl.RegGetValue(Suite.Configuration + "AutoInform"));
                inform.Checked = false;
                Assert.Equal(0, RegControl.RegGetValue(Suite.Configuration + "AutoInform"));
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
                Timer timer = new Timer();
                timer.Interval = 200;
                timer.Tick += delegate
                {
                    DiskDialog dialog = Application.OpenForms.OfType<DiskDialog>().FirstOrDefault();
                    if (dialog != null && dialog.Visible)
                    {
                        timer.Stop();
                        said = dialog.InfoText;
                        Suite.Click(dialog, "DiskDialog_rightButtonClickHandler");
                    }
                };
                timer.Start();
                Suite.Click(memory, "btnCheck_Click");
                return said;
            }
        }

        [Fact]
        public void CheckSaysWhetherAnUpgradeIsRecommended()
        {
            Suite.Service(true);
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
                string[] expected = { FormattedString.SizeString(3072, SizeEnum.BestFit), FormattedString.SizeString(1536, SizeEnum.BestFit),
                    FormattedString.SizeString(2048, SizeEnum.BestFit), "1 records", "1 records", "1 records" };
                Control[] labels = new[] { "labelTmpInternetFiles", "labelTmpSystemFiles", "labelRecycleBinFiles", "labelInternetCookies",
                    "labelRecentlyAccessedURLs", "labelSavedInternetPwds" }.Select(name => Suite.Field<Control>(disk, name)).ToArray();
                Suite.Pump(() => labels.Select(label => label.Text).SequenceEqual(expected), 45000);
                Assert.Equal(expected, labels.Select(label => label.Text).ToArray());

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
                Assert.False(clear.Enabled);
                CheckBox[] boxes = new[] { "checkBoxTmpSystemFiles", "checkBoxInternetCookies", "checkBoxRecycleBinFiles" }
                    .Select(name => Suite.Field<CheckBox>(disk, name)).ToArray();
                foreach (CheckBox box in boxes)
                    box.Checked = true;
                Assert.True(clear.Enabled);

                Suite.Click(disk, "buttonClear_Click");
                Assert.True(Suite.Pump(() => !File.Exists(temp) && !File.Exists(cookie) && !File.Exists(trash)));
                Assert.True(File.Exists(history));
                Assert.All(boxes, box => Assert.False(box.Checked));
                Assert.False(clear.Enabled);
            }
        }
    }
}
