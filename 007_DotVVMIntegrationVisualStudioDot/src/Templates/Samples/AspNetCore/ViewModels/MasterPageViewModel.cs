/*
 * Builds the C# source for the master page view model, the base class of the generated
 * DefaultViewModel, and returns it. Without authentication it emits an empty class deriving from
 * DotvvmViewModelBase. With authentication it adds a SignOut command plus the using directives
 * that command needs.
 */
using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore.ViewModels
{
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
                "using DotVVM.Framework.ViewModel;");
            // These namespaces are only needed by the SignOut method emitted below, so they are
            // written under the same flag.
            if (ViewModel.AddAuthentication)
            {
                WriteLines(
                    "using DotVVM.Framework.Hosting;",
                    "using Microsoft.AspNetCore.Identity;",
                    "using System.Threading.Tasks;");
            }
            WriteLines("");
            Write("namespace ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            WriteLines(
                ".ViewModels",
                "{",
                "    public class MasterPageViewModel : DotvvmViewModelBase",
                "    {");
            // SignOut ends the Identity application-scheme session and then redirects to the
            // "Default" route, which the startup template maps to the empty URL.
            if (ViewModel.AddAuthentication)
            {
                WriteLines(
                    "\t\tpublic async Task SignOut()",
                    "        {",
                    "            await Context.GetAuthentication().SignOutAsync(IdentityConstants.ApplicationScheme);",
                    "            Context.RedirectToRoute(\"Default\", null, false, false);",
                    "        }");
            }
            WriteLines(
                "    }",
                "}");
            return GenerationEnvironment.ToString();
        }

        /// <summary>
        /// Writes each string and then CRLF, so an empty argument yields an empty line.
        /// </summary>
        private void WriteLines(params string[] lines)
        {
            foreach (var line in lines)
            {
                Write(line);
                Write("\r\n");
            }
        }
    }
}
