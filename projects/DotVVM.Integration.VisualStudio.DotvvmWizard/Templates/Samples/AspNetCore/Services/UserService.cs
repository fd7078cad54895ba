using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore.Services
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class UserService : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("Services", "UserService.cs");
            var rootNamespace = ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace);
            WriteLines(
                "using System;",
                "using System.Collections.Generic;",
                "using System.Linq;",
                "using System.Threading.Tasks;",
                "using Microsoft.AspNetCore.Identity;",
                "",
                "namespace " + rootNamespace + ".Services",
                "{",
                "    public class UserService",
                "    {",
                "        private readonly SignInManager<IdentityUser> signInManager;",
                "        private readonly UserManager<IdentityUser> userManager;",
                "\t\t",
                "        public UserService(SignInManager<IdentityUser> signInManager, UserManager<IdentityUser> userManager)",
                "        {",
                "            this.signInManager = signInManager;",
                "            this.userManager = userManager;",
                "        }",
                "",
                "        public async Task<bool> SignInAsync(string userName, string password)",
                "        {",
                "            var result = await signInManager.PasswordSignInAsync(userName, password, false, true);",
                "            return result.Succeeded;",
                "        }",
                "",
                "        public async Task<IdentityResult> RegisterAsync(string userName, string password)",
                "        {",
                "            var user = new IdentityUser(userName);",
                "            var result = await userManager.CreateAsync(user, password);",
                "            if (result.Succeeded)",
                "            {",
                "                await signInManager.SignInAsync(user, false);",
                "            }",
                "            return result;",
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

        public UserService()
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
