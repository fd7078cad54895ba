namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore.Styles
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "18.0.0.0")]
    public class AppCss : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = "Styles\\app.css";
            WriteLines(
                "@layer theme, base, components, utilities;",
                "",
                "@import \"tailwindcss/theme.css\" layer(theme);");
            if (!ViewModel.AddTailwindUi)
            {
                WriteLines(
                    "/* when using DotVVM.Controls.Tailwind, remove the preflight layer to prevent breaking control styles */",
                    "@import \"tailwindcss/preflight.css\" layer(base);");
            }
            WriteLines(
                "@import \"tailwindcss/utilities.css\" layer(utilities);",
                "",
                "@source \"../Views/**/*.{dothtml,dotmaster,dotcontrol}\";",
                "@source \"../Controls/**/*.{dotcontrol}\";");
            return GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get
            {
                return ViewModel.AddTailwind;
            }
        }

        public AppCss()
        {
        }

        private void WriteLines(params string[] lines)
        {
            foreach (var line in lines)
            {
                Write(line + "\r\n");
            }
        }
    }
}
