/*
 * Provides a WinForms Tools-Options panel for the compiler settings, bound to a
 * DotvvmCompilerOptionsPage. Initialize copies the page's options into the checkboxes and hooks
 * the enable toggle. PullFromPage and PushToPage then move values between the controls and a
 * CompilerOptionsData object. The two dependent checkboxes can be used only while the main
 * checkbox is checked.
 */
using DotVVM.Integration.VisualStudio.Common.Options;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DotVVM.Integration.VisualStudio.VSShared.ToolsOptions.Control
{
    public class CompilerOptions : System.Windows.Forms.UserControl
    {
        public CompilerOptions() 
        {
            InitializeComponent();
        }

        public DotvvmCompilerOptionsPage OptionsPage { get; set; }

        /// <summary>
        /// OptionsPage must be set before this call, because its Options are read right away.
        /// </summary>
        public void Initialize()
        {
            this.PullFromPage(OptionsPage.Options);
            this.enableCheckbox.CheckedChanged += (sender, args) =>
            {
                SetEnabled(this.enableCheckbox.Checked);
            };
        }

        public void PullFromPage(CompilerOptionsData pageOptions)
        {
            // Without data, the panel shows the compiler as enabled with its dependent checkboxes
            // active, and leaves their checked state as it is.
            if (pageOptions == null)
            {
                this.enableCheckbox.Checked = true;
                SetEnabled(true);
                return;
            }

            
            SetEnabled(pageOptions.Enabled);
            this.enableCheckbox.Checked = pageOptions.Enabled;
            this.resolveConfiguration.Checked = pageOptions.ResolveConfiguration;
            this.checkViews.Checked = pageOptions.CheckViewsForErrors;
        }

        /// <summary>
        /// Writes into the object passed in, so the caller sees the checkbox values in that object
        /// afterwards.
        /// </summary>
        public void PushToPage(CompilerOptionsData pageOptions)
        {
            pageOptions.Enabled = this.enableCheckbox.Checked;
            pageOptions.ResolveConfiguration = this.resolveConfiguration.Checked;
            pageOptions.CheckViewsForErrors = this.checkViews.Checked;
        }

        private void SetEnabled(bool enabled)
        {
            this.resolveConfiguration.Enabled = this.checkViews.Enabled = enabled;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox enableCheckbox;
        private System.Windows.Forms.CheckBox resolveConfiguration;
        private System.Windows.Forms.CheckBox checkViews;
        private System.Windows.Forms.CheckBox isolateVisualStudioProfiles;

        /// <summary>
        /// Lays out the visible checkboxes in one column at y = 4, 28 and 52.
        /// </summary>
        private void InitializeComponent()
        {
            this.enableCheckbox = new System.Windows.Forms.CheckBox();
            this.resolveConfiguration = new System.Windows.Forms.CheckBox();
            this.checkViews = new System.Windows.Forms.CheckBox();
            this.isolateVisualStudioProfiles = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // checkBox1
            // 
            this.enableCheckbox.AutoSize = true;
            this.enableCheckbox.Location = new System.Drawing.Point(4, 4);
            this.enableCheckbox.Name = "checkBox1";
            this.enableCheckbox.Size = new System.Drawing.Size(80, 17);
            this.enableCheckbox.TabIndex = 0;
            this.enableCheckbox.Text = "Enable compiler";
            this.enableCheckbox.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            this.resolveConfiguration.AutoSize = true;
            this.resolveConfiguration.Location = new System.Drawing.Point(4, 28);
            this.resolveConfiguration.Name = "checkBox2";
            this.resolveConfiguration.Size = new System.Drawing.Size(80, 17);
            this.resolveConfiguration.TabIndex = 1;
            this.resolveConfiguration.Text = "Resolve compiler configuration";
            this.resolveConfiguration.UseVisualStyleBackColor = true;
            // 
            // checkBox3
            // 
            this.checkViews.AutoSize = true;
            this.checkViews.Location = new System.Drawing.Point(4, 52);
            this.checkViews.Name = "checkBox3";
            this.checkViews.Size = new System.Drawing.Size(80, 17);
            this.checkViews.TabIndex = 2;
            this.checkViews.Text = "Check Views for errors";
            this.checkViews.UseVisualStyleBackColor = true;
            // 
            // isolateVisualStudioProfiles
            // 
            this.isolateVisualStudioProfiles.AutoSize = true;
            this.isolateVisualStudioProfiles.Location = new System.Drawing.Point(4, 52);
            this.isolateVisualStudioProfiles.Name = "isolateVisualStudioProfiles";
            this.isolateVisualStudioProfiles.Size = new System.Drawing.Size(80, 17);
            this.isolateVisualStudioProfiles.TabIndex = 2;
            this.isolateVisualStudioProfiles.Text = "Check Views for errors";
            this.isolateVisualStudioProfiles.UseVisualStyleBackColor = true;
            // 
            // CompilerOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkViews);
            this.Controls.Add(this.resolveConfiguration);
            this.Controls.Add(this.enableCheckbox);
            this.Name = "CompilerOptions";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
