namespace PavementMarkingTool
{
    partial class MainForm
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

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.ElementHostMain = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // ElementHostMain
            // 
            this.ElementHostMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ElementHostMain.Location = new System.Drawing.Point(0, 0);
            this.ElementHostMain.Name = "ElementHostMain";
            this.ElementHostMain.Size = new System.Drawing.Size(572, 695);
            this.ElementHostMain.TabIndex = 0;
            this.ElementHostMain.Child = null;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(572, 695);
            this.Controls.Add(this.ElementHostMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "MainForm";
            AppSettings appSettings = new AppSettings();
            this.Text = string.Format("Pavement Marking Tool - version {0}", appSettings.VersionName);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Integration.ElementHost ElementHostMain;
    }
}
