// Stand-in for the maker's host framework forms (Alririo.Empowering.Windows.Forms): a dialog with a
// caption, a borderless widget, and the suite's appearance setting.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Alririo.Empowering.Windows.Forms
{
    /// <summary>
    /// A dialog whose caption text is its title, with a caption icon.
    /// </summary>
    public class Dialog : Form
    {
        private Bitmap captionIcon;

        public Dialog()
        {
            // Laid out in pixels: the designer's font-based scaling would push the buttons out.
#pragma warning disable 618
            AutoScale = false;
#pragma warning restore 618
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
        }

        public string CaptionText
        {
            get { return Text; }
            set { Text = value; }
        }

        public Bitmap CaptionIcon
        {
            get { return captionIcon; }
            set { captionIcon = value; }
        }
    }

    /// <summary>
    /// A borderless widget window with a close button; it paints the visible pictures and labels of
    /// lstOtherObject itself.
    /// </summary>
    public class BaseWidget : Form
    {
        protected System.Windows.Forms.Button buttonClose = new System.Windows.Forms.Button();
        protected List<Control> lstOtherObject = new List<Control>();

        public BaseWidget()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            buttonClose.Size = new Size(20, 20);
            buttonClose.Text = "x";
            buttonClose.Font = new Font("Arial", 8F);
            buttonClose.Padding = Padding.Empty;
            buttonClose.FlatStyle = FlatStyle.Flat;
            buttonClose.Click += delegate { Close(); };
            Controls.Add(buttonClose);
        }

        /// <summary>
        /// Paints the window now.
        /// </summary>
        protected void OnPaint()
        {
            Refresh();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (Control control in lstOtherObject)
            {
                if (!control.Visible)
                    continue;
                PictureBox picture = control as PictureBox;
                if (picture != null && picture.Image != null)
                    e.Graphics.DrawImage(picture.Image, picture.Bounds);
                else if (control is System.Windows.Forms.Label && control.AutoSize)
                    TextRenderer.DrawText(e.Graphics, control.Text, control.Font, control.Location, control.ForeColor);
                else if (control is System.Windows.Forms.Label)
                    TextRenderer.DrawText(e.Graphics, control.Text, control.Font, control.Bounds, control.ForeColor,
                        TextFormatFlags.WordBreak);
            }
        }
    }

    /// <summary>
    /// The suite's appearance: the designer colours, or the alternate skin.
    /// </summary>
    public class UISetting
    {
        public enum ModelEnum
        {
            Default,
            AlmostBlack
        }

        public static ModelEnum AppearanceChange = ModelEnum.Default;
        public static Color UpperLine = Color.FromArgb(64, 64, 64);
        public static Color BottomLine = Color.FromArgb(160, 160, 160);
    }
}
