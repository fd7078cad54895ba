namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore
{
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
    [GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "18.0.0.0")]
    public class DotvvmStartup : BaseTemplate
    {
#line hidden
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            this.FilePath = "DotvvmStartup.cs";
            this.Write("using DotVVM.Framework.Configuration;\r\nusing DotVVM.Framework.ResourceManagement;" +
                    "\r\nusing DotVVM.Framework.Routing;\r\nusing Microsoft.Extensions.DependencyInjec" +
                    "tion;\r\n");
            
            #line 7 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (ViewModel.AddBootstrapControls) { 
            
            #line default
            #line hidden
            this.Write("using DotVVM.Framework.Controls.Bootstrap;\r\n");
            
            #line 8 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            
            #line 9 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (ViewModel.AddBootstrapFourControls) { 
            
            #line default
            #line hidden
            this.Write("using DotVVM.Framework.Controls.Bootstrap4;\r\n");
            
            #line 10 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            
            #line 11 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (ViewModel.AddBootstrapFiveControls) { 
            
            #line default
            #line hidden
            this.Write("using DotVVM.Bootstrap5;\r\n");
            
            #line 12 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            
            #line 13 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (ViewModel.AddTailwindUi) { 
            
            #line default
            #line hidden
            this.Write("using DotVVM.Controls.Tailwind;\r\n");
            
            #line 14 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            this.Write("\r\nnamespace ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write("\r\n{\r\n    public class DotvvmStartup : IDotvvmStartup, IDotvvmServiceConfigurator" +
                    "\r\n    {\r\n        // For more information about this class, visit https://dotvv" +
                    "m.com/docs/tutorials/basics-project-structure\r\n        public void Configure(Do" +
                    "tvvmConfiguration config, string applicationPath)\r\n        {\r\n");
            
            #line 21 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (ViewModel.AddBootstrapControls) { 
            
            #line default
            #line hidden
            this.Write("            config.AddBootstrapConfiguration(new DotvvmBootstrapOptions\r\n            " +
                    "{\r\n                BootstrapCssUrl = \"~/lib/bootstrap/css/bootstrap.min.css\",\r\n  " +
                    "              BootstrapJsUrl = \"~/lib/bootstrap/js/bootstrap.min.js\",\r\n          " +
                    "      JQueryUrl = \"~/lib/jquery/jquery.min.js\"\r\n            });\r\n");
            
            #line 27 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            
            #line 28 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (ViewModel.AddBootstrapFourControls) { 
            
            #line default
            #line hidden
            this.Write("            config.AddBootstrap4Configuration(DotvvmBootstrapOptions.CreateDefaultS" +
                    "ettings());\r\n");
            
            #line 30 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            
            #line 31 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (ViewModel.AddBootstrapFiveControls) { 
            
            #line default
            #line hidden
            this.Write("            config.AddBootstrap5Configuration();\r\n");
            
            #line 33 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            
            #line 34 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (ViewModel.AddTailwindUi) { 
            
            #line default
            #line hidden
            this.Write("            config.AddTailwindControls();\r\n");
            
            #line 36 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            this.Write("\r\n            ConfigureRoutes(config, applicationPath);\r\n            ConfigureControls" +
                    "(config, applicationPath);\r\n            ConfigureResources(config, applicatio" +
                    "nPath);\r\n        }\r\n\r\n        private void ConfigureRoutes(DotvvmConfiguration c" +
                    "onfig, string applicationPath)\r\n        {\r\n            config.RouteTable.Add(\"D" +
                    "efault\", \"\", \"Views/Default.dothtml\");\r\n");
            
            #line 46 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (ViewModel.AddCrud) { 
            
            #line default
            #line hidden
            this.Write("            config.RouteTable.Add(\"CRUD_Detail\", \"detail/{Id}\", \"Views/CRUD/Detail" +
                    ".dothtml\");\r\n            config.RouteTable.Add(\"CRUD_Edit\", \"edit/{Id}\", \"Views" +
                    "/CRUD/Edit.dothtml\");\r\n");
            
            #line 49 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            this.Write("\r\n            // Uncomment the following line to auto-register all dothtml files in" +
                    " the Views folder\r\n            // config.RouteTable.AutoDiscoverRoutes(new Defaul" +
                    "tRouteStrategy(config, viewsFolder: \"Views\"));   \r\n        }\r\n\r\n        private " +
                    "void ConfigureControls(DotvvmConfiguration config, string applicationPath)\r\n    " +
                    "    {\r\n            // register code-only controls and markup controls\r\n        }\r" +
                    "\n\r\n        private void ConfigureResources(DotvvmConfiguration config, string app" +
                    "licationPath)\r\n        {\r\n            // register custom resources and adjust pa" +
                    "ths to the built-in resources\r\n");
            
            #line 58 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (!ViewModel.AddBootstrapFourControls && !ViewModel.AddBootstrapFiveControls) { 
            
            #line default
            #line hidden
            
            #line 59 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
