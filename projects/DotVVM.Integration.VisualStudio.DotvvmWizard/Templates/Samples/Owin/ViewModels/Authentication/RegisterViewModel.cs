using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin.ViewModels.Authentication
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class RegisterViewModel : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("ViewModels", "Authentication", "RegisterViewModel.cs");
            Write(@"using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DotVVM.Framework.Hosting;
using DotVVM.Framework.ViewModel.Validation;
using System.ComponentModel.DataAnnotations;
using ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(@".Services;
using ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(@".Resources;

namespace ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(@".ViewModels.Authentication
{
    public class RegisterViewModel : MasterPageViewModel, IValidatableObject
    {
        private readonly UserService userService;


        [Required]
        public string UserName { get; set; }

        [Required]
        public string Password { get; set; }
        [Required]
        public string ConfirmPassword { get; set; }

        public RegisterViewModel(UserService userService)
        {
            this.userService = userService;
        }
        

        public async Task Register()
        {

            var identityResult = await userService.RegisterAsync(UserName, Password);
            if (identityResult.Succeeded)
            {
                await SignIn();
            }
            else
            {
                foreach (var error in identityResult.Errors)
                {
                    Context.AddModelError(error);
                }
                Context.FailOnInvalidModelState();
            }

            Context.RedirectToRoute(""Default"");
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (Password != ConfirmPassword)
            {
                yield return new ValidationResult(Texts.Error_PasswordsMatch, new[] { nameof(ConfirmPassword) });
            }
        }

        private async Task SignIn()
        {
            var claimsIdentity = await userService.SignInAsync(UserName, Password);
            Context.GetAuthentication().SignIn(claimsIdentity);
        }
    }
}
");
            return GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get
            {
                return ViewModel.AddAuthentication;
            }
        }
    }
}
