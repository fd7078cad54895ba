using System.CodeDom.Compiler;
using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin.Services
{
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class UserService : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("Services", "UserService.cs");
            Write("using System;\r\n");
            Write("using ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".DAL;\r\n");
            Write("using Microsoft.AspNet.Identity;\r\n");
            Write("using Microsoft.AspNet.Identity.EntityFramework;\r\n");
            Write("using System.Threading.Tasks;\r\n");
            Write("using System.Security.Claims;\r\n");
            Write("\r\n");
            Write("namespace ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".Services\r\n");
            Write("{\r\n");
            Write("    public class UserService\r\n");
            Write("    {\r\n");
            Write("        public async Task<ClaimsIdentity> SignInAsync(string userName, string password)\r\n");
            Write("        {\r\n");
            Write("            using (var dbContext = CreateDbContext())\r\n");
            Write("            {\r\n");
            Write("                using (var userManager = CreateUserManager(dbContext))\r\n");
            Write("                {\r\n");
            Write("                    var user = await userManager.FindAsync(userName, password);\r\n");
            Write("                    if (user != null)\r\n");
            Write("                    {\r\n");
            Write("                        return await userManager.CreateIdentityAsync(user, DefaultAuthenticationTypes.ApplicationCookie);\r\n");
            Write("                    }\r\n");
            Write("                    return null;\r\n");
            Write("                }\r\n");
            Write("            }\r\n");
            Write("        }\r\n");
            Write("\r\n");
            Write("        public async Task<IdentityResult> RegisterAsync(string userName, string password)\r\n");
            Write("        {\r\n");
            Write("            using (var dbContext = CreateDbContext())\r\n");
            Write("            {\r\n");
            Write("                using (var userManager = CreateUserManager(dbContext))\r\n");
            Write("                {\r\n");
            Write("                    var user = new IdentityUser { UserName = userName };\r\n");
            Write("                    return await userManager.CreateAsync(user, password);\r\n");
            Write("                }\r\n");
            Write("            }\r\n");
            Write("        }\r\n");
            Write("\r\n");
            Write("        private UserManager<IdentityUser, string> CreateUserManager(StudentDbContext dbContext)\r\n");
            Write("        {\r\n");
            Write("            return new UserManager<IdentityUser, string>(new UserStore<IdentityUser>(dbContext))\r\n");
            Write("            {\r\n");
            Write("                UserTokenProvider = new TotpSecurityStampBasedTokenProvider<IdentityUser, string>()\r\n");
            Write("            };\r\n");
            Write("        }\r\n");
            Write("\r\n");
            Write("        private StudentDbContext CreateDbContext()\r\n");
            Write("        {\r\n");
            Write("            return new StudentDbContext();\r\n");
            Write("        }\r\n");
            Write("    }\r\n");
            Write("}\r\n");
            return GenerationEnvironment.ToString();
        }

        public override bool AddToProject => ViewModel.AddAuthentication;
    }
}
