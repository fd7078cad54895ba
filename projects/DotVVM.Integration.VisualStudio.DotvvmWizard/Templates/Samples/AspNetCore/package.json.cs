namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore
{
    using System.Text;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\package.json.cs"
    [GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "18.0.0.0")]
    public class PackageJson : BaseTemplate
    {
#line hidden
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            this.FilePath = "package.json";
            this.Write("{\r\n  \"devDependencies\": {\r\n    \"@tailwindcss/cli\": \"^4.3.1\",\r\n    \"tailw" +
                    "indcss\": \"^4.3.1\"\r\n  },\r\n  \"type\": \"module\",\r\n  \"scripts\": {\r\n    \"build\": " +
                    "\"npm run build:css\",\r\n    \"build:css\": \"tailwindcss -i ./Styles/app.css -o ./wwwr" +
                    "oot/app.css --minify\"\r\n  }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject => ViewModel.AddTailwind;

        public override Encoding Encoding => Encoding.ASCII;
    }
}
