#pragma warning disable 1591

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore
{
    using System;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "Startup.cs.cs"
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public partial class Startup : BaseTemplate
    {
#line hidden
        
        #line 2 "Startup.cs.cs"

public override string TransformText()
{
    FilePath = "Startup.cs";
    

#line default
#line hidden
            
            #line 5 "Startup.cs.cs"
 if (ViewModel.AddCrud || ViewModel.AddAuthentication)
{ 

#line default
#line hidden
            Write("using Microsoft.EntityFrameworkCore;\r\nusing Microsoft.EntityFrameworkCore.Infras" +
                    "tructure;\r\n");
            
            #line 8 "Startup.cs.cs"
} 

#line default
#line hidden
            
            #line 9 "Startup.cs.cs"
 if (ViewModel.AddAuthentication)
{ 

#line default
#line hidden
            Write("using Microsoft.AspNetCore.Identity.EntityFrameworkCore;\r\n");
            
            #line 11 "Startup.cs.cs"
} 

#line default
#line hidden
            Write("using Microsoft.AspNetCore.Hosting;\r\nusing Microsoft.AspNetCore.Builder;\r\nusing Micro" +
                    "soft.AspNetCore.Http;\r\nusing Microsoft.AspNetCore.Authentication.Cookies;\r\nusing" +
                    " Microsoft.Extensions.Configuration;\r\nusing Microsoft.Extensions.DependencyInject" +
                    "ion;\r\nusing Microsoft.Extensions.FileProviders;\r\nusing Microsoft.Extensions.Loggi" +
                    "ng;\r\n");
            
            #line 20 "Startup.cs.cs"
 if (ViewModel.AddAuthentication)
{ 

#line default
#line hidden
            Write("using Microsoft.AspNetCore.Identity;\r\n");
            
            #line 22 "Startup.cs.cs"
} 

#line default
#line hidden
            Write("using DotVVM.Framework.Hosting;\r\n");
            
            #line 24 "Startup.cs.cs"
 if (ViewModel.AddAuthentication || ViewModel.AddCrud)
{ 

#line default
#line hidden
            Write("using ");
            
            #line 26 "Startup.cs.cs"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace)); 

#line default
#line hidden
            Write(".Services;\r\nusing ");
            
            #line 27 "Startup.cs.cs"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace)); 

#line default
#line hidden
            Write(".DAL;\r\n");
            
            #line 28 "Startup.cs.cs"
} 

#line default
#line hidden
            Write("\r\nnamespace ");
            
            #line 30 "Startup.cs.cs"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace)); 

#line default
#line hidden
            Write("\r\n{\r\n    public class Startup\r\n    {\r\n");
            
            #line 33 "Startup.cs.cs"
 if (ViewModel.AddAuthentication || ViewModel.AddCrud || ViewModel.AddAzureAdAuth)
{ 

#line default
#line hidden
            Write("        public IConfiguration Configuration { get; private set; }\r\n        public Star" +
                    "tup(IHostingEnvironment env)\r\n        {\r\n            // Set up configuration sour" +
                    "ces.\r\n            var builder = new ConfigurationBuilder()\r\n                .Set" +
                    "BasePath(env.ContentRootPath)\r\n                .AddJsonFile(\"appsettings.json\");\r\n  " +
                    "          \r\n            builder.AddEnvironmentVariables();\r\n            Configu" +
                    "ration = builder.Build();\r\n        }\r\n");
            
            #line 43 "Startup.cs.cs"
} 

#line default
#line hidden
            Write("\r\n        // This method gets called by the runtime. Use this method to add servic" +
                    "es to the container.\r\n        // For more information on how to configure your ap" +
                    "plication, visit https://go.microsoft.com/fwlink/?LinkID=398940\r\n        public " +
                    "void ConfigureServices(IServiceCollection services)\r\n        {\r\n            ser" +
                    "vices.AddDataProtection();\r\n            services.AddAuthorization();\r\n            s" +
                    "ervices.AddWebEncoders();\r\n");
            
            #line 50 "Startup.cs.cs"
 if (ViewModel.AddCrud)
{ 

#line default
#line hidden
            Write("            services.AddTransient(typeof(StudentService));\r\n");
            
            #line 52 "Startup.cs.cs"
} 

#line default
#line hidden
            
            #line 53 "Startup.cs.cs"
 if (ViewModel.AddAuthentication)
{ 

#line default
#line hidden
            Write("            services.AddTransient(typeof(UserService));\r\n");
            
            #line 55 "Startup.cs.cs"
} 

#line default
#line hidden
            
            #line 56 "Startup.cs.cs"
 if (ViewModel.AddAuthentication || ViewModel.AddCrud)
{ 

#line default
#line hidden
            Write("            services.AddEntityFrameworkSqlServer()\r\n                .AddDbContext<" +
                    "StudentDbContext>(options =>\r\n                {\r\n                    options.Use" +
                    "SqlServer(Configuration.GetConnectionString(\"DefaultConnection\"));\r\n              " +
                    "  });\r\n");
            
            #line 62 "Startup.cs.cs"
} 

#line default
#line hidden
            
            #line 64 "Startup.cs.cs"
 if (ViewModel.AddAuthentication)
{ 

#line default
#line hidden
            Write("            services.AddIdentity<IdentityUser, IdentityRole>()\r\n                .Add" +
                    "EntityFrameworkStores<StudentDbContext>()\r\n                .AddDefaultTokenProv" +
                    "iders();\r\n\t\t\tservices.ConfigureApplicationCookie(o => { o.LoginPath = new PathSt" +
                    "ring(\"/Authentication/SignIn\"); });\r\n");
            
            #line 70 "Startup.cs.cs"
} 

#line default
#line hidden
            
            #line 71 "Startup.cs.cs"
 if (ViewModel.AddCookieAuth)
{ 

#line default
#line hidden
            Write("            services.AddAuthentication(CookieAuthenticationDefaults.Authentication" +
                    "Scheme)\r\n                .AddCookie(options =>\r\n                {\r\n                  " +
                    "  options.LoginPath = \"/Authentication/SignIn\";\r\n                });\r\n");
            
            #line 79 "Startup.cs.cs"
} 

#line default
#line hidden
            Write("            services.AddDotVVM(options =>\r\n            {\r\n                options.Ad" +
                    "dDefaultTempStorages(\"Temp\");\r\n            });\r\n        }\r\n\r\n        // This me" +
                    "thod gets called by the runtime. Use this method to configure the HTTP request pip" +
                    "eline.\r\n        public void Configure(IApplicationBuilder app, IHostingEnvironment" +
                    " env, ILoggerFactory loggerFactory)\r\n        {\r\n            loggerFactory.AddConsol" +
                    "e();\r\n\r\n");
            
            #line 92 "Startup.cs.cs"
 if (ViewModel.AddAuthentication || ViewModel.AddCookieAuth)
{ 

#line default
#line hidden
            Write("\t\t\tapp.UseAuthentication();\r\n");
            
            #line 94 "Startup.cs.cs"
} 

#line default
#line hidden
            
            #line 95 "Startup.cs.cs"
 if(ViewModel.AddAzureAdAuth) { 

#line default
#line hidden
            Write("\t\t\t// Populate AzureAd Configuration Values\r\n\t\t\tstring Authority = String.Forma" +
                    "t(Configuration[\"AzureAd:AadInstance\"], Configuration[\"AzureAd:Tenant\"]);\r\n\t\t\ts" +
                    "tring ClientId = Configuration[\"AzureAd:ClientId\"];\r\n\t\t\tstring ClientSecret = " +
                    "Configuration[\"AzureAd:ClientSecret\"];\r\n\t\t\tstring GraphResourceId = Configurati" +
                    "on[\"AzureAd:GraphResourceId\"];\r\n\t\t\tstring TodoListResourceId = Configuration[\"" +
                    "AzureAd:TodoListResourceId\"];\r\n\t\t\t\r\n\t\t\t// Configure the pipeline to use cook" +
                    "ie auth.\r\n\t\t\tapp.UseCookieAuthentication(new CookieAuthenticationOptions\r\n\t\t\t{\r\n\t" +
                    "\t\t    AuthenticationScheme = CookieAuthenticationDefaults.AuthenticationScheme,\r\n" +
                    "\t\t\t    AccessDeniedPath = \"/forbidden\"\r\n\t\t\t});\r\n\t\t\t\r\n\t\t\t// Configure the pip" +
                    "eline to use OpenID Connect auth.\r\n\t\t\tapp.UseOpenIdConnectAuthentication(new OpenI" +
                    "dConnectOptions\r\n\t\t\t{\r\n\t\t\t    ClientId = Configuration[\"AzureAD:ClientId\"],\r\n\t\t\t" +
                    "    Authority = String.Format(Configuration[\"AzureAd:AadInstance\"], Configuration" +
                    "[\"AzureAd:Tenant\"]),\r\n\t\t\t    ResponseType = OpenIdConnectResponseType.IdToken,\r\n\t" +
                    "\t\t    PostLogoutRedirectUri = Configuration[\"AzureAd:PostLogoutRedirectUri\"],\r\n\t" +
                    "\t\t    Events = new OpenIdConnectEvents\r\n\t\t\t    {\r\n\t\t\t        //Here add events yo" +
                    "u want to listen to\r\n\t\t\t    }\r\n\t\t\t});\r\n");
            
            #line 114 "Startup.cs.cs"
} 

#line default
#line hidden
            Write("            // use DotVVM\r\n            var dotvvmConfiguration = app.UseDotVVM<Dot" +
                    "vvmStartup>(env.ContentRootPath);\r\n            \r\n            // use static fil" +
                    "es\r\n            app.UseStaticFiles(new StaticFileOptions\r\n            {\r\n       " +
                    "         FileProvider = new PhysicalFileProvider(env.WebRootPath)\r\n            });" +
                    "\r\n        }\r\n\r\n        public const string AuthenticationScheme = \"Cookie\";\r\n    " +
                    "}\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }
    }
    
    #line default
    #line hidden
}
