// The host's job for a Tools > Options page of the package, run as Visual Studio runs one: the page is created and
// loads its settings, its window is shown in a form, the user's input goes into the window's controls, Apply saves the
// settings, and a new page loads them again. WinForms needs a display (under Mono, Xvfb: xvfb-run -a).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed partial class Jobs
    {
        /// <summary>
        /// The option page the package registers under the name (ProvideOptionPage, e.g. "Compiler" or "Proxy" under
        /// "DotVVM"). Each value is "control=value": the name of an input of the page's window (a check box gets true
        /// or false, a text box the text). Prints the inputs as shown, then the options a new page loads after Apply.
        /// </summary>
        public IList<string> OptionsPage(string name, IEnumerable<string> values)
        {
            var registration = typeof(DotvvmPackage).GetCustomAttributes<ProvideOptionPageAttribute>()
                .FirstOrDefault(a => string.Equals(a.PageName, name, StringComparison.OrdinalIgnoreCase));
            if (registration == null)
                return new[] { $"No option page {name}." };

            var lines = new List<string>();
            var page = OpenOptionsPage(registration.PageType);
            // Visual Studio asks the page for its window (the protected Window property) and hosts it in the dialog.
            var window = (Control)typeof(DialogPage).GetProperty("Window", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
            using (var form = new Form { Text = $"Options - {registration.CategoryName} - {registration.PageName}" })
            {
                form.Controls.Add(window);
                form.Show();
                Application.DoEvents();
                var inputs = window.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(f => typeof(CheckBox).IsAssignableFrom(f.FieldType) || typeof(TextBox).IsAssignableFrom(f.FieldType))
                    .Select(f => (f.Name, Input: (Control)f.GetValue(window)))
                    .Where(i => i.Input.Parent != null)
                    .ToDictionary(i => i.Name, i => i.Input, StringComparer.OrdinalIgnoreCase);
                lines.AddRange(inputs.Select(i => $"shown {i.Key}: {Describe(i.Value)}"));
                foreach (var value in values)
                {
                    var parts = value.Split(new[] { '=' }, 2);
                    if (parts.Length < 2 || !inputs.TryGetValue(parts[0], out var input))
                        throw new ArgumentException($"options: no input {parts[0]} on the page {name}.");
                    if (input is CheckBox box) box.Checked = bool.Parse(parts[1]);
                    else input.Text = parts[1];
                    Application.DoEvents();
                    lines.Add($"set {parts[0]}: {Describe(input)}");
                }
                // Apply (OK) in the dialog.
                page.SaveSettingsToStorage();
                form.Close();
            }

            var reloaded = OpenOptionsPage(registration.PageType);
            var options = registration.PageType.GetProperty("Options").GetValue(reloaded);
            lines.AddRange(options.GetType().GetProperties().Select(p => $"loaded {p.Name}: {p.GetValue(options)}"));
            return lines;
        }

        private static DialogPage OpenOptionsPage(Type pageType)
        {
            var page = (DialogPage)Activator.CreateInstance(pageType);
            page.LoadSettingsFromStorage();
            return page;
        }

        private static string Describe(Control input)
            => input is CheckBox box ? $"{box.Checked}{(box.Enabled ? "" : " (disabled)")}" : $"{input.Text}{(input.Enabled ? "" : " (disabled)")}";
    }
}
