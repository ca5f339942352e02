/*
 * Exercises the performance widget end to end: each test shows it through show(), drives its
 * controls with the shared Suite helpers, and reads private fields back to check the result. Most
 * tests inspect layout, text and visibility, and one checks what an express optimization reports
 * after known files are seeded on disk. The icon tests use SuiteWindow, a bare X11 window that
 * collects client messages, to tell a click that messages the suite apart from a drag that only
 * moves the widget.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ePerformance.Library;
using ePerformance.Presenter;
using ePerformance.Widget;
using Xunit;

namespace ePerformance.Tests
{
    /// <summary>
    /// Sharing the xUnit collection keeps these tests from running in parallel with others in it,
    /// since they change the same on-disk folders and service state through Suite.
    /// </summary>
    [Collection("suite")]
    public class WidgetTests
    {
        /// <summary>
        /// A top-level X11 window standing for the suite's window, which records the client
        /// messages posted to it.
        /// </summary>
        private sealed class SuiteWindow : IDisposable
        {
            [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
            [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
            [DllImport("libX11.so.6")] static extern IntPtr XCreateSimpleWindow(IntPtr display, IntPtr parent, int x, int y, uint width, uint height, uint border, UIntPtr borderColor, UIntPtr background);
            [DllImport("libX11.so.6")] static extern int XStoreName(IntPtr display, IntPtr window, string name);
            [DllImport("libX11.so.6")] static extern int XSync(IntPtr display, bool discard);
            [DllImport("libX11.so.6")] static extern int XPending(IntPtr display);
            [DllImport("libX11.so.6")] static extern int XNextEvent(IntPtr display, IntPtr xevent);
            [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);

            /// <summary>
            /// A null display name makes Xlib use the DISPLAY environment variable, and each
            /// SuiteWindow holds its own connection.
            /// </summary>
            private readonly IntPtr display = XOpenDisplay(IntPtr.Zero);

            public SuiteWindow()
            {
                // The window is never mapped, so it stays off screen; ClientMessage events reach a
                // window whatever its event mask, so no XSelectInput call is needed.
                IntPtr window = XCreateSimpleWindow(display, XDefaultRootWindow(display), 0, 0, 10, 10, 0, UIntPtr.Zero, UIntPtr.Zero);
                XStoreName(display, window, "Alririo Empowering Technology");
                XSync(display, false);
            }

            /// <summary>
            /// The (msg, wParam) of the first client message received within two seconds, or null.
            /// </summary>
            public Tuple<long, long> Received()
            {
                // 192 bytes covers XEvent on 64-bit Xlib, whose union is padded to 24 longs; the
                // buffer is freed in the finally block even on an early return.
                IntPtr xevent = Marshal.AllocHGlobal(192);
                try
                {
                    // Polls 40 times at 50 ms apart, giving about two seconds before null means no
                    // message arrived.
                    for (int wait = 0; wait < 2000; wait += 50)
                    {
                        // XSync flushes the connection and waits for the server, so events already
                        // sent are queued before XPending counts them.
                        XSync(display, false);
                        while (XPending(display) > 0)
                        {
                            // Events other than ClientMessage are read and dropped.
                            XNextEvent(display, xevent);
                            if (Marshal.ReadInt32(xevent) == 33) // ClientMessage; data.l starts at 56
                                return Tuple.Create(Marshal.ReadInt64(xevent, 56), Marshal.ReadInt64(xevent, 64));
                        }
                        System.Threading.Thread.Sleep(50);
                    }
                    return null;
                }
                finally
                {
                    Marshal.FreeHGlobal(xevent);
                }
            }

            public void Dispose()
            {
                // Closing the connection also destroys the window it created.
                XCloseDisplay(display);
            }
        }

        private static ePerformanceWidget show()
        {
            ePerformanceWidget widget = new ePerformanceWidget();
            // Stops the memory presenter when the widget is disposed, so its work doesn't outlive
            // the test's using block.
            widget.Disposed += delegate { Suite.Stop(Suite.Field<MemoryPresenter>(widget, "memory")); };
            widget.Show();
            // Handles queued messages so the widget has finished showing before any test reads it.
            Application.DoEvents();
            return widget;
        }

        [Fact]
        public void ShowsBackgroundIconIntroductionAndButtons()
        {
            using (ePerformanceWidget widget = show())
            {
                Bitmap shot = new Bitmap(widget.Width, widget.Height);
                widget.DrawToBitmap(shot, new Rectangle(Point.Empty, widget.Size));
                // Samples one pixel of the rendered widget to check the background colour.
                Assert.Equal(Color.FromArgb(40, 80, 120), shot.GetPixel(300, 100));
                Assert.Equal(new Size(68, 95), Suite.Field<PictureBox>(widget, "APIcon").Size);
                Assert.Equal("Free memory and clean up temporary files and the recycle bin with one click.", Suite.Field<Control>(widget, "label").Text);
                Assert.Equal("Express optimization", Suite.Field<Control>(widget, "optBtn").Text);
                Assert.True(Suite.Field<Control>(widget, "buttonClose").Visible);
            }
        }

        [Fact]
        public void ExpressOptimizationShowsWhatItReleased()
        {
            // The three files total 2048 + 1024 + 1024 = 4096 bytes, the amount the released-disk
            // label must show afterwards.
            Suite.Service(true);
            Suite.ClearDisk();
            Suite.Write(Path.Combine(Suite.Temp, "a.tmp"), 2048);
            Suite.Write(Path.Combine(Suite.Cache, "Content", "page.html"), 1024);
            Suite.Write(Path.Combine(Suite.Trash, "old.txt"), 1024);
            using (ePerformanceWidget widget = show())
            {
                // Waits until the disk presenter has measured the seeded temp files, otherwise the
                // click could release nothing.
                Assert.True(Suite.Pump(() => Suite.Field<DiskPresenter>(widget, "disk").TmpSystemFilesSize > 0));
                Suite.Click(widget, "optBtn");
                Assert.Equal(FormattedString.SizeString(4096, SizeEnum.KB), Suite.Field<Control>(widget, "releasedDiskSize").Text);
                // Only the unit is checked, since how much memory is freed varies from run to run.
                Assert.EndsWith(" KB", Suite.Field<Control>(widget, "releasedMemSize").Text);
                // Each value stands after its label's text.
                foreach (string name in new[] { "ReleasedMem", "ReleasedDisk" })
                {
                    Control label = Suite.Field<Control>(widget, "label" + name);
                    // For "ReleasedMem" this pairs labelReleasedMem with releasedMemSize; the gap
                    // between their left edges must be at least the label's text width and at most
                    // 400 pixels.
                    Assert.InRange(Suite.Field<Control>(widget, char.ToLower(name[0]) + name.Substring(1) + "Size").Left - label.Left,
                        TextRenderer.MeasureText(label.Text, label.Font).Width, 400);
                }
                Assert.False(Suite.Field<Control>(widget, "label").Visible);
                Assert.True(Suite.Field<Control>(widget, "optBtn").Enabled);
            }
        }

        [Fact]
        public void HidingReturnsToTheIntroduction()
        {
            using (ePerformanceWidget widget = show())
            {
                Suite.Click(widget, "optBtn");
                // Checks that the click replaced the "---" placeholder, so the later reset is a
                // real change.
                Assert.NotEqual("---", Suite.Field<Control>(widget, "releasedMemSize").Text);
                bool told = false;
                // told ends true only if the last visibility change left the widget hidden.
                widget.VisibleChanged += delegate { told = !widget.Visible; };
                widget.Hide();
                Assert.True(told);
                Assert.True(Suite.Field<Control>(widget, "label").Visible);
                Assert.False(Suite.Field<Control>(widget, "releasedMemSize").Visible);
                Assert.Equal("---", Suite.Field<Control>(widget, "releasedMemSize").Text);
                Assert.Equal("---", Suite.Field<Control>(widget, "releasedDiskSize").Text);
            }
        }

        [Fact]
        public void DraggingTheIconMovesTheWidgetAndIsNoClick()
        {
            using (SuiteWindow suite = new SuiteWindow())
            using (ePerformanceWidget widget = show())
            {
                Point start = widget.Location;
                PictureBox icon = Suite.Field<PictureBox>(widget, "APIcon");
                // Pressing at (10,10) and moving to (30,25) is a drag of (20,15), which the
                // location assert expects the widget to follow.
                Suite.Raise(icon, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                Suite.Raise(icon, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 30, 25, 0));
                Suite.Raise(icon, "OnClick", EventArgs.Empty);
                Assert.Equal(new Point(start.X + 20, start.Y + 15), widget.Location);
                // The click raised after the drag must post nothing, so Received waits its full
                // two seconds and returns null.
                Assert.Null(suite.Received());
            }
        }

        [Fact]
        public void ClickingTheIconLaunchesTheSuite()
        {
            using (ePerformanceWidget widget = show())
            {
                PictureBox icon = Suite.Field<PictureBox>(widget, "APIcon");
                // This click comes before any SuiteWindow exists, so whatever it posts cannot be
                // recorded by the window created next.
                Suite.Raise(icon, "OnClick", EventArgs.Empty);
                using (SuiteWindow suite = new SuiteWindow())
                {
                    // A press with no following move makes the next click count as a click rather
                    // than the end of a drag.
                    Suite.Raise(icon, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                    Suite.Raise(icon, "OnClick", EventArgs.Empty);
                    Assert.Equal(Tuple.Create(0x0903L, 5000L), suite.Received());
                }
            }
        }
    }
}
