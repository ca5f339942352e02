/*
 * Drives DiskModel through DiskPresenter against real folders and registry keys. Each test sets
 * the service as stopped, seeds the temp folder or the Internet Explorer keys, and waits for the
 * model to report Ready. It then reads the figures the presenter passes to its update event and
 * calls the presenter's empty methods, checking both the reported values and the files or keys
 * left behind.
 */
using System.Collections.Generic;
using System.IO;
using ePerformance.Library;
using ePerformance.Model;
using ePerformance.Presenter;
using Xunit;

namespace ePerformance.Tests
{
    [Collection("suite")]
    public class ModelTests
    {
        /// <summary>
        /// A DiskModel that has become Ready, with a DiskPresenter on it that records what it passes on.
        /// </summary>
        private static DiskPresenter readyPresenter(Dictionary<DiskPresenterUpdateItem, long> seen)
        {
            DiskModel model = new DiskModel();
            DiskPresenter presenter = new DiskPresenter(model);
            // Pump runs the message loop until the model reports Ready, giving up after its
            // default 10 seconds.
            Assert.True(Suite.Pump(() => model.Ready));
            // The lock guards seen because the handler can run on a thread other than the test's.
            presenter.AttachUpdateEvent((item, value) => { lock (seen) seen[item] = value; });
            return presenter;
        }

        [Fact]
        public void TempFolderIsMeasuredAndEmptied()
        {
            Suite.Service(false);
            Suite.ClearDisk();
            string file = Suite.Write(Path.Combine(Suite.Temp, "a.tmp"), 1000);
            Suite.Write(Path.Combine(Suite.Temp, "sub", "b.tmp"), 500);
            Dictionary<DiskPresenterUpdateItem, long> seen = new Dictionary<DiskPresenterUpdateItem, long>();
            DiskPresenter presenter = readyPresenter(seen);
            // 1500 is the sum of both files, 1000 + 500, so the measured size includes subfolders.
            Assert.Equal(1500, seen[DiskPresenterUpdateItem.TmpSystemFiles]);

            presenter.EmptyTmpSystemFiles(false);
            // The end item carries 0, and the checks that follow show the subfolder itself is
            // removed, not only its file.
            Assert.Equal(0, seen[DiskPresenterUpdateItem.EndOfEmptyTmpSystemFiles]);
            Assert.False(File.Exists(file));
            Assert.False(Directory.Exists(Path.Combine(Suite.Temp, "sub")));
        }

        [Fact]
        public void TypedUrlsAndSavedPasswordsAreCountedAndCleared()
        {
            Suite.Service(false);
            // Deleting the IntelliForms tree first means the count starts from only the three
            // values written below.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Internet Explorer\IntelliForms", false);
            string forms = @"HKCU\SOFTWARE\Microsoft\Internet Explorer\IntelliForms\";
            string typed = @"HKCU\SOFTWARE\Microsoft\Internet Explorer\TypedURLs\";
            RegControl.RegSetValue(forms + @"SPW\site1", "x");
            RegControl.RegSetValue(forms + @"Storage2\site2", "y");
            RegControl.RegSetValue(forms + @"Storage2\site3", "z");
            RegControl.RegSetValue(typed + "url1", "http://a.example/");
            RegControl.RegSetValue(typed + "url2", "http://b.example/");
            Dictionary<DiskPresenterUpdateItem, long> seen = new Dictionary<DiskPresenterUpdateItem, long>();
            DiskPresenter presenter = readyPresenter(seen);
            // One value under SPW plus two under Storage2 gives 3, so both subkeys are counted.
            Assert.Equal(3, seen[DiskPresenterUpdateItem.SavedInternetPWDs]);

            presenter.EmptySavedInternetPwds(false);
            presenter.EmptyRecentlyAccessedURLs(false);
            Assert.Equal(0, seen[DiskPresenterUpdateItem.EndOfEmptySavedInternetPWDs]);
            // Clearing typed URLs removes the values themselves, so reading them back gives null.
            Assert.Null(RegControl.RegGetValue(typed + "url1"));
            Assert.Null(RegControl.RegGetValue(typed + "url2"));
        }
    }
}
