using System;
using System.Globalization;
using System.Net;
using System.Windows.Forms;

namespace Sellano.Common.UI
{
    /// <summary>
    /// Control for R2 and server connection settings
    /// </summary>
    public sealed partial class R2ServerConnectionControl : ResizableUserControl
    {
        /// <summary>
        /// Button text shown while a test runs; it is swapped back to the default afterwards.
        /// </summary>
        private const string VerifyButtonTextConnecting = "Connecting...";
        /// <summary>
        /// The ampersand makes V the keyboard mnemonic in WinForms.
        /// </summary>
        private const string VerifyButtonTextDefault = "&Verify";

        #region Private Members

        /// <summary>
        /// Null until LoadConfig gets a non-null config; until then, loading the UI, testing and
        /// saving do nothing.
        /// </summary>
        private R2Config _config;

        #endregion

        #region Events

        /// <summary>
        /// Raised with null sender and null args, only after Save returned without throwing.
        /// </summary>
        public event EventHandler OnEventSaveCompleted;

        /// <summary>
        /// Raised with this control as sender and the config in ConfigEventArgs. The handler should
        /// answer through OnConnectionSuccessful or OnConnectionFailed, which restore the Verify
        /// button.
        /// </summary>
        public event EventHandler OnTestConnection;

        public event EventHandler OnCancel;

        #endregion

        /// <summary>
        /// Registration must follow InitializeComponent, because each rule measures distances from
        /// the sizes the designer has just set.
        /// </summary>
        public R2ServerConnectionControl()
        {
            InitializeComponent();

            //register for resize
            RegisterControlForResize(groupBoxAppServerInfo, ResizeBehaviorType.GrowRight);
            RegisterControlForResize(groupBoxSnmpInfo, ResizeBehaviorType.GrowRight);
            RegisterControlForResize(groupBoxProxyInfo, ResizeBehaviorType.GrowRight);
            RegisterControlForResize(textBoxProxyPort, ResizeBehaviorType.GrowRight);
            RegisterControlForResize(textBoxProxyUrl, ResizeBehaviorType.GrowRight);
            RegisterControlForResize(textBoxProxyUsername, ResizeBehaviorType.GrowRight);
            RegisterControlForResize(textBoxProxyPassword, ResizeBehaviorType.GrowRight);
            RegisterControlForResize(textBoxSnmpCommunity, ResizeBehaviorType.GrowRight);
            RegisterControlForResize(textBoxSnmpUser, ResizeBehaviorType.GrowRight);
            RegisterControlForResize(textBoxSnmpPassword, ResizeBehaviorType.GrowRight);
            RegisterControlForResize(textBoxServerPassword, ResizeBehaviorType.GrowRight);
            RegisterControlForResize(textBoxServerUsername, ResizeBehaviorType.GrowRight);
            RegisterControlForResize(textBoxServerUrl, ResizeBehaviorType.GrowRight);
            RegisterControlForResize(textBoxServerPassword, ResizeBehaviorType.GrowRight);

            RegisterControlForResize(buttonVerify, ResizeBehaviorType.MoveDown);
            RegisterControlForResize(buttonSave, ResizeBehaviorType.MoveRightAndDown);
            RegisterControlForResize(buttonCancel, ResizeBehaviorType.MoveRightAndDown);
        }

        /// <summary>
        /// Provide access to the saved config 
        /// </summary>
        public void LoadConfig(R2Config config)
        {
            // A null config is ignored, so the previous config and field values stay.
            if (config == null)
            {
                return;
            }

            _config = config;
            InitializeUI();
        }

        #region Initialization

