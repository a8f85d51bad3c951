using System.Windows.Forms;

namespace Sellano.Common.UI
{
    partial class R2ConfigForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.TabControlMain = new System.Windows.Forms.TabControl();
            this.tabPageAppServer = new System.Windows.Forms.TabPage();
            this.ServerConnectionControl = new Sellano.Common.UI.R2ServerConnectionControl();
            this.TabControlMain.SuspendLayout();
            this.tabPageAppServer.SuspendLayout();
            this.SuspendLayout();
            // 
            // TabControlMain
            // 
            this.TabControlMain.Controls.Add(this.tabPageAppServer);
            this.TabControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabControlMain.Location = new System.Drawing.Point(0, 0);
            this.TabControlMain.Name = "TabControlMain";
            this.TabControlMain.SelectedIndex = 0;
            this.TabControlMain.Size = new System.Drawing.Size(412, 489);
            this.TabControlMain.TabIndex = 1000;
            this.TabControlMain.TabStop = false;
            // 
            // tabPageAppServer
            // 
            this.tabPageAppServer.Controls.Add(this.ServerConnectionControl);
            this.tabPageAppServer.Location = new System.Drawing.Point(4, 22);
            this.tabPageAppServer.Name = "tabPageAppServer";
            this.tabPageAppServer.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageAppServer.Size = new System.Drawing.Size(404, 463);
            this.tabPageAppServer.TabIndex = 999;
            this.tabPageAppServer.Text = "Application Server";
            this.tabPageAppServer.UseVisualStyleBackColor = true;
            // 
            // ServerConnectionControl
            // 
            this.ServerConnectionControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ServerConnectionControl.Location = new System.Drawing.Point(3, 3);
            this.ServerConnectionControl.Name = "ServerConnectionControl";
            this.ServerConnectionControl.Size = new System.Drawing.Size(398, 457);
            this.ServerConnectionControl.TabIndex = 1;
            // 
            // R2ConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(412, 489);
            this.Controls.Add(this.TabControlMain);
            this.Name = "R2ConfigForm";
            this.Text = "R2ConfigForm";
            this.TabControlMain.ResumeLayout(false);
            this.tabPageAppServer.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
