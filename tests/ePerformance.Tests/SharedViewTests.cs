/*
 * Checks two shared controls on their own: DialogTemplate's buttons, clicked through their
 * designer fields, and WidgetButton's minimum size and its Resize and Move events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ePerformance.View.Shared;
using Xunit;

namespace ePerformance.Tests
{
    [Collection("suite")]
    public class SharedViewTests
    {
        [Fact]
        public void DialogButtonsNeedAHandler()
        {
            using (DialogTemplate dialog = new DialogTemplate())
            {
                dialog.Show();
                // With no handler attached, the left button throws a plain Exception; Throws
                // matches that exact type.
                Assert.Throws<Exception>(() => Suite.Click(dialog, "leftButton"));
                bool clicked = false;
                dialog.rightButtonClickHandler += (sender, e) => clicked = true;
                Suite.Click(dialog, "rightButton");
                Assert.True(clicked);
            }
        }

        [Fact]
        public void WidgetButtonKeepsItsMinimumSize()
        {
            using (WidgetButton button = new WidgetButton())
            {
                int resized = 0, moved = 0;
                button.Resize += delegate { resized++; };
                button.Move += delegate { moved++; };
                // Setting 1×1 is raised back to the minimum of 10×24, and Resize and Move still
                // fire for the size and location changes.
                button.Size = new Size(1, 1);
                Assert.Equal(new Size(10, 24), button.Size);
                button.Location = new Point(5, 5);
                Assert.True(resized > 0 && moved > 0);
            }
        }
    }
}