        /// <summary>
        /// Initialize the UI
        /// </summary>
        private void InitializeUI()
        {
            //validate that the config is valid, and bail if not
            if (_config == null)
            {
                return;
            }

            // Save starts disabled and is enabled only by a successful connection test.
            DisableSave();

            // Only a null URL gets the default; an empty string is kept as is.
            textBoxServerUrl.Text = _config.ServerUrl ?? "https://apps.example";
            textBoxServerUsername.Text = _config.ServerUsername;
            textBoxServerPassword.Text = _config.ServerPassword;

            textBoxProxyUrl.Text = _config.ProxyServer;
            textBoxProxyPort.Text = _config.ProxyPort;

            // if there is a settings saved for the proxy stuff, don't bother trying to ascertain
            // anything.
            chkProxy.Checked = !string.IsNullOrEmpty(textBoxProxyUrl.Text);
            
            textBoxProxyUsername.Text = _config.ProxyUsername;
            textBoxProxyPassword.Text = _config.ProxyPassword;

            // Auth is ticked only when the proxy is on and a username was saved.
            chkProxyAuth.Checked = chkProxy.Checked && !string.IsNullOrEmpty(textBoxProxyUsername.Text);

            // A null version means SNMP is off; the community, user and password are then not
            // loaded.
            if (_config.SnmpVersion != null)
            {
                chkSnmp.Checked = true;
                comboBoxSnmpVersion.Text = _config.SnmpVersion;
                textBoxSnmpCommunity.Text = _config.SnmpCommunity;
                textBoxSnmpUser.Text = _config.SnmpUser;
                textBoxSnmpPassword.Text = _config.SnmpPassword;
            }

            // This must run after the version is set, so the right SNMP fields are shown.
            UpdateSnmpTextBoxes();

            //proxy initialization
            InitProxyControl();
        }

        /// <summary>
        /// Show/hide the SNMP textboxes as appropriate for the currently specified SNMP version
        /// </summary>
        public void UpdateSnmpTextBoxes()
        {
            if (chkSnmp.Checked)
            {
                comboBoxSnmpVersion.Enabled = true;

                // Any other text, including empty, matches no case and leaves visibility as it
                // was. SNMPv2 is grouped with SNMPv3 and gets user and password, not community.
                switch (comboBoxSnmpVersion.Text)
                {
                    case "SNMPv1":
                    case "SNMPv2c":
                        labelSnmpCommunity.Visible = true;
                        textBoxSnmpCommunity.Visible = true;
                        labelSnmpUser.Visible = false;
                        textBoxSnmpUser.Visible = false;
                        labelSnmpPassword.Visible = false;
                        textBoxSnmpPassword.Visible = false;
                        break;
                    case "SNMPv2":
                    case "SNMPv3":
                        labelSnmpCommunity.Visible = false;
                        textBoxSnmpCommunity.Visible = false;
                        labelSnmpUser.Visible = true;
                        textBoxSnmpUser.Visible = true;
                        labelSnmpPassword.Visible = true;
                        textBoxSnmpPassword.Visible = true;
                        break;
                }
            }
            else
            {
                comboBoxSnmpVersion.Enabled = false;

                labelSnmpCommunity.Visible = false;
                textBoxSnmpCommunity.Visible = false;
                labelSnmpUser.Visible = false;
                textBoxSnmpUser.Visible = false;
                labelSnmpPassword.Visible = false;
                textBoxSnmpPassword.Visible = false;
            }
        }

