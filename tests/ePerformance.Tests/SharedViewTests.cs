using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ePerformance.View.Shared;
using Xunit;

namespace ePerformance.Tests
{
    [Collection("suite")]
    public class SharedViewTests
    {
        [Fact]
        public void UpdatesFromAWorkerThreadReachTheControl()
        {
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            using (Form form = Suite.Show(label))
            {
                Thread worker = new Thread(() =>
                {
                    Common.UpdateString(label, "done");
                    Common.UpdateEnabled(label, false);
                    Common.UpdateTabStop(label, true);
                });
                worker.Start();
                Assert.True(Suite.Pump(() => !worker.IsAlive));
                Assert.Equal("done", label.Text);
                Assert.False(label.Enabled);
                Assert.True(label.TabStop);
            }
        }

        [Fact]
        public void DialogButtonsNeedAHandler()
        {
            using (DialogTemplate dialog = new DialogTemplate())
            {
                Assert.Throws<Exception>(() => Suite.Click(dialog, "leftButton_Click"));
                bool clicked = false;
                dialog.rightButtonClickHandler += (sender, e) => clicked = true;
                Suite.Click(dialog, "rightButton_Click");
                Assert.True(clicked);
            }
        }

        [Fact]
        public void WidgetButtonKeepsItsMinimumSize()
        {
            using (WidgetButton button = new WidgetButton())
            {
                button.Size = new Size(1, 1);
                Assert.Equal(new Size(10, 24), button.Size);
            }
        }
    }
}
