namespace DraroVik
{
    partial class formEmailLight
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formEmailLight));
            this.lblAttachAs = new System.Windows.Forms.Label();
            this.cboAttachAs = new System.Windows.Forms.ComboBox();
            this.btnSend = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblAttachAs
            // 
            this.lblAttachAs.AutoSize = true;
            this.lblAttachAs.Location = new System.Drawing.Point(21, 31);
            this.lblAttachAs.Name = "lblAttachAs";
            this.lblAttachAs.Size = new System.Drawing.Size(55, 13);
            this.lblAttachAs.TabIndex = 7;
            this.lblAttachAs.Text = "Attach as:";
            // 
            // cboAttachAs
            // 
            this.cboAttachAs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboAttachAs.FormattingEnabled = true;
            this.cboAttachAs.Location = new System.Drawing.Point(111, 27);
            this.cboAttachAs.Name = "cboAttachAs";
            this.cboAttachAs.Size = new System.Drawing.Size(167, 21);
            this.cboAttachAs.TabIndex = 8;
            // 
            // btnSend
            // 
            this.btnSend.Location = new System.Drawing.Point(122, 63);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(75, 23);
            this.btnSend.TabIndex = 13;
            this.btnSend.Text = "&Send";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(203, 63);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 14;
            this.btnClose.Text = "C&lose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // formEmailLight
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(291, 100);
            this.Controls.Add(this.lblAttachAs);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.cboAttachAs);
            this.Controls.Add(this.btnClose);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formEmailLight";
            this.Text = "Email Document";
            this.Load += new System.EventHandler(this.formEmailLight_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblAttachAs;
        private System.Windows.Forms.ComboBox cboAttachAs;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Button btnClose;
    }
}
