using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin.ViewModels
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class MasterPageViewModel : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("ViewModels", "MasterPageViewModel.cs");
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
                    "using Microsoft.AspNet.Identity;");
            }

            Write("\r\nnamespace ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            WriteLines(
                ".ViewModels",
                "{",
                "    public class MasterPageViewModel : DotvvmViewModelBase",
                "    {");
            if (ViewModel.AddAuthentication)
            {
                WriteLines(
                    "\t\tpublic void SignOut()",
                    "        {",
                    "            Context.GetAuthentication().SignOut(DefaultAuthenticationTypes.ApplicationCookie);",
                    "            Context.RedirectToRoute(\"Default\", null, false, false);",
                    "        }");
            }
            WriteLines(
                "    }",
                "}");
            return GenerationEnvironment.ToString();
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