if (ViewModel.AddBootstrap || ViewModel.AddBootstrapFour || ViewModel.AddBootstrapFive) { 
            
            #line default
            #line hidden
            this.Write("            config.Resources.Register(\"bootstrap-css\", new StylesheetResource\r\n   " +
                    "         {\r\n                Location = new UrlResourceLocation(\"~/lib/bootstrap/c" +
                    "ss/bootstrap.min.css\")\r\n            });\r\n            config.Resources.Register" +
                    "(\"bootstrap\", new ScriptResource\r\n            {\r\n                Location = new U" +
                    "rlResourceLocation(\"~/lib/bootstrap/js/bootstrap.min.js\"),\r\n                Depen" +
                    "dencies = new[] { \"bootstrap-css\" , \"jquery\" }\r\n            });\r\n");
            
            #line 66 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
}if (ViewModel.AddjQuery || ViewModel.AddBootstrap || ViewModel.AddBootstrapFour || ViewModel.AddBootstrapFive) { 
            
            #line default
            #line hidden
            this.Write("            config.Resources.Register(\"jquery\", new ScriptResource\r\n            {" +
                    "\r\n                Location = new UrlResourceLocation(\"~/lib/jquery/jquery.min.js" +
                    "\")\r\n            });\r\n");
            
            #line 70 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            
            #line 71 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            
            #line 72 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (ViewModel.AddCrud || ViewModel.AddAuthentication) { 
            
            #line default
            #line hidden
            this.Write("            config.Resources.Register(\"Styles\", new StylesheetResource()\r\n          " +
                    "  {\r\n                Location = new UrlResourceLocation(\"~/styles.css\")\r\n        " +
                    "    });\r\n");
            
            #line 76 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} else{ 
            
            #line default
            #line hidden
            this.Write("            config.Resources.Register(\"Styles\", new StylesheetResource()\r\n          " +
                    "  {\r\n                Location = new UrlResourceLocation(\"~/Resources/style.css\")" +
                    "\r\n            });\r\n");
            
            #line 81 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            
            #line 82 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (ViewModel.AddTailwind) { 
            
            #line default
            #line hidden
            this.Write("            config.Resources.Register(\"App\", new StylesheetResource()\r\n            {" +
                    "\r\n");
            
            #line 84 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
if (ViewModel.AddTailwindUi) { 
            
            #line default
            #line hidden
            this.Write("                Dependencies = new string[] { \"dotvvm-tailwind-css\" },\r\n");
            
            #line 85 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            this.Write("                Location = new UrlResourceLocation(\"~/app.css\")\r\n            });" +
                    "\r\n");
            
            #line 87 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            this.Write(" \r\n        }\r\n\r\n        public void ConfigureServices(IDotvvmServiceCollection op" +
                    "tions)\r\n        {\r\n            options.AddDefaultTempStorages(\"temp\");\r\n");
            
            #line 93 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (ViewModel.AddBusinessPack) { 
            
            #line default
            #line hidden
            this.Write("            options.AddBusinessPack();\r\n");
            
            #line 95 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            
            #line 96 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
 if (ViewModel.SupportsHotReload) { 
            
            #line default
            #line hidden
            this.Write("            options.AddHotReload();\r\n");
            
            #line 98 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\DotvvmStartup.cs.cs"
} 
            
            #line default
            #line hidden
            this.Write("        }\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }
    }
}
