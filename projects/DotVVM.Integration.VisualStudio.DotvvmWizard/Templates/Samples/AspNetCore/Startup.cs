namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class Startup : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = "Startup.cs";

            if (ViewModel.AddCrud || ViewModel.AddAuthentication)
            {
                Write("using Microsoft.EntityFrameworkCore;\r\n");
            }
            Write("using Microsoft.AspNetCore.Hosting;\r\n" +
                  "using Microsoft.AspNetCore.Builder;\r\n" +
                  "using Microsoft.Extensions.Configuration;\r\n" +
                  "using Microsoft.Extensions.DependencyInjection;\r\n" +
                  "using Microsoft.Extensions.FileProviders;\r\n" +
                  "using Microsoft.Extensions.Hosting;\r\n");
            if (ViewModel.AddAuthentication)
            {
                Write("using Microsoft.AspNetCore.Identity;\r\n");
            }
            if (ViewModel.AddAuthentication || ViewModel.AddCookieAuth || ViewModel.AddAzureAdAuth)
            {
                Write("using Microsoft.AspNetCore.Authentication.Cookies;\r\n");
            }
            Write("using DotVVM.Framework.Hosting;\r\n" +
                  "using DotVVM.Framework.Routing;\r\n");
            if (ViewModel.AddAuthentication || ViewModel.AddCrud)
            {
                Write("using ");
                Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
                Write(".Services;\r\n" +
                      "using ");
                Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
                Write(".DAL;\r\n");
            }
            if (ViewModel.AddAzureAdAuth)
            {
                Write("using Microsoft.AspNetCore.Authentication.OpenIdConnect;\r\n" +
                      "using Microsoft.IdentityModel.Protocols.OpenIdConnect;\r\n" +
                      "using Microsoft.IdentityModel.Tokens;\r\n" +
                      "using System.Threading.Tasks;\r\n");
            }

            Write("\r\n" +
                  "namespace ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write("\r\n" +
                  "{\r\n" +
                  "    public class Startup\r\n" +
                  "    {\r\n" +
                  "\r\n" +
                  "        public IConfiguration Configuration { get; private set; }\r\n" +
                  "\r\n" +
                  "        public Startup(IConfiguration configuration, IWebHostEnvironment env)\r\n" +
                  "        {\r\n" +
                  "            Configuration = configuration;\r\n" +
                  "        }\r\n" +
                  "\r\n" +
                  "        // This method gets called by the runtime. Use this method to add services to the container.\r\n" +
                  "        // For more information on how to configure your application, visit https://go.microsoft.com/fwlink/?LinkID=398940\r\n" +
                  "        public void ConfigureServices(IServiceCollection services)\r\n" +
                  "        {\r\n" +
                  "            services.AddDataProtection();\r\n" +
                  "            services.AddAuthorization();\r\n" +
                  "            services.AddWebEncoders();\r\n");

            if (ViewModel.AddCrud)
            {
                Write("\r\n" +
                      "            services.AddTransient(typeof(StudentService));\r\n");
            }
            if (ViewModel.AddAuthentication)
            {
                Write("\r\n" +
                      "            services.AddTransient(typeof(UserService));\r\n");
            }
            if (ViewModel.AddAuthentication || ViewModel.AddCrud)
            {
                Write("\r\n" +
                      "            services.AddDbContext<StudentDbContext>(options =>\r\n" +
                      "                {\r\n" +
                      "                    options.UseSqlServer(Configuration.GetConnectionString(\"DefaultConnection\"));\r\n" +
                      "                });\r\n");
            }
            if (ViewModel.AddAuthentication)
            {
                Write("\r\n" +
                      "            services.AddIdentity<IdentityUser, IdentityRole>()\r\n" +
                      "                .AddEntityFrameworkStores<StudentDbContext>()\r\n" +
                      "                .AddDefaultTokenProviders();\r\n" +
                      "\r\n" +
                      "            services.ConfigureApplicationCookie(options => \r\n" +
                      "            {\r\n" +
                      "                options.Events = new CookieAuthenticationEvents\r\n" +
                      "                {\r\n" +
                      "                    OnRedirectToReturnUrl = c => DotvvmAuthenticationHelper.ApplyRedirectResponse(c.HttpContext, c.RedirectUri),\r\n" +
                      "                    OnRedirectToAccessDenied = c => DotvvmAuthenticationHelper.ApplyStatusCodeResponse(c.HttpContext, 403),\r\n" +
                      "                    OnRedirectToLogin = c => DotvvmAuthenticationHelper.ApplyRedirectResponse(c.HttpContext, c.RedirectUri),\r\n" +
                      "                    OnRedirectToLogout = c => DotvvmAuthenticationHelper.ApplyRedirectResponse(c.HttpContext, c.RedirectUri)\r\n" +
                      "                };\r\n" +
                      "                options.LoginPath = \"/Authentication/SignIn\";\r\n" +
                      "            });\r\n");
            }
            if (ViewModel.AddCookieAuth && !ViewModel.AddAuthentication)
            {
                Write("\r\n" +
                      "            services.AddAuthentication(sharedOptions =>\r\n" +
                      "                {\r\n" +
                      "                    sharedOptions.DefaultScheme = CookieAuthenticationDefaults.AuthenticationScheme;\r\n" +
                      "                })\r\n" +
                      "                .AddCookie(CookieAuthenticationDefaults.AuthenticationScheme, options => \r\n" +
                      "                {\r\n" +
                      "                    options.Events = new CookieAuthenticationEvents\r\n" +
                      "                    {\r\n" +
                      "                        OnRedirectToReturnUrl = c => DotvvmAuthenticationHelper.ApplyRedirectResponse(c.HttpContext, c.RedirectUri),\r\n" +
                      "                        OnRedirectToAccessDenied = c => DotvvmAuthenticationHelper.ApplyStatusCodeResponse(c.HttpContext, 403),\r\n" +
                      "                        OnRedirectToLogin = c => DotvvmAuthenticationHelper.ApplyRedirectResponse(c.HttpContext, c.RedirectUri),\r\n" +
                      "                        OnRedirectToLogout = c => DotvvmAuthenticationHelper.ApplyRedirectResponse(c.HttpContext, c.RedirectUri)\r\n" +
                      "                    };\r\n" +
                      "                    options.LoginPath = \"/login\";\r\n" +
                      "                });\r\n");
            }
            else if (ViewModel.AddAzureAdAuth)
            {
                Write("\r\n" +
                      "            services.AddAuthentication(sharedOptions =>\r\n" +
                      "                {\r\n" +
                      "                    sharedOptions.DefaultScheme = CookieAuthenticationDefaults.AuthenticationScheme;\r\n" +
                      "                    sharedOptions.DefaultChallengeScheme = OpenIdConnectDefaults.AuthenticationScheme;\r\n" +
                      "                })\r\n" +
                      "                .AddCookie(CookieAuthenticationDefaults.AuthenticationScheme)\r\n" +
                      "                .AddOpenIdConnect(OpenIdConnectDefaults.AuthenticationScheme, options =>\r\n" +
                      "                {\r\n" +
                      "                    options.ClientId = Configuration[\"AzureAD:ClientId\"];\r\n" +
                      "                    options.Authority = string.Format(Configuration[\"AzureAd:AadInstance\"], Configuration[\"AzureAd:Tenant\"]);\r\n" +
                      "                    options.SignedOutRedirectUri = Configuration[\"AzureAd:PostLogoutRedirectUri\"];\r\n" +
                      "                    options.TokenValidationParameters = new TokenValidationParameters()\r\n" +
                      "                    {\r\n" +
                      "                        ValidateIssuer = Configuration[\"AzureAd:Tenant\"] != \"common\"\r\n" +
                      "                    };\r\n" +
                      "                    options.Events = new OpenIdConnectEvents\r\n" +
                      "                    {\r\n" +
                      "                        OnRemoteFailure = context =>\r\n" +
                      "                        {\r\n" +
                      "                            context.HandleResponse();\r\n" +
                      "                            context.Response.Redirect(\"/error\");\r\n" +
                      "                            return Task.CompletedTask;\r\n" +
                      "                        },\r\n" +
                      "                        OnRedirectToIdentityProvider = context =>\r\n" +
                      "                        {\r\n" +
                      "                            var message = context.ProtocolMessage;\r\n" +
                      "                            if (!string.IsNullOrEmpty(message.State))\r\n" +
                      "                            {\r\n" +
                      "                                context.Properties.Items[OpenIdConnectDefaults.UserstatePropertiesKey] = message.State;\r\n" +
                      "                            }\r\n" +
                      "                            message.State = context.Options.StateDataFormat.Protect(context.Properties);\r\n" +
                      "                            DotvvmAuthenticationHelper.ApplyRedirectResponse(context.HttpContext, context.ProtocolMessage.BuildRedirectUrl());\r\n" +
                      "                            return Task.CompletedTask;\r\n" +
                      "                        },\r\n" +
                      "                        OnRedirectToIdentityProviderForSignOut = context =>\r\n" +
                      "                        {\r\n" +
                      "                            var message = context.ProtocolMessage;\r\n" +
                      "                            if (!string.IsNullOrEmpty(message.State))\r\n" +
                      "                            {\r\n" +
                      "                                context.Properties.Items[OpenIdConnectDefaults.UserstatePropertiesKey] = message.State;\r\n" +
                      "                            }\r\n" +
                      "                            message.State = context.Options.StateDataFormat.Protect(context.Properties);\r\n" +
                      "                            DotvvmAuthenticationHelper.ApplyRedirectResponse(context.HttpContext, context.ProtocolMessage.BuildRedirectUrl());\r\n" +
                      "                            return Task.CompletedTask;\r\n" +
                      "                        }\r\n" +
                      "                    };\r\n" +
                      "                });\r\n");
            }
            else
            {
                Write("            services.AddAuthentication();\r\n");
            }

            Write("\r\n" +
                  "            services.AddDotVVM<DotvvmStartup>();\r\n" +
                  "        }\r\n" +
                  "\r\n" +
                  "        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.\r\n" +
                  "        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)\r\n" +
                  "        {\r\n" +
                  "            if (env.IsDevelopment())\r\n" +
                  "            {\r\n" +
                  "                app.UseDeveloperExceptionPage();\r\n" +
                  "            }\r\n" +
                  "            else\r\n" +
                  "            {\r\n" +
                  "                app.UseExceptionHandler(\"/error\");\r\n" +
                  "                app.UseHttpsRedirection();\r\n" +
                  "                app.UseHsts();\r\n" +
                  "            }\r\n" +
                  "\r\n" +
                  "            app.UseRouting();\r\n" +
                  "\r\n" +
                  "\t\t\tapp.UseAuthentication();\r\n" +
                  "            app.UseAuthorization();\r\n" +
                  "\r\n" +
                  "            // use DotVVM\r\n" +
                  "            var dotvvmConfiguration = app.UseDotVVM<DotvvmStartup>(env.ContentRootPath);\r\n" +
                  "            dotvvmConfiguration.AssertConfigurationIsValid();\r\n" +
                  "            \r\n" +
                  "            // use static files\r\n" +
                  "            app.UseStaticFiles(new StaticFileOptions\r\n" +
                  "            {\r\n" +
                  "                FileProvider = new PhysicalFileProvider(env.WebRootPath)\r\n" +
                  "            });\r\n" +
                  "\r\n" +
                  "            app.UseEndpoints(endpoints => \r\n" +
                  "            {\r\n");
            if (ViewModel.SupportsHotReload)
            {
                Write("                endpoints.MapDotvvmHotReload();\r\n" +
                      "\r\n");
            }
            Write("                // register ASP.NET Core MVC and other endpoint routing middlewares\r\n" +
                  "            });\r\n" +
                  "        }\r\n" +
                  "    }\r\n" +
                  "}\r\n");

            return GenerationEnvironment.ToString();
        }
    }
}
