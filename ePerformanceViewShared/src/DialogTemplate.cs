/*
 * Defines a dialog with two action buttons pinned to its bottom-right corner. Each button's
 * Enabled, Visible and Text are exposed as designer properties, and the labels are localizable.
 * Each button's Click is forwarded to a public event, and if that event has no subscriber,
 * clicking the button throws. OnResize recomputes both button positions. The right button keeps a
 * fixed margin from the corner and the left button sits just to its left.
 */
using Alririo.Empowering.Windows.Forms;
using System;
using System.ComponentModel;
using System.Drawing;

namespace ePerformance.View.Shared
{
    public class DialogTemplate : Dialog
    {
        /// <summary>
        /// Event handler of left button
        /// </summary>
        [Category("Action")]
        public event EventHandler leftButtonClickHandler;

        /// <summary>
        /// Event handler of right button
        /// </summary>
        [Category("Action")]
        public event EventHandler rightButtonClickHandler;

        /// <summary>
        /// Protected, so derived dialogs can restyle or reposition the buttons. The properties
        /// below read and write these same instances.
        /// </summary>
        protected Alririo.Empowering.Windows.Forms.Button leftButton;
        protected Alririo.Empowering.Windows.Forms.Button rightButton;

        private System.ComponentModel.Container components;

        /// <summary>
        /// create dialog template
        /// </summary>
        public DialogTemplate()
        {
            InitializeComponent();
        }

        #region public properties
        /// <summary>
        /// setting left button enabling state
        /// </summary>
        [Category("AlririoEmpowering")]
        public bool LeftButtonEnable
        {
            get { return this.leftButton.Enabled; }
            set { this.leftButton.Enabled = value; }
        }

        /// <summary>
        /// setting right button enabling state
        /// </summary>
        [Category("AlririoEmpowering")]
        public bool RightButtonEnable
        {
            get { return this.rightButton.Enabled; }
            set { this.rightButton.Enabled = value; }
        }

        /// <summary>
        /// setting left button visible state
        /// </summary>
        [Category("AlririoEmpowering")]
        public bool LeftButtonVisible
        {
            get
            {
                return leftButton.Visible;
            }
            set
            {
                leftButton.Visible = value;
            }
        }

        /// <summary>
        /// setting right button visible state
        /// </summary>
        [Category("AlririoEmpowering")]
        public bool RightButtonVisible
        {
            get
            {
                return rightButton.Visible;
            }
            set
            {
                rightButton.Visible = value;
            }
        }

        /// <summary>
        /// setting left button label
        /// </summary>
        [Localizable(true), Category("AlririoEmpowering")]
        public string LeftButtonLabel
        {
            get
            {
                return leftButton.Text;
            }
            set
            {
                leftButton.Text = value;
            }
        }

        /// <summary>
        /// setting right button label
        /// </summary>
        [Localizable(true), Category("AlririoEmpowering")]
        public string RightButtonLabel
        {
            get
            {
                return rightButton.Text;
            }
            set
            {
                rightButton.Text = value;
            }
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Child components are disposed only when disposing is true. The base dialog is disposed
        /// in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds both buttons at 105 by 26 pixels, anchored bottom-right, and wires their Click
        /// handlers. TabIndex 1 on the right button and 2 on the left means tabbing reaches the
        /// right one first. The two SetChildIndex calls leave the right button at the front of the
        /// z-order, with the left button just behind it.
        /// </summary>
        private void InitializeComponent()
        {
            this.leftButton = new Alririo.Empowering.Windows.Forms.Button();
            this.rightButton = new Alririo.Empowering.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // leftButton
            // 
            this.leftButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.leftButton.AutoResizeWithText = true;
            this.leftButton.BackColor = System.Drawing.Color.Transparent;
            this.leftButton.DisableTextColor = System.Drawing.Color.FromArgb(206, 229, 241);
            this.leftButton.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.leftButton.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.leftButton.Location = new System.Drawing.Point(212, 178);
            this.leftButton.Name = "leftButton";
            this.leftButton.Size = new System.Drawing.Size(105, 26);
            this.leftButton.TabIndex = 2;
            this.leftButton.TextRendering = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.leftButton.Click += new System.EventHandler(this.leftButton_Click);
            // 
            // rightButton
            // 
            this.rightButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.rightButton.AutoResizeWithText = true;
            this.rightButton.BackColor = System.Drawing.Color.Transparent;
            this.rightButton.DisableTextColor = System.Drawing.Color.FromArgb(206, 229, 241);
            this.rightButton.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.rightButton.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.rightButton.Location = new System.Drawing.Point(322, 178);
            this.rightButton.Name = "rightButton";
            this.rightButton.Size = new System.Drawing.Size(105, 26);
            this.rightButton.TabIndex = 1;
            this.rightButton.TextRendering = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.rightButton.Click += new System.EventHandler(this.rightButton_Click);
            // 
            // DialogTemplate
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(446, 226);
            this.Controls.Add(this.rightButton);
            this.Controls.Add(this.leftButton);
            this.Name = "DialogTemplate";
            this.Text = "test";
            this.Controls.SetChildIndex(this.leftButton, 0);
            this.Controls.SetChildIndex(this.rightButton, 0);
            this.ResumeLayout(false);

        }
        #endregion

        #region leftButton / rightButton click event handler
        /// <summary>
        /// leftButton on click event handler (private)
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">EventArgs e</param>
        private void leftButton_Click(object sender, EventArgs e)
        {
            if (leftButtonClickHandler != null)    // There is some objects registered to process leftButton event
            {
                this.leftButtonClickHandler(sender, e);
                return;
            }
            // Reached only when leftButtonClickHandler has no subscribers. A dialog that shows
            // this button must subscribe before the user can click it. The right button follows
            // the same rule.
            throw new Exception("ERROR: Don't know how to handle Left button click event");
        }

        /// <summary>
        /// rightButton on click event handler (private)
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">EventArgs e</param>
        private void rightButton_Click(object sender, EventArgs e)
        {
            if (rightButtonClickHandler != null)    // There is some objects registered to process rightButton event
            {
                this.rightButtonClickHandler(sender, e);
                return;
            }
            throw new Exception("ERROR: Don't know how to handle Right button click event");
        }

        #endregion
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Guards against a resize that arrives before InitializeComponent has created the
            // buttons.
            if (rightButton != null && leftButton != null)
            {
                // Positions use the outer Width and Height. For example, with a 450 by 250 dialog,
                // the right button goes to X = 450-15-105 = 330 and Y = 250-33-26 = 191. The left
                // button then goes to X = 330-5-105 = 220 at the same Y.
                this.rightButton.Location = new Point(this.Width - 15 - this.rightButton.Width, this.Height - 33 - this.rightButton.Height);
                this.leftButton.Location = new Point(this.rightButton.Location.X - 5 - this.leftButton.Width, this.rightButton.Location.Y);
            }
            // Repaints at once, so the moved buttons are drawn without waiting for a later paint.
            this.Refresh();
        }
    }
}
