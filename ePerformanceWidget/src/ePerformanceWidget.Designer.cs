namespace ePerformance.Widget
{
    partial class ePerformanceWidget
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ePerformanceWidget));
            this.BG = new System.Windows.Forms.PictureBox();
            this.APIcon = new System.Windows.Forms.PictureBox();
            this.label = new System.Windows.Forms.Label();
            this.optBtn = new ePerformance.View.Shared.WidgetButton();
            this.SuspendLayout();
            // 
            // BG
            // 
            this.BG.BackColor = System.Drawing.Color.Transparent;
            this.BG.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.BG.Image = ((System.Drawing.Image)(resources.GetObject("BG.Image")));
            this.BG.Location = new System.Drawing.Point(0, 26);
            this.BG.Name = "BG";
            this.BG.Size = new System.Drawing.Size(400, 91);
            this.BG.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.BG.TabIndex = 0;
            this.BG.TabStop = false;
            // 
            // APIcon
            // 
            this.APIcon.BackColor = System.Drawing.Color.Transparent;
            this.APIcon.Cursor = System.Windows.Forms.Cursors.Hand;
            this.APIcon.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.APIcon.Image = ((System.Drawing.Image)(resources.GetObject("APIcon.Image")));
            this.APIcon.Location = new System.Drawing.Point(18, 0);
            this.APIcon.Name = "APIcon";
            this.APIcon.Size = new System.Drawing.Size(68, 95);
            this.APIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.APIcon.TabIndex = 1;
            this.APIcon.TabStop = false;
            this.APIcon.Click += new System.EventHandler(this.callAP);
            this.APIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mouseDownOnAPIcon);
            this.APIcon.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mouseMoveOnAPIcon);
            this.APIcon.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mouseUpOnAPIcon);
            // 
            // label
            // 
            this.label.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.label.ForeColor = System.Drawing.Color.White;
            this.label.Location = new System.Drawing.Point(98, 39);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(285, 33);
            this.label.TabIndex = 2;
            this.label.Text = ePerformance.Widget.Resources.stringsResources.Introduction;
            // 
            // optBtn
            // 
            this.optBtn.BackColor = System.Drawing.Color.Transparent;
            this.optBtn.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.optBtn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.optBtn.Location = new System.Drawing.Point(97, 76);
            this.optBtn.Name = "optBtn";
            this.optBtn.Size = new System.Drawing.Size(172, 24);
            this.optBtn.TabIndex = 3;
            this.optBtn.Text = ePerformance.Widget.Resources.stringsResources.ExpressBtn;
            this.optBtn.Click += new System.EventHandler(this.expressOpt);
            // 
            // ePerformanceWidget
            // 
            this.ClientSize = new System.Drawing.Size(400, 117);
            this.Controls.Add(this.APIcon);
            this.Controls.Add(this.optBtn);
            this.Name = "ePerformanceWidget";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
        #endregion
        
        private System.Windows.Forms.PictureBox BG;
        private System.Windows.Forms.PictureBox APIcon;
        private System.Windows.Forms.Label label;
        private ePerformance.View.Shared.WidgetButton optBtn;
    }
}
