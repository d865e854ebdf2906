namespace DraroVik
{
    partial class PreviewControl
    {
        #region Variables

        private System.ComponentModel.IContainer components = null;
        private CrystalDecisions.Windows.Forms.CrystalReportViewer crvPreview;
        private System.Windows.Forms.TabControl tabPreview;
        private System.Windows.Forms.TabPage tpPDF;
        private System.Windows.Forms.TabPage tpRPT;
        private System.Windows.Forms.WebBrowser webPreview;
        private CrystalDecisions.Windows.Forms.CrystalReportViewer crvHidden;

        #endregion

        #region Destructors

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.UserControlDestroyed("", "");
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion 

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.crvPreview = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            this.tabPreview = new System.Windows.Forms.TabControl();
            this.tpPDF = new System.Windows.Forms.TabPage();
            this.tpRPT = new System.Windows.Forms.TabPage();
            this.webPreview = new System.Windows.Forms.WebBrowser();
            this.crvHidden = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            this.tabPreview.SuspendLayout();
            this.SuspendLayout();
            // 
            // crvPreview
            // 
            this.crvPreview.ActiveViewIndex = -1;
            this.crvPreview.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.crvPreview.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.crvPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.crvPreview.Cursor = System.Windows.Forms.Cursors.Default;
            this.crvPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.crvPreview.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.crvPreview.Location = new System.Drawing.Point(0, 0);
            this.crvPreview.Name = "crvPreview";
            this.crvPreview.ReuseParameterValuesOnRefresh = true;
            this.crvPreview.ShowCloseButton = false;
            this.crvPreview.ShowGroupTreeButton = false;
            this.crvPreview.ShowPrintButton = false;
            this.crvPreview.ShowTextSearchButton = false;
            this.crvPreview.Size = new System.Drawing.Size(622, 496);
            this.crvPreview.TabIndex = 0;
            this.crvPreview.ToolPanelView = CrystalDecisions.Windows.Forms.ToolPanelViewType.None;
            // 
            // tabPreview
            // 
            this.tabPreview.Controls.Add(this.tpPDF);
            this.tabPreview.Controls.Add(this.tpRPT);
            this.tabPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPreview.Location = new System.Drawing.Point(0, 0);
            this.tabPreview.Name = "tabPreview";
            this.tabPreview.SelectedIndex = 0;
            this.tabPreview.Size = new System.Drawing.Size(622, 496);
            this.tabPreview.TabIndex = 1;
            // 
            // tpPDF
            // 
            this.tpPDF.Location = new System.Drawing.Point(4, 22);
            this.tpPDF.Name = "tpPDF";
            this.tpPDF.Padding = new System.Windows.Forms.Padding(3);
            this.tpPDF.Size = new System.Drawing.Size(614, 470);
            this.tpPDF.TabIndex = 0;
            this.tpPDF.Text = "Portable document format";
            this.tpPDF.UseVisualStyleBackColor = true;
            // 
            // tpRPT
            // 
            this.tpRPT.Location = new System.Drawing.Point(4, 22);
            this.tpRPT.Name = "tpRPT";
            this.tpRPT.Padding = new System.Windows.Forms.Padding(3);
            this.tpRPT.Size = new System.Drawing.Size(614, 470);
            this.tpRPT.TabIndex = 1;
            this.tpRPT.Text = "Crystal document format";
            this.tpRPT.UseVisualStyleBackColor = true;
            // 
            // webPreview
            // 
            this.webPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webPreview.Location = new System.Drawing.Point(0, 0);
            this.webPreview.MinimumSize = new System.Drawing.Size(20, 20);
            this.webPreview.Name = "webPreview";
            this.webPreview.Size = new System.Drawing.Size(622, 496);
            this.webPreview.TabIndex = 2;
            // 
            // crvHidden
            // 
            this.crvHidden.ActiveViewIndex = -1;
            this.crvHidden.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.crvHidden.Cursor = System.Windows.Forms.Cursors.Default;
            this.crvHidden.Dock = System.Windows.Forms.DockStyle.Fill;
            this.crvHidden.Location = new System.Drawing.Point(0, 0);
            this.crvHidden.Name = "crvHidden";
            this.crvHidden.Size = new System.Drawing.Size(622, 496);
            this.crvHidden.TabIndex = 0;
            this.crvHidden.Visible = false;
            // 
            // PreviewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.crvHidden);
            this.Controls.Add(this.crvPreview);
            this.Controls.Add(this.webPreview);
            this.Controls.Add(this.tabPreview);
            this.Name = "PreviewControl";
            this.Size = new System.Drawing.Size(622, 496);
            this.tabPreview.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
