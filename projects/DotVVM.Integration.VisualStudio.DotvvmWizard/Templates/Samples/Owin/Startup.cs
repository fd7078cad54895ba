using System.CodeDom.Compiler;
using System.IO;


namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin
{
[GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
public class Startup: BaseTemplate
{

    public override string TransformText()
    {
        FilePath = "Startup.cs";
        this.Write("using System;\r\nusing System.Web.Hosting;\r\nusing Microsoft.Owin;\r\nusing Microsoft.Owin.FileSystems;\r\nus" +
                "ing Microsoft.Owin.StaticFiles;\r\nusing Owin;\r\nusing DotVVM.Framework;\r\nusing DotVVM.Framework.Config" +
                "uration;\r\nusing DotVVM.Framework.Hosting;\r\nusing Microsoft.Extensions.DependencyInjection;" +
                "\r\n");
if(ViewModel.AddCrud || ViewModel.AddAuthentication){
this.Write("using ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".Services;\r\n");
}
if(ViewModel.AddCookieAuth || ViewModel.AddAuthentication){
this.Write("using Microsoft.Owin.Security.Cookies;\r\nusing Microsoft.AspNet.Identity;\r\n");
}
else if(ViewModel.AddAzureAdAuth){
this.Write("using System.Configuration;\r\nusing System.IdentityModel.Tokens;\r\nusing System.Net;\r\n" +
        "using System.Security.Claims;\r\nusing System.Threading.Tasks;\r\nusing Microsoft.Owin.Security;\r\n" +
        "using Microsoft.Owin.Security.Cookies;\r\nusing Microsoft.Owin.Security.OpenIdConnect;\r\n" +
        "using Microsoft.IdentityModel.Protocols;\r\n");
}
this.Write("\r\n[assembly: OwinStartup(typeof(");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".Startup))]\r\nnamespace ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write("\r\n{\r\n    public class Startup\r\n    {\r\n        public void Configuration(IAppBuilder app)" +
        "\r\n        {\r\n            var applicationPhysicalPath = HostingEnvironment.Applica" +
        "tionPhysicalPath;\r\n\r\n            ConfigureAuth(app);\r\n\r\n\r\n\r\n            // use DotVV" +
        "M\r\n            var dotvvmConfiguration = app.UseDotVVM<DotvvmStartup>(applicationPhys" +
        "icalPath, debug: IsInDebugMode(), options: options =>\r\n            {\r\n            " +
        "    options.AddDefaultTempStorages(\"temp\");\r\n");
if(ViewModel.AddCrud){
this.Write("                options.Services.AddTransient(typeof(StudentService));\r\n");
}
if(ViewModel.AddAuthentication){
this.Write("                options.Services.AddTransient(typeof(UserService));\r\n");
}
this.Write("            });\r\n\r\n\r\n            // use static files\r\n            app.UseStaticFiles(ne" +
        "w StaticFileOptions()\r\n            {\r\n                FileSystem = new PhysicalFileSy" +
        "stem(applicationPhysicalPath)\r\n            });\r\n        }\r\n        public void Config" +
        "ureAuth(IAppBuilder app)\r\n        {\r\n");
if(ViewModel.AddAuthentication || ViewModel.AddCookieAuth){
this.Write("            app.UseCookieAuthentication(new CookieAuthenticationOptions()\r\n            " +
        "{\r\n                AuthenticationType = DefaultAuthenticationTypes.ApplicationCooki" +
        "e,\r\n                LoginPath = new PathString(\"/Authentication/SignIn\"),\r\n         " +
        "       Provider = new CookieAuthenticationProvider()\r\n                {\r\n             " +
        "       OnApplyRedirect = context =>\r\n                    {\r\n                        " +
        "DotvvmAuthenticationHelper.ApplyRedirectResponse(context.OwinContext, context.Redirect" +
        "Uri);\r\n                    }\r\n                }\r\n            });\r\n");
}
else if(ViewModel.AddAzureAdAuth){
this.Write("            // we need the Cookie Authentication middleware to persist the authentication token\r\n" +
        "            app.UseCookieAuthentication(new CookieAuthenticationOptions()\r\n" +
        "            {\r\n" +
        "            \tExpireTimeSpan = TimeSpan.FromHours(12),\r\n" +
        "            \tAuthenticationType = CookieAuthenticationDefaults.AuthenticationType\r\n" +
        "            });\r\n" +
        "            \r\n" +
        "            // set cookie authentication type as default\r\n" +
        "            app.SetDefaultSignInAsAuthenticationType(CookieAuthenticationDefaults.AuthenticationType);\r\n" +
        "            \r\n" +
        "            // configure Azure AD authentication\r\n" +
        "            var authority = new Uri(\"https://login.microsoftonline.com/\" + ConfigurationManager.AppSettings[\"ida:TenantId\"] + \"/\");\r\n" +
        "            app.UseOpenIdConnectAuthentication(new OpenIdConnectAuthenticationOptions\r\n" +
        "            {\r\n" +
        "            \tClientId = ConfigurationManager.AppSettings[\"ida:ClientId\"],\r\n" +
        "            \tAuthority = authority.ToString(),\r\n" +
        "            \tMetadataAddress = new Uri(authority, \".well-known/openid-configuration\").ToString(),\r\n" +
        "            \r\n" +
        "            \tTokenValidationParameters = new TokenValidationParameters()\r\n" +
        "            \t{\r\n" +
        "            \t\t// we cannot validate issuer in multi-tenant scenarios\r\n" +
        "            \t\tValidateIssuer = (ConfigurationManager.AppSettings[\"ida:TenantId\"] != \"common\")\r\n" +
        "            \t},\r\n" +
        "            \r\n" +
        "            \tNotifications = new OpenIdConnectAuthenticationNotifications\r\n" +
        "            \t{\r\n" +
        "            \t\tAuthenticationFailed = context =>\r\n" +
        "            \t\t{\r\n" +
        "            \t\t\t// redirect to error page if the authentication fails\r\n" +
        "            \t\t\tcontext.OwinContext.Response.Redirect(\"/error\");\r\n" +
        "            \t\t\tcontext.HandleResponse();\r\n" +
        "            \t\t\treturn Task.FromResult(0);\r\n" +
        "            \t\t},\r\n" +
        "            \t\tRedirectToIdentityProvider = context =>\r\n" +
        "            \t\t{\r\n" +
        "            \t\t\t// determines the base URL of the application (useful when the app can run on multiple domains)\r\n" +
        "            \t\t\tvar appBaseUrl = context.Request.Scheme + \"://\" + context.Request.Host + context.Request.PathBase; \r\n" +
        "            \t\t\tcontext.ProtocolMessage.RedirectUri = appBaseUrl;\r\n" +
        "            \t\t\tcontext.ProtocolMessage.PostLogoutRedirectUri = appBaseUrl;\r\n" +
        "            \r\n" +
        "            \t\t\tif (context.ProtocolMessage.RequestType == OpenIdConnectRequestType.AuthenticationRequest)\r\n" +
        "            \t\t\t{\r\n" +
        "            \t\t\t\t// we need to handle the redirect to the login page ourselves because redirects cannot use HTTP 302 in DotVVM\r\n" +
        "            \t\t\t\tvar redirectUri = context.ProtocolMessage.CreateAuthenticationRequestUrl();\r\n" +
        "            \t\t\t\tDotvvmRequestContext.SetRedirectResponse(DotvvmMiddleware.ConvertHttpContext(context.OwinContext), redirectUri, (int)HttpStatusCode.Redirect, true);\r\n" +
        "            \t\t\t\tcontext.HandleResponse();\r\n" +
        "            \t\t\t}\r\n" +
        "            \t\t\telse if (context.ProtocolMessage.RequestType == OpenIdConnectRequestType.LogoutRequest)\r\n" +
        "            \t\t\t{\r\n" +
        "            \t\t\t\t// we need to handle the redirect to the logout page ourselves because redirects cannot use HTTP 302 in DotVVM\r\n" +
        "            \t\t\t\tvar redirectUri = context.ProtocolMessage.CreateLogoutRequestUrl();\r\n" +
        "            \t\t\t\tDotvvmRequestContext.SetRedirectResponse(DotvvmMiddleware.ConvertHttpContext(context.OwinContext), redirectUri, (int)HttpStatusCode.Redirect, true);\r\n" +
        "            \t\t\t\tcontext.HandleResponse();\r\n" +
        "            \t\t\t}\r\n" +
        "            \t\t\treturn Task.FromResult(0);\r\n" +
        "            \t\t},\r\n" +
        "            \t\tSecurityTokenValidated = context =>\r\n" +
        "            \t\t{\r\n" +
        "            \t\t\tvar claimsPrincipal = new ClaimsPrincipal(context.AuthenticationTicket.Identity);\r\n" +
        "            \t\t\t// TODO: load custom data and add them in the claims identity (e.g. load user id, roles etc.)\r\n" +
        "            \t\t\t// store the identity in the HTTP request context so it can be persisted using the Cookie authentication middleware\r\n" +
        "            \t\t\tcontext.OwinContext.Request.User = claimsPrincipal;\r\n" +
        "            \t\t\treturn Task.FromResult(0);\r\n" +
        "            \t\t}\r\n" +
        "            \t}\r\n" +
        "            });\r\n");
}
this.Write("        }\r\n\r\n\t\tprivate bool IsInDebugMode()\r\n        {\r\n#if !DEBUG\r\n\t\t\treturn fal" +
        "se;\r\n#endif\r\n            return true;\r\n        }\r\n    }\r\n}\r\n");
        return this.GenerationEnvironment.ToString();
    }
    public Startup()
    {
    }
}
}

#if OWIN_TEMPLATES_007 // the 010 copies of these 6 template classes are built
namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin.ViewModels
{
using System.CodeDom.Compiler;
using System.IO;

using DotVVM.Integration.VisualStudio.DotvvmWizard.FrameworkManagement;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Common;

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class DefaultViewModel : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("ViewModels", "DefaultViewModel.cs");
            this.Write("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\nusing System.Re" +
                    "flection;\r\nusing System.Text;\r\nusing System.Threading.Tasks;\r\nusing DotVVM.Fram" +
                    "ework.ViewModel;\r\nusing DotVVM.Framework.Hosting;\r\n");
if(ViewModel.AddCrud){
this.Write("using ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".Models;\r\n");
}
if(ViewModel.AddAuthentication || ViewModel.AddCrud){
this.Write("using ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".Services;\r\n");
}
this.Write("\r\nnamespace ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".ViewModels\r\n{\r\n    public class DefaultViewModel : MasterPageViewModel\r\n    {\r\n\r\n");
if(!ViewModel.AddAuthentication && !ViewModel.AddCrud){
this.Write("\t\tpublic string Title { get; set;}\r\n\r\n\t\tpublic DefaultViewModel()\r\n\t\t{\r\n\t\t\tTitle =" +
        " \"Hello from DotVVM!\";\r\n\t\t}\r\n");
}
if(ViewModel.AddCrud){
this.Write("        private readonly StudentService studentService;\r\n        \r\n        public Defau" +
        "ltViewModel(StudentService studentService)\r\n        {\r\n            this.studentServi" +
        "ce = studentService;\r\n        }\r\n\r\n        [Bind(Direction.ServerToClient)]\r\n        pu" +
        "blic List<StudentListModel> Students { get; set; }\r\n\r\n        public override async Tas" +
        "k PreRender()\r\n        {\r\n            Students =  await studentService.GetAllStudentsA" +
        "sync();\r\n            await base.PreRender();\r\n        }\r\n\r\n");
}
if(ViewModel.AddAuthentication){
this.Write("        public void SignOut()\r\n        {\r\n            Context.GetAuthentication().SignOu" +
        "t();\r\n            Context.RedirectToRoute(\"Default\", null, false, false);\r\n        }\r\n");
}
this.Write("    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }
        public DefaultViewModel()
        {
        }
    }

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class MasterPageViewModel : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("ViewModels", "MasterPageViewModel.cs");
            this.Write("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\nusing Syste" +
                    "m.Text;\r\nusing DotVVM.Framework.ViewModel;\r\n");
if(ViewModel.AddAuthentication){
this.Write("using DotVVM.Framework.Hosting;\r\nusing Microsoft.AspNet.Identity;\r\n");
}
this.Write("\r\nnamespace ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".ViewModels\r\n{\r\n    public class MasterPageViewModel : DotvvmViewModelBase\r\n    {\r\n");
if(ViewModel.AddAuthentication){
this.Write("\t\tpublic void SignOut()\r\n        {\r\n            Context.GetAuthentication().SignOu" +
        "t(DefaultAuthenticationTypes.ApplicationCookie);\r\n            Context.RedirectToRoute" +
        "(\"Default\", null, false, false);\r\n        }\r\n");
}
this.Write("    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }
        public MasterPageViewModel()
        {
        }
    }
}

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin.ViewModels.Authentication
{
using System.CodeDom.Compiler;
using System.IO;

using DotVVM.Integration.VisualStudio.DotvvmWizard.FrameworkManagement;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Common;

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class RegisterViewModel : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("ViewModels", "Authentication", "RegisterViewModel.cs");
            this.Write("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\nusing System" +
                    ".Reflection;\r\nusing System.Text;\r\nusing System.Threading.Tasks;\r\n" +
                    "using DotVVM.Framework.ViewModel;\r\nusing DotVVM.Framework.Hosting;\r\n" +
                    "using DotVVM.Framework.ViewModel.Validation;\r\nusing Microsoft.AspNet.Identity;\r\nus" +
                    "ing System.ComponentModel.DataAnnotations;\r\nusing ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".Services;\r\nusing ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".Resources;\r\n\r\nnamespace ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".ViewModels.Authentication\r\n{\r\n    public class RegisterViewModel : MasterPageViewMode" +
        "l, IValidatableObject\r\n    {\r\n        private readonly UserService userService;\r\n\r\n\r\n   " +
        "     [Required]\r\n        public string UserName { get; set; }\r\n\r\n        [Required]\r" +
        "\n        public string Password { get; set; }\r\n        [Required]\r\n        public str" +
        "ing ConfirmPassword { get; set; }\r\n\r\n        public RegisterViewModel(UserService userSer" +
        "vice)\r\n        {\r\n            this.userService = userService;\r\n        }\r\n        \r\n\r" +
        "\n        public async Task Register()\r\n        {\r\n\r\n            var identityResult =" +
        " await userService.RegisterAsync(UserName, Password);\r\n            if (identityResult.Su" +
        "cceeded)\r\n            {\r\n                await SignIn();\r\n            }\r\n            el" +
        "se\r\n            {\r\n                var modelErrors = ConvertIdentityErrorsToModelError" +
        "s(identityResult);\r\n                Context.ModelState.Errors.AddRange(modelErrors);\r\n " +
        "               Context.FailOnInvalidModelState();\r\n            }\r\n\r\n            Context" +
        ".RedirectToRoute(\"Default\");\r\n        }\r\n\r\n        public IEnumerable<ValidationResult> V" +
        "alidate(ValidationContext validationContext)\r\n        {\r\n            if (Password != Co" +
        "nfirmPassword)\r\n            {\r\n                yield return new ValidationResult(Texts.Erro" +
        "r_PasswordsMatch, new[] { nameof(ConfirmPassword) });\r\n            }\r\n        }\r\n\r\n   " +
        "     private async Task SignIn()\r\n        {\r\n            var claimsIdentity = await user" +
        "Service.SignInAsync(UserName, Password);\r\n            Context.GetAuthentication().SignIn" +
        "(claimsIdentity);\r\n        }\r\n\r\n        private IEnumerable<ViewModelValidationError> Con" +
        "vertIdentityErrorsToModelErrors(IdentityResult identityResult)\r\n        {\r\n            r" +
        "eturn identityResult.Errors.Select(identityError => new ViewModelValidationError\r\n        " +
        "    {\r\n                ErrorMessage = identityError,\r\n                PropertyPath = n" +
        "ameof(UserName)\r\n            });\r\n        }\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject { get { return ViewModel.AddAuthentication; }}
        public RegisterViewModel()
        {
        }
    }

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class SignInViewModel : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("ViewModels", "Authentication", "SignInViewModel.cs");
            this.Write("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\nusing System" +
                    ".Reflection;\r\nusing System.Text;\r\nusing System.Threading.Tasks;\r\nusing DotVVM.Fra" +
                    "mework.ViewModel;\r\nusing DotVVM.Framework.Hosting;\r\nusing DotVVM.Framework.ViewMod" +
                    "el.Validation;\r\nusing Microsoft.AspNet.Identity;\r\nusing System.ComponentModel.DataA" +
                    "nnotations;\r\nusing ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".Services;\r\nusing ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".Resources;\r\n\r\nnamespace ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".ViewModels.Authentication\r\n{\r\n    public class SignInViewModel : MasterPageViewModel\r" +
        "\n    {\r\n        private readonly UserService userService;\r\n        \r\n        [Required" +
        "]\r\n        public string UserName { get; set; }\r\n\r\n        [Required]\r\n        [Bind(Di" +
        "rection.ClientToServer)]\r\n        public string Password { get; set; }\r\n\r\n        pub" +
        "lic string ReturnUrl { get; set; }\r\n        \r\n        public SignInViewModel(UserService" +
        " userService)\r\n        {\r\n            this.userService = userService;\r\n        }\r\n\r\n      " +
        "  public override Task Load()\r\n        {\r\n            ReturnUrl = Context.GetOwinContext" +
        "().Request.Query[\"ReturnUrl\"];\r\n            return base.Load();\r\n        }\r\n\r\n        pub" +
        "lic async Task SignIn()\r\n        {\r\n            Context.FailOnInvalidModelState();\r\n\r\n  " +
        "          var identity = await userService.SignInAsync(UserName, Password);\r\n            if" +
        " (identity == null)\r\n            {\r\n                Context.ModelState.Errors.Add(new Vie" +
        "wModelValidationError{ErrorMessage = \"Incorrect login\", PropertyPath = nameof(Password) })" +
        ";\r\n                Context.FailOnInvalidModelState();\r\n            }\r\n            else" +
        "\r\n            {\r\n                var authenticationManager = Context.GetAuthentication();\r" +
        "\n                authenticationManager.SignIn(identity);\r\n\r\n                if (!IsLocalUrl" +
        "(ReturnUrl))\r\n                {\r\n                    Context.RedirectToRoute(\"Default\");\r\n" +
        "                }\r\n                else\r\n                {\r\n                    Context" +
        ".RedirectToUrl(ReturnUrl);\r\n                }\r\n            }\r\n        }\r\n\r\n" +
        "        private static bool IsLocalUrl(string url)\r\n        {\r\n" +
        "            return !string.IsNullOrEmpty(url)\r\n" +
        "                && url.StartsWith(\"/\")\r\n" +
        "                && !url.StartsWith(\"//\")\r\n" +
        "                && !url.StartsWith(\"/\\\\\");\r\n" +
        "        }\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject { get { return ViewModel.AddAuthentication; }}
        public SignInViewModel()
        {
        }
    }
}

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin.Services
{
using System.CodeDom.Compiler;
using System.IO;

using DotVVM.Integration.VisualStudio.DotvvmWizard.FrameworkManagement;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Common;

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class UserService : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("Services", "UserService.cs");
            this.Write("using System;\r\nusing ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".DAL;\r\nusing Microsoft.AspNet.Identity;\r\nusing Microsoft.AspNet.Identity.EntityFramework" +
        ";\r\nusing System.Threading.Tasks;\r\nusing System.Security.Claims;\r\n\r\nnamespace ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".Services\r\n{\r\n    public class UserService\r\n    {\r\n        public async Task<ClaimsIden" +
        "tity> SignInAsync(string userName, string password)\r\n        {\r\n            using (var" +
        " dbContext = CreateDbContext())\r\n            {\r\n                using (var userManager =" +
        " CreateUserManager(dbContext))\r\n                {\r\n                    var user = await u" +
        "serManager.FindAsync(userName, password);\r\n                    if (user != null)\r\n        " +
        "            {\r\n                        return await userManager.CreateIdentityAsync(user, " +
        "DefaultAuthenticationTypes.ApplicationCookie);\r\n                    }\r\n                  " +
        "  return null;\r\n                }\r\n            }\r\n        }\r\n\r\n        public async Task<" +
        "IdentityResult> RegisterAsync(string userName, string password)\r\n        {\r\n            us" +
        "ing (var dbContext = CreateDbContext())\r\n            {\r\n                using (var userMana" +
        "ger = CreateUserManager(dbContext))\r\n                {\r\n                    var user = ne" +
        "w IdentityUser { UserName = userName };\r\n                    return await userManager.Crea" +
        "teAsync(user, password);\r\n                }\r\n            }\r\n        }\r\n\r\n        private " +
        "UserManager<IdentityUser, string> CreateUserManager(StudentDbContext dbContext)\r\n     " +
        "   {\r\n            return new UserManager<IdentityUser, string>(new UserStore<IdentityUser" +
        ">(dbContext))\r\n            {\r\n                UserTokenProvider = new TotpSecurityStampBas" +
        "edTokenProvider<IdentityUser, string>()\r\n            };\r\n        }\r\n\r\n        private Stud" +
        "entDbContext CreateDbContext()\r\n        {\r\n            return new StudentDbContext();\r\n    " +
        "    }\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject { get { return ViewModel.AddAuthentication; }}
        public UserService()
        {
        }
    }

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class StudentService : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("Services", "StudentService.cs");
            this.Write("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\nusing Syste" +
                    "m.Threading.Tasks;\r\nusing System.Data.Entity;\r\nusing ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".Models;\r\nusing ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".DAL;\r\nusing ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".DAL.Entities;\r\n\r\n\r\nnamespace ");
this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
this.Write(".Services\r\n{\r\n    public class StudentService\r\n    {\r\n        public async Task<List<Stu" +
        "dentListModel>> GetAllStudentsAsync()\r\n        {\r\n            using (var dbContext = Cre" +
        "ateDbContext())\r\n            {\r\n                return await dbContext.Students.Select(" +
        "\r\n                    s => new StudentListModel\r\n                    {\r\n                  " +
        "      Id = s.Id,\r\n                        FirstName = s.FirstName,\r\n                     " +
        "   LastName = s.LastName\r\n                    }\r\n                    ).ToListAsync();\r" +
        "\n            }\r\n        }\r\n\r\n        public async Task<StudentDetailModel> GetStudentBy" +
        "IdAsync(int studentId)\r\n        {\r\n            using (var dbContext = CreateDbContext())" +
        "\r\n            {\r\n                return await dbContext.Students.Select(\r\n                  " +
        "  s => new StudentDetailModel\r\n                    {\r\n                        Id = s.Id," +
        "\r\n                        FirstName = s.FirstName,\r\n                        LastName =" +
        " s.LastName,\r\n                        About = s.About,\r\n                        EnrollmentD" +
        "ate = s.EnrollmentDate\r\n                    })\r\n                    .FirstOrDefaultAsync(s" +
        " => s.Id == studentId);\r\n            }\r\n        }\r\n\r\n        public async Task UpdateStud" +
        "entAsync(StudentDetailModel student)\r\n        {\r\n            using (var dbContext = Cre" +
        "ateDbContext())\r\n            {\r\n                var entity = await dbContext.Students.Fi" +
        "rstOrDefaultAsync(s => s.Id == student.Id);\r\n\r\n                entity.FirstName = student.F" +
        "irstName;\r\n                entity.LastName = student.LastName;\r\n                entity.Ab" +
        "out = student.About;\r\n                entity.EnrollmentDate = student.EnrollmentDate;\r\n   " +
        "             \r\n                await dbContext.SaveChangesAsync();\r\n            }\r\n       " +
        " }\r\n\r\n        public async Task InsertStudentAsync(StudentDetailModel student)\r\n        {" +
        "\r\n            using (var dbContext = CreateDbContext())\r\n            {\r\n                var ent" +
        "ity = new Student()\r\n                {\r\n                    FirstName = student.FirstName,\r\n " +
        "                   LastName = student.LastName,\r\n                    About = student.Abou" +
        "t,\r\n                    EnrollmentDate = student.EnrollmentDate\r\n                };\r\n\r\n" +
        "                dbContext.Students.Add(entity);\r\n                await dbContext.SaveChange" +
        "sAsync();\r\n            }\r\n        }\r\n\r\n        public async Task DeleteStudentAsync(int s" +
        "tudentId)\r\n        {\r\n            using(var dbContext = CreateDbContext())\r\n            {\r\n " +
        "               var entity = new Student()\r\n                {\r\n                    Id = stu" +
        "dentId\r\n                };\r\n                dbContext.Students.Attach(entity);\r\n         " +
        "       dbContext.Students.Remove(entity);\r\n                await dbContext.SaveChangesAsync" +
        "();\r\n            }\r\n        }\r\n\r\n        protected StudentDbContext CreateDbContext()\r\n     " +
        "   {\r\n            return new StudentDbContext();\r\n        }\r\n\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }
        public override bool AddToProject { get { return ViewModel.AddCrud; } }
        public StudentService()
        {
        }
    }
}
#endif
