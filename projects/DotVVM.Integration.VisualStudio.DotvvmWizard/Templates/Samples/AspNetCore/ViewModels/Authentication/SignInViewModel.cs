using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore.ViewModels.Authentication
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class SignInViewModel : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("ViewModels", "Authentication", "SignInViewModel.cs");
            var rootNamespace = ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace);
            WriteLines(
                "using System;",
                "using System.Collections.Generic;",
                "using System.Linq;",
                "using System.Threading.Tasks;",
                "using System.ComponentModel.DataAnnotations;",
                "using DotVVM.Framework.ViewModel.Validation;",
                "using " + rootNamespace + ".Services;",
                "",
                "namespace " + rootNamespace + ".ViewModels.Authentication",
                "{",
                "    public class SignInViewModel : MasterPageViewModel",
                "    {",
                "",
                "        private readonly UserService userService;",
                "",
                "        [Required]",
                "        public string UserName { get; set; }",
                "",
                "        public string Password { get; set; }",
                "",
                "        public SignInViewModel(UserService userService)",
                "        {",
                "            this.userService = userService;",
                "        }",
                "",
                "        public async Task SignIn()",
                "        {",
                "            var success = await userService.SignInAsync(UserName, Password);",
                "            if (!success)",
                "            {",
                "                Context.AddModelError(this, vm => vm.Password, \"Invalid credentials!\");",
                "                Context.FailOnInvalidModelState();",
                "            }",
                "\t\t\telse",
                "            {",
                "                // the SignInAsync method has already set the authentication cookie",
                "\t\t\t\tContext.RedirectToRoute(\"Default\", allowSpaRedirect: false);",
                "\t\t\t} ",
                "        }",
                "    }",
                "}");
            return GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get
            {
                return ViewModel.AddAuthentication;
            }
        }

        public SignInViewModel()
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
