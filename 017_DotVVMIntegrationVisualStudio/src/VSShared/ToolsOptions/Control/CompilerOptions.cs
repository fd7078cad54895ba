/*
 * A WinForms panel for the compiler options page, with an enable checkbox that governs two
 * dependent checkboxes. Initialize must run after OptionsPage is set: it loads the page's current
 * options through PullFromPage and then hooks the enable checkbox so toggling it enables or
 * disables the other two. PullFromPage and PushToPage copy values between the checkboxes and a
 * CompilerOptionsData in opposite directions.
 */
using DotVVM.Integration.VisualStudio.Common.Options;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DotVVM.Integration.VisualStudio.VSShared.ToolsOptions.Control
{
    public class CompilerOptions: UserControl
    {
        public CompilerOptions()
        {
            InitializeComponent();
        }

        public DotvvmCompilerOptionsPage OptionsPage {get;set;}

        public void Initialize() {
            PullFromPage(OptionsPage.Options);
            // The handler is attached after the initial pull, so assignments made inside
            // PullFromPage do not fire it; PullFromPage calls SetEnabled itself instead.
            this.enableCheckbox.CheckedChanged += (sender, args) => {
                SetEnabled(enableCheckbox.Checked);
            };
        }

        public void PullFromPage(CompilerOptionsData pageOptions) {
            // With no options the panel shows the compiler enabled and leaves the two dependent
            // checkboxes at their current checked state.
            if (pageOptions == null) {
                enableCheckbox.Checked = true;
                SetEnabled(true);
            } else {
                SetEnabled(pageOptions.Enabled);
                enableCheckbox.Checked = pageOptions.Enabled;
                resolveConfiguration.Checked = pageOptions.ResolveConfiguration;
                checkViews.Checked = pageOptions.CheckViewsForErrors;
            }
        }

        /// <summary>
        /// Writes into the given object rather than returning a new one, so pageOptions must not be
        /// null.
        /// </summary>
        public void PushToPage(CompilerOptionsData pageOptions) {
            pageOptions.Enabled = enableCheckbox.Checked;
            pageOptions.ResolveConfiguration = resolveConfiguration.Checked;
            pageOptions.CheckViewsForErrors = checkViews.Checked;
        }

        private void SetEnabled(bool enabled) {
            // Only the dependent checkboxes change; the enable checkbox itself always stays
            // clickable.
            resolveConfiguration.Enabled = checkViews.Enabled = enabled;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.enableCheckbox = new System.Windows.Forms.CheckBox();
            this.resolveConfiguration = new System.Windows.Forms.CheckBox();
            this.checkViews = new System.Windows.Forms.CheckBox();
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


        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.CheckBox enableCheckbox;
        private System.Windows.Forms.CheckBox resolveConfiguration;
        private System.Windows.Forms.CheckBox checkViews;
    }
}
