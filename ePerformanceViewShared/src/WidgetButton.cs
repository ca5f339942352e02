using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Graphics = System.Drawing.Graphics;
using Console = System.Console;

namespace ePerformance.View.Shared
{
	/// <summary>
	/// The skinned button control.
	/// </summary>
    public class WidgetButton : System.Windows.Forms.Button
    {
		private Container components;

        /// <summary>
        /// The button state.
        /// </summary>
		private enum BtnState { Disabled, Normal, Hovered, Pressed };
        /// <summary>
        /// The current button state.
        /// </summary>
		private BtnState btnState = BtnState.Normal;


        // Measure text using specified font and string, then return the
        // result.
        private SizeF measureString(String t)
        {
            // To add tracking we must use StringFormat and
            // specify FormatFlags.MeasureTrailingSpaces.
	        Graphics g = this.CreateGraphics();

			// Trailing spaces are measured too, so padded text is centred by its full width.
			StringFormat format = new StringFormat();
            format.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;

	        // The 500-pixel layout width lets longer text wrap, so the measured height can grow
	        // past one line.
	        SizeF size = g.MeasureString(t, this.Font, 500, format);
            format.Dispose();
            g.Dispose();
            return size;
        }

        /// <summary>
        /// Constructor
        /// </summary>
		public WidgetButton()
		{
			InitializeComponent();
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
			// The control paints itself entirely in OnPaint, and background erasing is folded into
			// the paint pass.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Override the dispose method
        /// </summary>
        /// <param name="disposing">true if managed and unmanaged resources are to be disposed; otherwise false  </param>
		protected override void Dispose( bool disposing )
		{
            if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}


        #region OnXXX events

        /// <summary>
        /// The On Paint event handle.
        /// </summary>
        /// <param name="e">Paint Event Arguments</param>
        protected override void OnPaint(PaintEventArgs e)
        {
			Image nl = null;
			Image nm = null;
			Image nr = null;
			Brush fontBrush = null;


            // The related images and brush are based on the control states.
			if(this.Enabled == false)
			{
				nl = Resources.WidgetButtonResources.BtnDisabledL;
				nm = Resources.WidgetButtonResources.BtnDisabledM;
				nr = Resources.WidgetButtonResources.BtnDisabledR;

                fontBrush = new SolidBrush(Color.White);
			}
			else
			{
				switch(btnState)
				{
					case BtnState.Disabled:
						nl = Resources.WidgetButtonResources.BtnDisabledL;
						nm = Resources.WidgetButtonResources.BtnDisabledM;
						nr = Resources.WidgetButtonResources.BtnDisabledR;

                        fontBrush = new SolidBrush(Color.White);
						break;
					case BtnState.Normal:
						nl = Resources.WidgetButtonResources.BtnNormalL;
						nm = Resources.WidgetButtonResources.BtnNormalM;
						nr = Resources.WidgetButtonResources.BtnNormalR;

                        fontBrush = new SolidBrush(Color.White);
						break;
					case BtnState.Hovered:
						nl = Resources.WidgetButtonResources.BtnHoveredL;
						nm = Resources.WidgetButtonResources.BtnHoveredM;
						nr = Resources.WidgetButtonResources.BtnHoveredR;

                        fontBrush = new SolidBrush(Color.FromArgb(48, 48, 48));
						break;
					case BtnState.Pressed:
						nl = Resources.WidgetButtonResources.BtnPressedL;
						nm = Resources.WidgetButtonResources.BtnPressedM;
						nr = Resources.WidgetButtonResources.BtnPressedR;

                        fontBrush = new SolidBrush(Color.FromArgb(48, 48, 48));
						break;
				}
			}

            // Draw the Left button image.
            e.Graphics.DrawImage(nl, 0, 0, nl.Width, nl.Height);

            // Draw the middle image region.
            Rectangle rect = new Rectangle(nl.Width, 0, this.Width - nl.Width - nr.Width, nm.Height);
            TextureBrush tb = new TextureBrush(nm, System.Drawing.Drawing2D.WrapMode.Tile);
            // This starts the tile pattern at the middle rectangle's left edge instead of the
            // control origin.
            tb.TranslateTransform(rect.X, rect.Y);
            e.Graphics.FillRectangle(tb, rect);

            // Draw the right button image.
            e.Graphics.DrawImage(nr, this.Width - nr.Width, 0, nr.Width, nr.Height);
            // The text box is centred. With width 105 and a 60.4-pixel measure, the width rounds
            // to 60 and X = (105 - 60) >> 1 = 22.
            SizeF textsize = measureString(this.Text);
            rect.Width = (int)Math.Round(textsize.Width);
            // Text wider than the button is clamped to the control width.
            if (rect.Width > this.Width)
                rect.Width = this.Width;
            rect.Height = (int)textsize.Height;
            rect.X = (this.Width - rect.Width) >> 1;
            rect.Y = (this.Height - rect.Height) >> 1;
            StringFormat format = new StringFormat();
            // Clamped text stays on one line and is cut with an ellipsis.
            format.Trimming = StringTrimming.EllipsisCharacter; // "...";
            format.FormatFlags = StringFormatFlags.NoWrap;

            e.Graphics.DrawString(this.Text, this.Font, fontBrush, rect, format);

            tb.Dispose();
            fontBrush.Dispose();
            format.Dispose();
            return;
        }

        /// <summary>
        /// The OnSizeChanged event handle.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnSizeChanged(EventArgs e)
        {
			// The size never drops below both caps plus the middle height, so the middle rectangle
			// width never goes negative. Setting Width or Height raises this handler again, and
			// that nested call finds the size already valid.
			if(this.Width < (Resources.WidgetButtonResources.BtnNormalL.Width + Resources.WidgetButtonResources.BtnNormalR.Width))
			{
				this.Width = (Resources.WidgetButtonResources.BtnNormalL.Width + Resources.WidgetButtonResources.BtnNormalR.Width);
			}
			if(this.Height < Resources.WidgetButtonResources.BtnNormalM.Height)
			{
				this.Height = Resources.WidgetButtonResources.BtnNormalM.Height;
			}

            // Any previous region is dropped here, so a fresh one is built on every size change.
            if (this.Region != null)
            {
                this.Region.Dispose();
                this.Region = null;
            }

            if (this.Region == null)
            {
                // This clips the corner pixels: 3 at top-left, 3 at bottom-left, and 1 each at
                // top-right and bottom-right.
                System.Drawing.Region region = new System.Drawing.Region(new Rectangle(0, 0, this.Width, this.Height));
                region.Exclude(new Rectangle(0, 0, 1, 2));
                region.Exclude(new Rectangle(1, 0, 1, 1));
                region.Exclude(new Rectangle(0, this.Height - 2, 1, 2));
                region.Exclude(new Rectangle(1, this.Height - 1, 1, 1));
                region.Exclude(new Rectangle(this.Width - 1, 0, 1, 1));
                region.Exclude(new Rectangle(this.Width - 1, this.Height - 1, 1, 1));
                this.Region = region;
            }
            base.OnSizeChanged(e);
            this.Refresh();
            this.RecreateHandle();
        }

        /// <summary>
        /// The OnMove event handle.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            this.RecreateHandle();
        }

        /// <summary>
        /// The OnMouseEnter event handle.
        /// </summary>
        /// <param name="e">Event arguments.</param>
		protected override void OnMouseEnter(System.EventArgs e)
		{
			// The state is set before the base call, so a repaint raised there draws the new
			// images.
			this.btnState = BtnState.Hovered;
			base.OnMouseEnter(e);
		}

        /// <summary>
        /// The OnMouseLeave event handle.
        /// </summary>
        /// <param name="e">Event arguments.</param>
		protected override void OnMouseLeave(System.EventArgs e)
		{
			this.btnState = BtnState.Normal;
			base.OnMouseLeave(e);
		}

        /// <summary>
        /// The OnMouseDown event handle.
        /// </summary>
        /// <param name="e">Event arguments.</param>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			this.btnState = BtnState.Pressed;
			base.OnMouseDown(e);
		}

        /// <summary>
        /// The OnMouseUp event handle.
        /// </summary>
        /// <param name="e">Event arguments.</param>
		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			// Releasing the button returns it to Normal even while the cursor stays over it. The
			// hover look comes back only on the next enter.
			this.btnState = BtnState.Normal;
			base.OnMouseUp(e);
		}


        #endregion



	}
}
