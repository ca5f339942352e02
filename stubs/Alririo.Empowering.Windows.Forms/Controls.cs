// Stand-in for the maker's control library (Alririo.Empowering.Windows.Forms): each control is the
// matching System.Windows.Forms class with the members the suite sets.
using System.Drawing;
using System.Drawing.Text;

namespace Alririo.Empowering.Windows.Forms
{
    public class UserControl : System.Windows.Forms.UserControl
    {
    }

    /// <summary>
    /// A label that can draw a line under its text and carry a second image.
    /// </summary>
    public class Label : System.Windows.Forms.Label
    {
        public bool DrawLine { get; set; }
        public Image Image2 { get; set; }
        public int ImageCount { get; set; }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            if (DrawLine)
            {
                using (Pen pen = new Pen(ForeColor))
                    e.Graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
            }
        }
    }

    /// <summary>
    /// A button that can widen to its text and draws its text in DisableTextColor while disabled.
    /// </summary>
    public class Button : System.Windows.Forms.Button
    {
        public bool AutoResizeWithText { get; set; }
        public Image ButtonIcon { get; set; }
        public Color DisableTextColor { get; set; }
        public TextRenderingHint TextRendering { get; set; }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            if (AutoResizeWithText)
            {
                int width = System.Windows.Forms.TextRenderer.MeasureText(Text, Font).Width + 16;
                if (width > Width)
                    Width = width;
            }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!Enabled)
            {
                Rectangle inside = Rectangle.Inflate(ClientRectangle, -3, -3);
                using (Brush back = new SolidBrush(BackColor))
                    e.Graphics.FillRectangle(back, inside);
                e.Graphics.TextRenderingHint = TextRendering;
                System.Windows.Forms.TextRenderer.DrawText(e.Graphics, Text, Font, inside, DisableTextColor, BackColor);
            }
        }
    }

    public class CheckBox : System.Windows.Forms.CheckBox
    {
        public bool AutoResize
        {
            get { return AutoSize; }
            set { AutoSize = value; }
        }
    }

    /// <summary>
    /// A progress bar that also holds the percentage it shows.
    /// </summary>
    public class ProgressBar : System.Windows.Forms.ProgressBar
    {
        public int Percentage { get; set; }
    }

    /// <summary>
    /// A label that shows a value.
    /// </summary>
    public class ValueLabel : System.Windows.Forms.Label
    {
    }

    /// <summary>
    /// A button drawn with the image of the state it is in.
    /// </summary>
    public class ImageButton : System.Windows.Forms.Button
    {
        private bool hovered, pressed;

        public Image NormalImage { get; set; }
        public Image HoveredImage { get; set; }
        public Image PressedImage { get; set; }
        public Image DisabledImage { get; set; }
        /// <summary>
        /// True stretches the image over the button; false draws it at its own size.
        /// </summary>
        public bool Strechable { get; set; }
        public bool TextVisiable { get; set; }

        /// <summary>
        /// The image of the current state, falling back to NormalImage.
        /// </summary>
        private Image currentImage
        {
            get
            {
                Image image = !Enabled ? DisabledImage : pressed ? PressedImage : hovered ? HoveredImage : NormalImage;
                return image ?? NormalImage;
            }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.Clear(Parent != null ? Parent.BackColor : BackColor);
            Image image = currentImage;
            if (image != null)
            {
                if (Strechable)
                    e.Graphics.DrawImage(image, ClientRectangle);
                else
                    e.Graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            }
            if (TextVisiable)
                System.Windows.Forms.TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor);
        }

        protected override void OnMouseEnter(System.EventArgs e) { hovered = true; base.OnMouseEnter(e); Invalidate(); }
        protected override void OnMouseLeave(System.EventArgs e) { hovered = pressed = false; base.OnMouseLeave(e); Invalidate(); }
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) { pressed = true; base.OnMouseDown(e); Invalidate(); }
        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) { pressed = false; base.OnMouseUp(e); Invalidate(); }
    }
}
