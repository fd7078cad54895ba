namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class Program : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = "Program.cs";

            if (ViewModel.AddCrud || ViewModel.AddAuthentication)
            {
                Write("using Microsoft.EntityFrameworkCore;\r\n");
            }
            Write("using Microsoft.AspNetCore.Builder;\r\n" +
                  "using Microsoft.Extensions.Configuration;\r\n" +
                  "using Microsoft.Extensions.DependencyInjection;\r\n" +
                  "using Microsoft.Extensions.Hosting;\r\n" +
                  "using DotVVM.Framework.Hosting;\r\n");
            if (ViewModel.AddAuthentication)
            {
                Write("using Microsoft.AspNetCore.Identity;\r\n");
            }
            if (ViewModel.AddAuthentication || ViewModel.AddCookieAuth || ViewModel.AddAzureAdAuth)
            {
                Write("using Microsoft.AspNetCore.Authentication.Cookies;\r\n");
            }

            if (ViewModel.AddAuthentication || ViewModel.AddCrud)
            {
                Write("using ");
                Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
                Write(".Services;\r\nusing ");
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

            Write("\r\nusing ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(";\r\n" +
                  "\r\n" +
                  "var builder = WebApplication.CreateBuilder();\r\n" +
                  "\r\n");

            if (ViewModel.AddCrud)
            {
                Write("builder.Services.AddTransient<StudentService>();\r\n");
            }
            if (ViewModel.AddAuthentication)
            {
                Write("builder.Services.AddTransient<UserService>();\r\n");
            }
            if (ViewModel.AddAuthentication || ViewModel.AddCrud)
            {
                Write("builder.Services.AddDbContext<StudentDbContext>(options =>\r\n" +
                      "{\r\n" +
                      "    options.UseSqlServer(builder.Configuration.GetConnectionString(\"DefaultConnection\"));\r\n" +
                      "});\r\n");
            }
            if (ViewModel.AddAuthentication)
            {
                Write("builder.Services.AddIdentity<IdentityUser, IdentityRole>()\r\n" +
                      "    .AddEntityFrameworkStores<StudentDbContext>()\r\n" +
                      "    .AddDefaultTokenProviders();\r\n" +
                      "\r\n" +
                      "builder.Services.ConfigureApplicationCookie(options => \r\n" +
                      "{\r\n" +
                      "    options.Events = new CookieAuthenticationEvents\r\n" +
                      "    {\r\n" +
                      "        OnRedirectToReturnUrl = c => DotvvmAuthenticationHelper.ApplyRedirectResponse(c.HttpContext, c.RedirectUri),\r\n" +
                      "        OnRedirectToAccessDenied = c => DotvvmAuthenticationHelper.ApplyStatusCodeResponse(c.HttpContext, 403),\r\n" +
                      "        OnRedirectToLogin = c => DotvvmAuthenticationHelper.ApplyRedirectResponse(c.HttpContext, c.RedirectUri),\r\n" +
                      "        OnRedirectToLogout = c => DotvvmAuthenticationHelper.ApplyRedirectResponse(c.HttpContext, c.RedirectUri)\r\n" +
                      "    };\r\n" +
                      "    options.LoginPath = \"/Authentication/SignIn\";\r\n" +
                      "});\r\n");
            }
            if (ViewModel.AddCookieAuth && !ViewModel.AddAuthentication)
            {
                Write("builder.Services\r\n" +
                      "    .AddAuthentication(sharedOptions =>\r\n" +
                      "    {\r\n" +
                      "        sharedOptions.DefaultScheme = CookieAuthenticationDefaults.AuthenticationScheme;\r\n" +
                      "    })\r\n" +
                      "    .AddCookie(CookieAuthenticationDefaults.AuthenticationScheme, options => \r\n" +
                      "    {\r\n" +
                      "        options.Events = new CookieAuthenticationEvents\r\n" +
                      "        {\r\n" +
                      "            OnRedirectToReturnUrl = c => DotvvmAuthenticationHelper.ApplyRedirectResponse(c.HttpContext, c.RedirectUri),\r\n" +
                      "            OnRedirectToAccessDenied = c => DotvvmAuthenticationHelper.ApplyStatusCodeResponse(c.HttpContext, 403),\r\n" +
                      "            OnRedirectToLogin = c => DotvvmAuthenticationHelper.ApplyRedirectResponse(c.HttpContext, c.RedirectUri),\r\n" +
                      "            OnRedirectToLogout = c => DotvvmAuthenticationHelper.ApplyRedirectResponse(c.HttpContext, c.RedirectUri)\r\n" +
                      "        };\r\n" +
                      "        options.LoginPath = \"/login\";\r\n" +
                      "    });\r\n");
            }
            else if (ViewModel.AddAzureAdAuth)
            {
                Write("builder.Services\r\n" +
                      "    .AddAuthentication(sharedOptions =>\r\n" +
                      "    {\r\n" +
                      "        sharedOptions.DefaultScheme = CookieAuthenticationDefaults.AuthenticationScheme;\r\n" +
                      "        sharedOptions.DefaultChallengeScheme = OpenIdConnectDefaults.AuthenticationScheme;\r\n" +
                      "    })\r\n" +
                      "    .AddCookie(CookieAuthenticationDefaults.AuthenticationScheme)\r\n" +
                      "    .AddOpenIdConnect(OpenIdConnectDefaults.AuthenticationScheme, options =>\r\n" +
                      "    {\r\n" +
                      "        options.ClientId = builder.Configuration[\"AzureAD:ClientId\"];\r\n" +
                      "        options.Authority = string.Format(builder.Configuration[\"AzureAd:AadInstance\"], builder.Configuration[\"AzureAd:Tenant\"]);\r\n" +
                      "        options.SignedOutRedirectUri = builder.Configuration[\"AzureAd:PostLogoutRedirectUri\"];\r\n" +
                      "        options.TokenValidationParameters = new TokenValidationParameters()\r\n" +
                      "        {\r\n" +
                      "            ValidateIssuer = builder.Configuration[\"AzureAd:Tenant\"] != \"common\"\r\n" +
                      "        };\r\n" +
                      "        options.Events = new OpenIdConnectEvents\r\n" +
                      "        {\r\n" +
                      "            OnRemoteFailure = context =>\r\n" +
                      "            {\r\n" +
                      "                context.HandleResponse();\r\n" +
                      "                context.Response.Redirect(\"/error\");\r\n" +
                      "                return Task.CompletedTask;\r\n" +
                      "            },\r\n" +
                      "            OnRedirectToIdentityProvider = context =>\r\n" +
                      "            {\r\n" +
                      "                var message = context.ProtocolMessage;\r\n" +
                      "                if (!string.IsNullOrEmpty(message.State))\r\n" +
                      "                {\r\n" +
                      "                    context.Properties.Items[OpenIdConnectDefaults.UserstatePropertiesKey] = message.State;\r\n" +
                      "                }\r\n" +
                      "                message.State = context.Options.StateDataFormat.Protect(context.Properties);\r\n" +
                      "                DotvvmAuthenticationHelper.ApplyRedirectResponse(context.HttpContext, context.ProtocolMessage.BuildRedirectUrl());\r\n" +
                      "                return Task.CompletedTask;\r\n" +
                      "            },\r\n" +
                      "            OnRedirectToIdentityProviderForSignOut = context =>\r\n" +
                      "            {\r\n" +
                      "                var message = context.ProtocolMessage;\r\n" +
                      "                if (!string.IsNullOrEmpty(message.State))\r\n" +
                      "                {\r\n" +
                      "                    context.Properties.Items[OpenIdConnectDefaults.UserstatePropertiesKey] = message.State;\r\n" +
                      "                }\r\n" +
                      "                message.State = context.Options.StateDataFormat.Protect(context.Properties);\r\n" +
                      "                DotvvmAuthenticationHelper.ApplyRedirectResponse(context.HttpContext, context.ProtocolMessage.BuildRedirectUrl());\r\n" +
                      "                return Task.CompletedTask;\r\n" +
                      "            }\r\n" +
                      "        };\r\n" +
                      "    });\r\n");
            }
            else
            {
                Write("builder.Services.AddAuthentication();\r\n");
            }

            Write("builder.Services.AddDotVVM<DotvvmStartup>();\r\n" +
                  "\r\n" +
                  "var app = builder.Build();\r\n" +
                  "\r\n" +
                  "if (!app.Environment.IsDevelopment())\r\n" +
                  "{\r\n" +
                  "    app.UseExceptionHandler(\"/Error\");\r\n" +
                  "    app.UseHsts();\r\n" +
                  "}\r\n" +
                  "\r\n" +
                  "app.UseHttpsRedirection();\r\n" +
                  "app.UseStaticFiles();\r\n" +
                  "\r\n" +
                  "app.UseRouting();\r\n" +
                  "app.UseAuthorization();\r\n" +
                  "\r\n" +
                  "app.UseDotVVM<DotvvmStartup>();\r\n");
            if (ViewModel.SupportsHotReload)
            {
                Write("app.MapDotvvmHotReload();\r\n");
            }

            Write("\r\napp.Run();");
            return GenerationEnvironment.ToString();
        }
    }
}