        /// <summary>
        /// Persist config to file
        /// </summary>
        public void SaveServerConfigFromUI()
        {
            try
            {
                // Save writes what TestConnection last copied into _config, not the current field
                // values. Any edit disables Save until a new test succeeds, so only tested values
                // get written.
                if (_config == null)
                {
                    return;
                }

                _config.Save();

                if (OnEventSaveCompleted != null)
                {
                    OnEventSaveCompleted(null, null);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Only this exception is handled; other exceptions reach the caller. The
                // completion event is not raised in either case.
                MessageBox.Show(
                    "Unauthorized access. Please try again with the appropriate permissions.");
            }
        }

        /// <summary>
        /// Configure the UI to show a "Cancel" button in place of the "Save and exit" button.
        /// </summary>
        public void ShowCancelButton()
        {
            buttonSave.Visible = false;
            buttonCancel.Visible = true;
        }

        #endregion

        #region Proxy Initialization

        /// <summary>
        /// In the case when we can auto-populate some reasonable default proxy settings, do so.
        /// </summary>
        private void AutoFillDefaultProxySettings()
        {
            // if proxy settings do not exist in the config, try reading them from the system settings.
            if (chkProxy.Checked && string.IsNullOrEmpty(textBoxProxyUrl.Text))
            {
                // Used only when the proxy box is ticked with no URL, so a saved proxy is never
                // overwritten.
                WebProxy webProxy = WebProxy.GetDefaultProxy();

                //only save if there is something to save 
                if (webProxy.Address != null)
                {
                    // Only host and port are kept; the scheme and path of the system proxy address
                    // are dropped. For example, a proxy address with host gw and port 8080 fills
                    // "gw" and "8080".
                    textBoxProxyUrl.Text = webProxy.Address.Host;
                    // The invariant culture keeps the port free of group separators, for example
                    // "8080" rather than "8,080".
                    textBoxProxyPort.Text = webProxy.Address.Port.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Initializes UI elements for proxy
        /// </summary>
        private void InitProxyControl()
        {
            AutoFillDefaultProxySettings();

            //initialize UI based on data read
            chkProxyAuth.Enabled = textBoxProxyUrl.Enabled = textBoxProxyPort.Enabled = chkProxy.Checked;

            // Unticking the proxy also clears auth, so TestConnection then stores null proxy
            // credentials.
            chkProxyAuth.Checked = chkProxy.Checked && !string.IsNullOrEmpty(textBoxProxyUsername.Text);
            textBoxProxyUsername.Enabled = textBoxProxyPassword.Enabled = chkProxyAuth.Checked && chkProxy.Checked;
        }

        #endregion

        #region Helpers

        private void EnableSave()
        {
            EnableSave(true);
        }

        private void DisableSave()
        {
            EnableSave(false);
        }

        private void EnableSave(bool enabled)
        {
            buttonSave.Enabled = enabled;
        }

        /// <summary>
        /// Should the "Save" button be shown (or instead, the control shows a "Cancel" button (i.e. it
        /// is being used in "Settings" mode).
        /// </summary>
        /// <param name="show"></param>
        public void ShowSave(bool show)
        {
            buttonSave.Visible = show;
        }

        /// <summary>
        /// Transition the Verify button from "ready to connect" to "connecting..." if <paramref name="bConnecting"/> is true;
        /// and vice-versa. The Verify button stays disabled until the config is modified.
        /// </summary>
        /// <param name="bConnecting">Widget state to transition to.</param>
        private void TransitionToConnectingState(bool bConnecting)
        {
            // Verify is disabled in both states and is re-enabled only by an edit, so unchanged
            // settings are not tested twice.
            Cursor.Current = (bConnecting) ? Cursors.WaitCursor : Cursors.Default;
            buttonVerify.Text = (bConnecting) ? VerifyButtonTextConnecting : VerifyButtonTextDefault;
            buttonVerify.Enabled = false;
        }

        /// <summary>
        /// Save the presently-configured UI values into config file, and re-disable the Save UI
        /// </summary>
        private void SaveConfigSettings()
        {
            SaveServerConfigFromUI();

            // Save is disabled even when the save failed with an access error.
            DisableSave();
        }

        #endregion

        #region UI Events


        /// <summary>
        /// This callback is generally called from a UI event handler, upon successful connection.
        /// </summary>
        /// <param name="showDialog">indicates whether to show the success dialog.</param>
        public void OnConnectionSuccessful(bool showDialog)
        {
            TransitionToConnectingState(false);
            // This is the only place that enables Save.
            EnableSave();
            if (showDialog)
            {
                MessageBox.Show("Server connection successful!");
            }
        }

        /// <summary>
        /// This callback is generally called from a UI event handler, upon connection failure.
        /// </summary>
        /// <param name="additionalInfo">if specified, additional failure info</param>
        public void OnConnectionFailed(string additionalInfo)
        {
            TransitionToConnectingState(false);
            DisableSave();
            string failureMessage = string.IsNullOrEmpty(additionalInfo) 
                ? "Server connection failed."
                : "Server connection failed: " + additionalInfo;
            MessageBox.Show(failureMessage);
        }

        /// <summary>
        /// Do front-end validation of all inputs; if validation fails, show a message box containing
        /// the error, otherwise send back true.
        /// </summary>
        /// <returns>True if validation passes, otherwise show error and return false</returns>
        private bool ValidateServerInfoUI()
        {
            bool success = true;
            string error = "";
            // Only empty text fails; whitespace passes. All missing fields are reported together
            // in one message.
            if (textBoxServerUrl.Text.Length <= 0)
            {
                error += "Please enter a server URL.\n";
                success = false;
            }

            if (textBoxServerUsername.Text.Length <= 0)
            {
                error += "Please enter a username.\n";
                success = false;
            }

            if (textBoxServerPassword.Text.Length <= 0)
            {
                error += "Please enter a password.\n";
                success = false;
            }

            if (!success)
            {
                MessageBox.Show(error);
            }

            return success;
        }

        /// <summary>
        /// Perform testing the connection
        /// </summary>
        private void TestConnection()
        {
            // Perform front-end validation before background validation.
            if (!ValidateServerInfoUI())
            {
                return;
            }

            //validate that the config is valid, and bail if not
            if (_config == null)
            {
                return;
            }

            // Values are written into _config before the test, so they stay there even if the test
            // fails. They reach the file only through Save.
            _config.ServerUrl = textBoxServerUrl.Text;
            _config.ServerUsername = textBoxServerUsername.Text;
            _config.ServerPassword = textBoxServerPassword.Text;

            // Proxy values are nulled when their box is unticked; null is what marks them as
            // unused.
            _config.ProxyServer = chkProxy.Checked ? textBoxProxyUrl.Text : null;
            _config.ProxyPort = chkProxy.Checked ? textBoxProxyPort.Text : null;
            _config.ProxyUsername = chkProxyAuth.Checked ? textBoxProxyUsername.Text : null;
            _config.ProxyPassword = chkProxyAuth.Checked ? textBoxProxyPassword.Text : null;

            _config.SnmpVersion = chkSnmp.Checked ? comboBoxSnmpVersion.Text : null;
            // SNMP credentials are copied even when SNMP is off; only a null version marks SNMP as
            // disabled.
            _config.SnmpCommunity = textBoxSnmpCommunity.Text;
            _config.SnmpUser = textBoxSnmpUser.Text;
            _config.SnmpPassword = textBoxSnmpPassword.Text;

            // Disable during the wait
            TransitionToConnectingState(true);

            // Test connection off of the UI thread, and get notified in call back
            if (OnTestConnection != null)
            {
                OnTestConnection(this, new ConfigEventArgs(_config));
            }

        }

        #endregion

        #region Server Connection and App Server Connection UI Events
        private void textBoxServerUrl_TextChanged(object sender, EventArgs e)
        {
            OnConfigInfoModified();
        }

        private void textBoxServerUsername_TextChanged(object sender, EventArgs e)
        {
            OnConfigInfoModified();
        }

        private void textBoxServerPassword_TextChanged(object sender, EventArgs e)
        {
            OnConfigInfoModified();
        }
        #endregion

        #region Proxy UI Events

        private void chkProxy_CheckedChanged(object sender, EventArgs e)
        {
            // Re-running the proxy setup fills the system proxy when the box is ticked with an
            // empty URL, and clears auth when it is unticked.
            InitProxyControl();
            OnConfigInfoModified();
        }

        private void txtProxyServer_TextChanged(object sender, EventArgs e)
        {
            OnConfigInfoModified();
        }

        private void txtProxyPort_TextChanged(object sender, EventArgs e)
        {
            OnConfigInfoModified();
        }

        private void chkProxyAuth_CheckedChanged(object sender, EventArgs e)
        {
            // This follows the auth box alone. The auth box itself is enabled only while the proxy
            // is on.
            textBoxProxyUsername.Enabled = textBoxProxyPassword.Enabled = chkProxyAuth.Checked;
            OnConfigInfoModified();
        }

        private void textBoxProxyUsername_TextChanged(object sender, EventArgs e)
        {
            OnConfigInfoModified();
        }

        private void textBoxProxyPassword_TextChanged(object sender, EventArgs e)
        {
            OnConfigInfoModified();
        }
        #endregion

        #region SNMP UI Events
        private void textBoxSnmpCommunity_TextChanged(object sender, EventArgs e)
        {
            OnConfigInfoModified();
        }

        private void textBoxSnmpUser_TextChanged(object sender, EventArgs e)
        {
            OnConfigInfoModified();
        }

        private void textBoxSnmpPassword_TextChanged(object sender, EventArgs e)
        {
            OnConfigInfoModified();
        }
        #endregion

        #region Test/Save/Cancel UI Events

        private void buttonVerify_Click(object sender, EventArgs e)
        {
            TestConnection();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            SaveConfigSettings();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (OnCancel != null)
            {
                // Raised with null EventArgs.
                OnCancel(this, null);
            }
        }
        #endregion

        #region SNMP Version UI Events
        /// <summary>
        /// Visibility is updated first, then the change counts as an edit.
        /// </summary>
        private void comboBoxSnmpVersion_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateSnmpTextBoxes();
            OnConfigInfoModified();
        }

        private void chkSnmp_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSnmpTextBoxes();
            OnConfigInfoModified();
        }
        #endregion

        /// <summary>
        /// Called when a user has modified config information
        /// </summary>
        private void OnConfigInfoModified()
        {
            // Every edit allows a new test and withdraws Save, so Save never writes values that
            // were not tested.
            buttonVerify.Enabled = true;
            DisableSave();
        }
    }
}
