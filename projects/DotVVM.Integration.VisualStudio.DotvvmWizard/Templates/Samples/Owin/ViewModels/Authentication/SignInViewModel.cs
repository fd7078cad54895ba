using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin.ViewModels.Authentication
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class SignInViewModel : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("ViewModels", "Authentication", "SignInViewModel.cs");
            Write(@"using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DotVVM.Framework.ViewModel;
using DotVVM.Framework.Hosting;
using DotVVM.Framework.ViewModel.Validation;
using Microsoft.AspNet.Identity;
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
    public class SignInViewModel : MasterPageViewModel
    {
        private readonly UserService userService;
        
        [Required]
        public string UserName { get; set; }

        [Required]
        [Bind(Direction.ClientToServer)]
        public string Password { get; set; }

        public string ReturnUrl { get; set; }
        
        public SignInViewModel(UserService userService)
        {
            this.userService = userService;
        }

        public override Task Load()
        {
            ReturnUrl = Context.GetOwinContext().Request.Query[""ReturnUrl""];
            return base.Load();
        }

        public async Task SignIn()
        {
            Context.FailOnInvalidModelState();

            var identity = await userService.SignInAsync(UserName, Password);
            if (identity == null)
            {
                Context.AddModelError(this, vm => vm.Password, ""Invalid credentials!"");
                Context.FailOnInvalidModelState();
            }
            else
            {
                var authenticationManager = Context.GetAuthentication();
                authenticationManager.SignIn(identity);

                if (!IsLocalUrl(ReturnUrl))
                {
                    Context.RedirectToRoute(""Default"");
                }
                else
                {
                    Context.RedirectToUrl(ReturnUrl);
                }
            }
        }

        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || url.Any(char.IsControl))
            {
                return false;
            }
            if (url[0] == '/')
            {
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
            }
            if (url.Length > 1 && url[0] == '~' && url[1] == '/')
            {
                return url.Length == 2 || (url[2] != '/' && url[2] != '\\');
            }
            return false;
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
