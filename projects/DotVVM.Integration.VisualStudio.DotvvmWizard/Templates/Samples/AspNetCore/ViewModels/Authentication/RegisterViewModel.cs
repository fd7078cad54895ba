using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore.ViewModels.Authentication
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class RegisterViewModel : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("ViewModels", "Authentication", "RegisterViewModel.cs");
            var rootNamespace = ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace);
            WriteLines(
                "using System;",
                "using System.Collections.Generic;",
                "using System.Linq;",
                "using System.Threading.Tasks;",
                "using DotVVM.Framework.ViewModel.Validation;",
                "using System.ComponentModel.DataAnnotations;",
                "using " + rootNamespace + ".Services;",
                "using " + rootNamespace + ".Resources;",
                "",
                "namespace " + rootNamespace + ".ViewModels.Authentication",
                "{",
                "    public class RegisterViewModel : MasterPageViewModel, IValidatableObject",
                "    {",
                "        private readonly UserService userService;",
                "",
                "        [Required]",
                "        public string UserName { get; set; }",
                "",
                "        [Required]",
                "        public string Password { get; set; }",
                "",
                "        [Required]",
                "        public string ConfirmPassword { get; set; }",
                "",
                "        public RegisterViewModel(UserService userService)",
                "        {",
                "            this.userService = userService;",
                "        }",
                "",
                "        public async Task Register()",
                "        {",
                "            var identityResult = await userService.RegisterAsync(UserName, Password);",
                "            if (identityResult.Succeeded)",
                "            {",
                "                Context.RedirectToRoute(\"Default\", allowSpaRedirect: false);",
                "            }",
                "            else",
                "            {",
                "                foreach (var error in identityResult.Errors)",
                "                {",
                "                    Context.AddModelError(error.Description);",
                "                }",
                "                Context.FailOnInvalidModelState();",
                "            }",
                "        }",
                "        ",
                "        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)",
                "        {",
                "            if (Password != ConfirmPassword)",
                "            {",
                "                yield return new ValidationResult(Texts.Error_PasswordsMatch, new[] { nameof(ConfirmPassword) });",
                "            }",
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

        public RegisterViewModel()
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
