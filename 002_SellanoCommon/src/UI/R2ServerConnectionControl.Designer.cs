namespace Sellano.Common.UI
{
    partial class R2ServerConnectionControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxProxyInfo = new System.Windows.Forms.GroupBox();
            this.chkProxy = new System.Windows.Forms.CheckBox();
            this.labelProxyPort = new System.Windows.Forms.Label();
            this.textBoxProxyPort = new System.Windows.Forms.TextBox();
            this.labelProxyUrl = new System.Windows.Forms.Label();
            this.textBoxProxyUrl = new System.Windows.Forms.TextBox();
            this.chkProxyAuth = new System.Windows.Forms.CheckBox();
            this.labelProxyUsername = new System.Windows.Forms.Label();
            this.textBoxProxyUsername = new System.Windows.Forms.TextBox();
            this.labelProxyPassword = new System.Windows.Forms.Label();
            this.textBoxProxyPassword = new System.Windows.Forms.TextBox();
            this.buttonVerify = new System.Windows.Forms.Button();
            this.labelServerUrl = new System.Windows.Forms.Label();
            this.buttonSave = new System.Windows.Forms.Button();
            this.groupBoxAppServerInfo = new System.Windows.Forms.GroupBox();
            this.labelServerUsername = new System.Windows.Forms.Label();
            this.textBoxServerUsername = new System.Windows.Forms.TextBox();
            this.textBoxServerUrl = new System.Windows.Forms.TextBox();
            this.labelServerPassword = new System.Windows.Forms.Label();
            this.textBoxServerPassword = new System.Windows.Forms.TextBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBoxSnmpInfo = new System.Windows.Forms.GroupBox();
            this.chkSnmp = new System.Windows.Forms.CheckBox();
            this.labelSnmpPassword = new System.Windows.Forms.Label();
            this.textBoxSnmpPassword = new System.Windows.Forms.TextBox();
            this.labelSnmpUser = new System.Windows.Forms.Label();
            this.textBoxSnmpUser = new System.Windows.Forms.TextBox();
            this.comboBoxSnmpVersion = new System.Windows.Forms.ComboBox();
            this.labelSnmpVersion = new System.Windows.Forms.Label();
            this.labelSnmpCommunity = new System.Windows.Forms.Label();
            this.textBoxSnmpCommunity = new System.Windows.Forms.TextBox();
            this.groupBoxProxyInfo.SuspendLayout();
            this.groupBoxAppServerInfo.SuspendLayout();
            this.groupBoxSnmpInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxProxyInfo
            // 
            this.groupBoxProxyInfo.Controls.Add(this.chkProxy);
            this.groupBoxProxyInfo.Controls.Add(this.labelProxyPort);
            this.groupBoxProxyInfo.Controls.Add(this.textBoxProxyPort);
            this.groupBoxProxyInfo.Controls.Add(this.labelProxyUrl);
            this.groupBoxProxyInfo.Controls.Add(this.textBoxProxyUrl);
            this.groupBoxProxyInfo.Controls.Add(this.chkProxyAuth);
            this.groupBoxProxyInfo.Controls.Add(this.labelProxyUsername);
            this.groupBoxProxyInfo.Controls.Add(this.textBoxProxyUsername);
            this.groupBoxProxyInfo.Controls.Add(this.labelProxyPassword);
            this.groupBoxProxyInfo.Controls.Add(this.textBoxProxyPassword);
            this.groupBoxProxyInfo.Location = new System.Drawing.Point(5, 244);
            this.groupBoxProxyInfo.Name = "groupBoxProxyInfo";
            this.groupBoxProxyInfo.Size = new System.Drawing.Size(390, 179);
            this.groupBoxProxyInfo.TabIndex = 996;
            this.groupBoxProxyInfo.TabStop = false;
            this.groupBoxProxyInfo.Text = "HTTP Proxy";
            // 
            // chkProxy
            // 
            this.chkProxy.AutoSize = true;
            this.chkProxy.Location = new System.Drawing.Point(43, 19);
            this.chkProxy.Name = "chkProxy";
            this.chkProxy.Size = new System.Drawing.Size(180, 17);
            this.chkProxy.TabIndex = 18;
            this.chkProxy.Text = "Connecting through HTTP Proxy";
            this.chkProxy.UseVisualStyleBackColor = true;
            this.chkProxy.CheckedChanged += new System.EventHandler(this.chkProxy_CheckedChanged);
            // 
            // labelProxyPort
            // 
            this.labelProxyPort.AutoSize = true;
            this.labelProxyPort.Location = new System.Drawing.Point(83, 67);
            this.labelProxyPort.Name = "labelProxyPort";
            this.labelProxyPort.Size = new System.Drawing.Size(26, 13);
            this.labelProxyPort.TabIndex = 999;
            this.labelProxyPort.Text = "Port";
            // 
            // textBoxProxyPort
            // 
            this.textBoxProxyPort.Location = new System.Drawing.Point(115, 64);
            this.textBoxProxyPort.Name = "textBoxProxyPort";
            this.textBoxProxyPort.Size = new System.Drawing.Size(58, 20);
            this.textBoxProxyPort.TabIndex = 20;
            this.textBoxProxyPort.TextChanged += new System.EventHandler(this.txtProxyPort_TextChanged);
            // 
            // labelProxyUrl
            // 
            this.labelProxyUrl.AutoSize = true;
            this.labelProxyUrl.Location = new System.Drawing.Point(42, 45);
            this.labelProxyUrl.Name = "labelProxyUrl";
            this.labelProxyUrl.Size = new System.Drawing.Size(67, 13);
            this.labelProxyUrl.TabIndex = 999;
            this.labelProxyUrl.Text = "Proxy Server";
            // 
            // textBoxProxyUrl
            // 
            this.textBoxProxyUrl.Location = new System.Drawing.Point(115, 42);
            this.textBoxProxyUrl.Name = "textBoxProxyUrl";
            this.textBoxProxyUrl.Size = new System.Drawing.Size(252, 20);
            this.textBoxProxyUrl.TabIndex = 19;
            this.textBoxProxyUrl.TextChanged += new System.EventHandler(this.txtProxyServer_TextChanged);
            // 
            // chkProxyAuth
            // 
            this.chkProxyAuth.AutoSize = true;
            this.chkProxyAuth.Location = new System.Drawing.Point(57, 100);
            this.chkProxyAuth.Name = "chkProxyAuth";
            this.chkProxyAuth.Size = new System.Drawing.Size(200, 17);
            this.chkProxyAuth.TabIndex = 21;
            this.chkProxyAuth.Text = "HTTP Proxy Requires Authentication";
            this.chkProxyAuth.UseVisualStyleBackColor = true;
            this.chkProxyAuth.CheckedChanged += new System.EventHandler(this.chkProxyAuth_CheckedChanged);
            // 
            // labelProxyUsername
            // 
            this.labelProxyUsername.AutoSize = true;
            this.labelProxyUsername.Location = new System.Drawing.Point(52, 126);
            this.labelProxyUsername.Name = "labelProxyUsername";
            this.labelProxyUsername.Size = new System.Drawing.Size(55, 13);
            this.labelProxyUsername.TabIndex = 999;
            this.labelProxyUsername.Text = "Username";
            // 
            // textBoxProxyUsername
            // 
            this.textBoxProxyUsername.Enabled = false;
            this.textBoxProxyUsername.Location = new System.Drawing.Point(115, 123);
            this.textBoxProxyUsername.Name = "textBoxProxyUsername";
            this.textBoxProxyUsername.Size = new System.Drawing.Size(197, 20);
            this.textBoxProxyUsername.TabIndex = 22;
            this.textBoxProxyUsername.TextChanged += new System.EventHandler(this.textBoxProxyUsername_TextChanged);
            // 
            // labelProxyPassword
            // 
            this.labelProxyPassword.AutoSize = true;
            this.labelProxyPassword.Location = new System.Drawing.Point(54, 148);
            this.labelProxyPassword.Name = "labelProxyPassword";
            this.labelProxyPassword.Size = new System.Drawing.Size(53, 13);
            this.labelProxyPassword.TabIndex = 999;
            this.labelProxyPassword.Text = "Password";
            // 
            // textBoxProxyPassword
            // 
            this.textBoxProxyPassword.Enabled = false;
            this.textBoxProxyPassword.Location = new System.Drawing.Point(115, 145);
            this.textBoxProxyPassword.Name = "textBoxProxyPassword";
            this.textBoxProxyPassword.Size = new System.Drawing.Size(197, 20);
            this.textBoxProxyPassword.TabIndex = 23;
            this.textBoxProxyPassword.UseSystemPasswordChar = true;
            this.textBoxProxyPassword.TextChanged += new System.EventHandler(this.textBoxProxyPassword_TextChanged);
            // 
            // buttonVerify
            // 
            this.buttonVerify.Location = new System.Drawing.Point(48, 429);
            this.buttonVerify.Name = "buttonVerify";
            this.buttonVerify.Size = new System.Drawing.Size(120, 23);
            this.buttonVerify.TabIndex = 24;
            this.buttonVerify.Text = "&Verify";
            this.buttonVerify.UseVisualStyleBackColor = true;
            this.buttonVerify.Click += new System.EventHandler(this.buttonVerify_Click);
            // 
            // labelServerUrl
            // 
            this.labelServerUrl.AutoSize = true;
            this.labelServerUrl.Location = new System.Drawing.Point(13, 23);
            this.labelServerUrl.Name = "labelServerUrl";
            this.labelServerUrl.Size = new System.Drawing.Size(63, 13);
            this.labelServerUrl.TabIndex = 999;
            this.labelServerUrl.Text = "Server URL";
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(242, 429);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(120, 23);
            this.buttonSave.TabIndex = 25;
            this.buttonSave.Text = "&Save and Exit";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // groupBoxAppServerInfo
            // 
            this.groupBoxAppServerInfo.Controls.Add(this.labelServerUsername);
            this.groupBoxAppServerInfo.Controls.Add(this.textBoxServerUsername);
            this.groupBoxAppServerInfo.Controls.Add(this.labelServerUrl);
            this.groupBoxAppServerInfo.Controls.Add(this.textBoxServerUrl);
            this.groupBoxAppServerInfo.Controls.Add(this.labelServerPassword);
            this.groupBoxAppServerInfo.Controls.Add(this.textBoxServerPassword);
            this.groupBoxAppServerInfo.Location = new System.Drawing.Point(5, 2);
            this.groupBoxAppServerInfo.Name = "groupBoxAppServerInfo";
            this.groupBoxAppServerInfo.Size = new System.Drawing.Size(390, 94);
            this.groupBoxAppServerInfo.TabIndex = 995;
            this.groupBoxAppServerInfo.TabStop = false;
            this.groupBoxAppServerInfo.Text = "Service Connection Information";
            // 
            // labelServerUsername
            // 
            this.labelServerUsername.AutoSize = true;
            this.labelServerUsername.Location = new System.Drawing.Point(21, 45);
            this.labelServerUsername.Name = "labelServerUsername";
            this.labelServerUsername.Size = new System.Drawing.Size(55, 13);
            this.labelServerUsername.TabIndex = 999;
            this.labelServerUsername.Text = "Username";
            // 
            // textBoxServerUsername
            // 
            this.textBoxServerUsername.Location = new System.Drawing.Point(82, 42);
            this.textBoxServerUsername.Name = "textBoxServerUsername";
            this.textBoxServerUsername.Size = new System.Drawing.Size(199, 20);
            this.textBoxServerUsername.TabIndex = 12;
            this.textBoxServerUsername.TextChanged += new System.EventHandler(this.textBoxServerUsername_TextChanged);
            // 
            // textBoxServerUrl
            // 
            this.textBoxServerUrl.Location = new System.Drawing.Point(82, 20);
            this.textBoxServerUrl.Name = "textBoxServerUrl";
            this.textBoxServerUrl.Size = new System.Drawing.Size(285, 20);
            this.textBoxServerUrl.TabIndex = 11;
            this.textBoxServerUrl.TextChanged += new System.EventHandler(this.textBoxServerUrl_TextChanged);
            // 
            // labelServerPassword
            // 
            this.labelServerPassword.AutoSize = true;
            this.labelServerPassword.Location = new System.Drawing.Point(23, 67);
            this.labelServerPassword.Name = "labelServerPassword";
            this.labelServerPassword.Size = new System.Drawing.Size(53, 13);
            this.labelServerPassword.TabIndex = 999;
            this.labelServerPassword.Text = "Password";
            // 
            // textBoxServerPassword
            // 
            this.textBoxServerPassword.Location = new System.Drawing.Point(82, 64);
            this.textBoxServerPassword.Name = "textBoxServerPassword";
            this.textBoxServerPassword.Size = new System.Drawing.Size(199, 20);
            this.textBoxServerPassword.TabIndex = 13;
            this.textBoxServerPassword.UseSystemPasswordChar = true;
            this.textBoxServerPassword.TextChanged += new System.EventHandler(this.textBoxServerPassword_TextChanged);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(242, 429);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(120, 23);
            this.buttonCancel.TabIndex = 26;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Visible = false;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // groupBoxSnmpInfo
            // 
            this.groupBoxSnmpInfo.Controls.Add(this.chkSnmp);
            this.groupBoxSnmpInfo.Controls.Add(this.labelSnmpPassword);
            this.groupBoxSnmpInfo.Controls.Add(this.textBoxSnmpPassword);
            this.groupBoxSnmpInfo.Controls.Add(this.labelSnmpUser);
            this.groupBoxSnmpInfo.Controls.Add(this.textBoxSnmpUser);
            this.groupBoxSnmpInfo.Controls.Add(this.comboBoxSnmpVersion);
            this.groupBoxSnmpInfo.Controls.Add(this.labelSnmpVersion);
            this.groupBoxSnmpInfo.Controls.Add(this.labelSnmpCommunity);
            this.groupBoxSnmpInfo.Controls.Add(this.textBoxSnmpCommunity);
            this.groupBoxSnmpInfo.Location = new System.Drawing.Point(5, 102);
            this.groupBoxSnmpInfo.Name = "groupBoxSnmpInfo";
            this.groupBoxSnmpInfo.Size = new System.Drawing.Size(390, 136);
            this.groupBoxSnmpInfo.TabIndex = 998;
            this.groupBoxSnmpInfo.TabStop = false;
            this.groupBoxSnmpInfo.Text = "SNMP";
            // 
            // chkSnmp
            // 
            this.chkSnmp.AutoSize = true;
            this.chkSnmp.Location = new System.Drawing.Point(43, 19);
            this.chkSnmp.Name = "chkSnmp";
            this.chkSnmp.Size = new System.Drawing.Size(183, 17);
            this.chkSnmp.TabIndex = 1008;
            this.chkSnmp.Text = "Connect to endpoints with SNMP";
            this.chkSnmp.UseVisualStyleBackColor = true;
            this.chkSnmp.CheckedChanged += new System.EventHandler(this.chkSnmp_CheckedChanged);
            // 
            // labelSnmpPassword
            // 
            this.labelSnmpPassword.AutoSize = true;
            this.labelSnmpPassword.Location = new System.Drawing.Point(23, 101);
            this.labelSnmpPassword.Name = "labelSnmpPassword";
            this.labelSnmpPassword.Size = new System.Drawing.Size(53, 13);
            this.labelSnmpPassword.TabIndex = 1007;
            this.labelSnmpPassword.Text = "Password";
            // 
            // textBoxSnmpPassword
            // 
            this.textBoxSnmpPassword.Location = new System.Drawing.Point(82, 98);
            this.textBoxSnmpPassword.Name = "textBoxSnmpPassword";
            this.textBoxSnmpPassword.Size = new System.Drawing.Size(199, 20);
            this.textBoxSnmpPassword.TabIndex = 17;
            this.textBoxSnmpPassword.TextChanged += new System.EventHandler(this.textBoxSnmpPassword_TextChanged);
            // 
            // labelSnmpUser
            // 
            this.labelSnmpUser.AutoSize = true;
            this.labelSnmpUser.Location = new System.Drawing.Point(47, 75);
            this.labelSnmpUser.Name = "labelSnmpUser";
            this.labelSnmpUser.Size = new System.Drawing.Size(29, 13);
            this.labelSnmpUser.TabIndex = 1005;
            this.labelSnmpUser.Text = "User";
            // 
            // textBoxSnmpUser
            // 
            this.textBoxSnmpUser.Location = new System.Drawing.Point(82, 72);
            this.textBoxSnmpUser.Name = "textBoxSnmpUser";
            this.textBoxSnmpUser.Size = new System.Drawing.Size(199, 20);
            this.textBoxSnmpUser.TabIndex = 16;
            this.textBoxSnmpUser.TextChanged += new System.EventHandler(this.textBoxSnmpUser_TextChanged);
            // 
            // comboBoxSnmpVersion
            // 
            this.comboBoxSnmpVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSnmpVersion.FormattingEnabled = true;
            this.comboBoxSnmpVersion.Items.AddRange(new object[] {
            "SNMPv2c"});
            this.comboBoxSnmpVersion.Location = new System.Drawing.Point(82, 45);
            this.comboBoxSnmpVersion.Name = "comboBoxSnmpVersion";
            this.comboBoxSnmpVersion.Size = new System.Drawing.Size(199, 21);
            this.comboBoxSnmpVersion.TabIndex = 14;
            this.comboBoxSnmpVersion.Text = "SNMPv2c";
            this.comboBoxSnmpVersion.SelectedIndexChanged += new System.EventHandler(this.comboBoxSnmpVersion_SelectedIndexChanged);
            // 
            // labelSnmpVersion
            // 
            this.labelSnmpVersion.AutoSize = true;
            this.labelSnmpVersion.Location = new System.Drawing.Point(34, 48);
            this.labelSnmpVersion.Name = "labelSnmpVersion";
            this.labelSnmpVersion.Size = new System.Drawing.Size(42, 13);
            this.labelSnmpVersion.TabIndex = 1002;
            this.labelSnmpVersion.Text = "Version";
            // 
            // labelSnmpCommunity
            // 
            this.labelSnmpCommunity.AutoSize = true;
            this.labelSnmpCommunity.Location = new System.Drawing.Point(18, 75);
            this.labelSnmpCommunity.Name = "labelSnmpCommunity";
            this.labelSnmpCommunity.Size = new System.Drawing.Size(58, 13);
            this.labelSnmpCommunity.TabIndex = 1001;
            this.labelSnmpCommunity.Text = "Community";
            // 
            // textBoxSnmpCommunity
            // 
            this.textBoxSnmpCommunity.Location = new System.Drawing.Point(82, 72);
            this.textBoxSnmpCommunity.Name = "textBoxSnmpCommunity";
            this.textBoxSnmpCommunity.Size = new System.Drawing.Size(199, 20);
            this.textBoxSnmpCommunity.TabIndex = 15;
            this.textBoxSnmpCommunity.TextChanged += new System.EventHandler(this.textBoxSnmpCommunity_TextChanged);
            // 
            // R2ServerConnectionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxSnmpInfo);
            this.Controls.Add(this.groupBoxProxyInfo);
            this.Controls.Add(this.buttonVerify);
            this.Controls.Add(this.groupBoxAppServerInfo);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonSave);
            this.Name = "R2ServerConnectionControl";
            this.Size = new System.Drawing.Size(400, 459);
            this.groupBoxProxyInfo.ResumeLayout(false);
            this.groupBoxProxyInfo.PerformLayout();
            this.groupBoxAppServerInfo.ResumeLayout(false);
            this.groupBoxAppServerInfo.PerformLayout();
            this.groupBoxSnmpInfo.ResumeLayout(false);
            this.groupBoxSnmpInfo.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.GroupBox groupBoxProxyInfo;
        private System.Windows.Forms.CheckBox chkProxy;
        private System.Windows.Forms.Label labelProxyPort;
        private System.Windows.Forms.TextBox textBoxProxyPort;
        private System.Windows.Forms.Label labelProxyUrl;
        private System.Windows.Forms.TextBox textBoxProxyUrl;
        private System.Windows.Forms.CheckBox chkProxyAuth;
        private System.Windows.Forms.Label labelProxyUsername;
        private System.Windows.Forms.TextBox textBoxProxyUsername;
        private System.Windows.Forms.Label labelProxyPassword;
        private System.Windows.Forms.TextBox textBoxProxyPassword;
        private System.Windows.Forms.Button buttonVerify;
        private System.Windows.Forms.Label labelServerUrl;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.GroupBox groupBoxAppServerInfo;
        private System.Windows.Forms.Label labelServerUsername;
        private System.Windows.Forms.TextBox textBoxServerUsername;
        private System.Windows.Forms.TextBox textBoxServerUrl;
        private System.Windows.Forms.Label labelServerPassword;
        private System.Windows.Forms.TextBox textBoxServerPassword;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.GroupBox groupBoxSnmpInfo;
        private System.Windows.Forms.Label labelSnmpPassword;
        private System.Windows.Forms.TextBox textBoxSnmpPassword;
        private System.Windows.Forms.Label labelSnmpUser;
        private System.Windows.Forms.TextBox textBoxSnmpUser;
        private System.Windows.Forms.ComboBox comboBoxSnmpVersion;
        private System.Windows.Forms.Label labelSnmpVersion;
        private System.Windows.Forms.Label labelSnmpCommunity;
        private System.Windows.Forms.TextBox textBoxSnmpCommunity;
        private System.Windows.Forms.CheckBox chkSnmp;
    }
}
