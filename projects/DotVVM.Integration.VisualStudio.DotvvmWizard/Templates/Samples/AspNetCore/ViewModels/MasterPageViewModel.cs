using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore.ViewModels
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class MasterPageViewModel : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("ViewModels", "MasterPageViewModel.cs");
            var rootNamespace = ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace);
            WriteLines(
                "using System;",
                "using System.Collections.Generic;",
                "using System.Linq;",
                "using System.Text;",
                "using System.Threading.Tasks;",
                "using DotVVM.Framework.ViewModel;");
            if (ViewModel.AddAuthentication)
            {
                WriteLines(
                    "using DotVVM.Framework.Hosting;",
                    "using Microsoft.AspNetCore.Identity;");
            }
            WriteLines(
                "",
                "namespace " + rootNamespace + ".ViewModels",
                "{",
                "    public class MasterPageViewModel : DotvvmViewModelBase",
                "    {",
                "");
            if (ViewModel.AddAuthentication)
            {
                WriteLines(
                    "\t\tpublic async Task SignOut()",
                    "        {",
                    "            await Context.GetAuthentication().SignOutAsync(IdentityConstants.ApplicationScheme);",
                    "            Context.RedirectToRoute(\"Default\", allowSpaRedirect: false);",
                    "        }");
            }
            WriteLines(
                "",
                "    }",
                "}");
            return GenerationEnvironment.ToString();
        }

        public MasterPageViewModel()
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
