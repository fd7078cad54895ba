/*
 * Windows Forms panel that edits proxy settings, copying them between its controls and a
 * ProxyOptionsData object. The host sets OptionsPage before calling Initialize, which loads the
 * page's current Options into the controls and then links the enable checkbox to the enabled state
 * of the other inputs. PushToPage writes the control values back to an options object. The port
 * box accepts only digit and control keys while typing.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DotVVM.Integration.VisualStudio.Common.Options;

namespace DotVVM.Integration.VisualStudio.VSShared.ToolsOptions.Control
{
    public class ProxyOptions : UserControl
    {
        private IContainer components;
        private TextBox usernameBox;
        private GroupBox loginGroup;
        private Label passwordLabel;
        private Label usernameLabel;
        private TextBox passwordBox;
        private CheckBox enableCheckbox;
        private CheckBox bypassLocal;
        private Label urlLabel;
        private TextBox urlBox;
        private Label portLabel;
        private TextBox portBox;
        private GroupBox networkGroup;

        public ProxyOptions()
        {
            InitializeComponent();
        }
        
        public DotvvmProxyOptionsPage OptionsPage { get; set; }

        public void Initialize()
        {
            // Loading runs before the handler is attached; PullFromPage sets the enabled state
            // itself.
            PullFromPage(OptionsPage.Options);
            enableCheckbox.CheckedChanged += (sender, args) => SetEnabled(enableCheckbox.Checked);
        }

        public void PullFromPage(ProxyOptionsData pageOptions)
        {
            // With null options the proxy is shown as disabled, and the text fields keep whatever
            // they held.
            if(pageOptions == null)
            {
                enableCheckbox.Checked = false;
                SetEnabled(false);
                return;
            }

            SetEnabled(pageOptions.Enabled);
            enableCheckbox.Checked = pageOptions.Enabled;
            bypassLocal.Checked = pageOptions.BypassOnLocal;
            usernameBox.Text = pageOptions.Username;
            passwordBox.Text = pageOptions.Password;
            urlBox.Text = pageOptions.Url;
            portBox.Text = pageOptions.Port;
        }

        /// <summary>
        /// Expects a non-null pageOptions; every field is overwritten from the current control
        /// state.
        /// </summary>
        public void PushToPage(ProxyOptionsData pageOptions)
        {
            pageOptions.Enabled = enableCheckbox.Checked;
            pageOptions.BypassOnLocal = bypassLocal.Checked;
            pageOptions.Username = usernameBox.Text;
            pageOptions.Password = passwordBox.Text;
            pageOptions.Url = urlBox.Text;
            pageOptions.Port = portBox.Text;
        }

        private void SetEnabled(bool value)
        {                                             
            // Only the inner inputs are toggled; the enable checkbox stays active so the user can
            // switch the proxy back on.
            usernameBox.Enabled = passwordBox.Enabled = bypassLocal.Enabled= urlBox.Enabled = portBox.Enabled =  value;
        }

        private void portBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting Handled to true drops the key, so letters never reach the box while
            // Backspace and other control keys still work.
            e.Handled = Char.IsDigit(e.KeyChar) || Char.IsControl(e.KeyChar) ? false : true;
        }

        #region Form Handling

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and places the login and connection fields in two group boxes below
        /// the two checkboxes; it also wires the port box key filter.
        /// </summary>
        private void InitializeComponent()
        {
            this.usernameBox = new System.Windows.Forms.TextBox();
            this.loginGroup = new System.Windows.Forms.GroupBox();
            this.passwordBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.usernameLabel = new System.Windows.Forms.Label();
            this.enableCheckbox = new System.Windows.Forms.CheckBox();
            this.bypassLocal = new System.Windows.Forms.CheckBox();
            this.urlLabel = new System.Windows.Forms.Label();
            this.urlBox = new System.Windows.Forms.TextBox();
            this.portLabel = new System.Windows.Forms.Label();
            this.portBox = new System.Windows.Forms.TextBox();
            this.networkGroup = new System.Windows.Forms.GroupBox();
            this.loginGroup.SuspendLayout();
            this.networkGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // usernameBox
            // 
            this.usernameBox.Location = new System.Drawing.Point(127, 27);
            this.usernameBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.usernameBox.Name = "usernameBox";
            this.usernameBox.Size = new System.Drawing.Size(292, 26);
            this.usernameBox.TabIndex = 0;
            // 
            // loginGroup
            // 
            this.loginGroup.Controls.Add(this.usernameBox);
            this.loginGroup.Controls.Add(this.passwordBox);
            this.loginGroup.Controls.Add(this.passwordLabel);
            this.loginGroup.Controls.Add(this.usernameLabel);
            this.loginGroup.Location = new System.Drawing.Point(3, 63);
            this.loginGroup.Name = "loginGroup";
            this.loginGroup.Size = new System.Drawing.Size(442, 106);
            this.loginGroup.TabIndex = 2;
            this.loginGroup.TabStop = false;
            this.loginGroup.Text = "Login details";
            // 
            // passwordBox
            // 
            this.passwordBox.Location = new System.Drawing.Point(127, 62);
            this.passwordBox.Name = "passwordBox";
            this.passwordBox.PasswordChar = '●';
            this.passwordBox.Size = new System.Drawing.Size(292, 26);
            this.passwordBox.TabIndex = 1;
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(37, 65);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(82, 20);
            this.passwordLabel.TabIndex = 3;
            this.passwordLabel.Text = "Password:";
            // 
            // usernameLabel
            // 
            this.usernameLabel.AutoSize = true;
            this.usernameLabel.Location = new System.Drawing.Point(37, 30);
            this.usernameLabel.Name = "usernameLabel";
            this.usernameLabel.Size = new System.Drawing.Size(87, 20);
            this.usernameLabel.TabIndex = 2;
            this.usernameLabel.Text = "Username:";
            // 
            // enableCheckbox
            // 
            this.enableCheckbox.AutoSize = true;
            this.enableCheckbox.Location = new System.Drawing.Point(13, 3);
            this.enableCheckbox.Name = "enableCheckbox";
            this.enableCheckbox.Size = new System.Drawing.Size(126, 24);
            this.enableCheckbox.TabIndex = 0;
            this.enableCheckbox.Text = "Enable proxy";
            this.enableCheckbox.UseVisualStyleBackColor = true;
            // 
            // bypassLocal
            // 
            this.bypassLocal.AutoSize = true;
            this.bypassLocal.Location = new System.Drawing.Point(13, 33);
            this.bypassLocal.Name = "bypassLocal";
            this.bypassLocal.Size = new System.Drawing.Size(186, 24);
            this.bypassLocal.TabIndex = 1;
            this.bypassLocal.Text = "Bypass proxy on local";
            this.bypassLocal.UseVisualStyleBackColor = true;
            // 
            // urlLabel
            // 
            this.urlLabel.AutoSize = true;
            this.urlLabel.Location = new System.Drawing.Point(37, 34);
            this.urlLabel.Name = "urlLabel";
            this.urlLabel.Size = new System.Drawing.Size(46, 20);
            this.urlLabel.TabIndex = 2;
            this.urlLabel.Text = "URL:";
            // 
            // urlBox
            // 
            this.urlBox.Location = new System.Drawing.Point(127, 31);
            this.urlBox.Name = "urlBox";
            this.urlBox.Size = new System.Drawing.Size(292, 26);
            this.urlBox.TabIndex = 0;
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.Location = new System.Drawing.Point(37, 67);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(42, 20);
            this.portLabel.TabIndex = 3;
            this.portLabel.Text = "Port:";
            // 
            // portBox
            // 
            this.portBox.Location = new System.Drawing.Point(127, 64);
            this.portBox.Name = "portBox";
            this.portBox.Size = new System.Drawing.Size(84, 26);
            this.portBox.TabIndex = 1;
            this.portBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.portBox_KeyPress);
            // 
            // networkGroup
            // 
            this.networkGroup.Controls.Add(this.urlBox);
            this.networkGroup.Controls.Add(this.urlLabel);
            this.networkGroup.Controls.Add(this.portBox);
            this.networkGroup.Controls.Add(this.portLabel);
            this.networkGroup.Location = new System.Drawing.Point(3, 175);
            this.networkGroup.Name = "networkGroup";
            this.networkGroup.Size = new System.Drawing.Size(442, 110);
            this.networkGroup.TabIndex = 3;
            this.networkGroup.TabStop = false;
            this.networkGroup.Text = "Connection details";
            // 
            // ProxyOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.enableCheckbox);
            this.Controls.Add(this.bypassLocal);
            this.Controls.Add(this.loginGroup);
            this.Controls.Add(this.networkGroup);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "ProxyOptions";
            this.Size = new System.Drawing.Size(452, 293);
            this.loginGroup.ResumeLayout(false);
            this.loginGroup.PerformLayout();
            this.networkGroup.ResumeLayout(false);
            this.networkGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
