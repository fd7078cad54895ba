/*
 * Builds the text of a DotVVM startup class for a new ASP.NET Core project and returns it as a
 * string. The wizard's ViewModel flags decide which using directives, Business Pack or Bootstrap
 * configuration calls, CRUD routes and resource registrations appear in the output. Fixed text and
 * conditional fragments are appended in strict top-to-bottom order, so each conditional block sits
 * inside a method body that an earlier fixed fragment opened and a later one closes. The generated
 * Configure method calls three private helpers, and of those only ConfigureRoutes and
 * ConfigureResources get conditional content.
 */
namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore
{
    public class DotvvmStartup : BaseTemplate
    {
        public override string TransformText()
        {
            Write("\t");
            // Relative name under which the generated text is stored; unlike the view models, this
            // file is not placed in a subfolder.
            FilePath = "DotvvmStartup.cs";
            WriteLines(
                "using DotVVM.Framework.Configuration;",
                "using DotVVM.Framework.ResourceManagement;",
                "using DotVVM.Framework.Routing;");
            if (ViewModel.AddBootstrapControls)
            {
                WriteLines("using DotVVM.Framework.Controls.Bootstrap;");
            }
            WriteLines("");
            // The namespace line is assembled in pieces: for a root namespace "MyApp", Write gives
            // "namespace MyApp" and the leading "" passed to WriteLines ends that line, so the
            // output is "namespace MyApp", a line break, then "{".
            Write("namespace ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            WriteLines(
                "",
                "{",
                "    public class DotvvmStartup : IDotvvmStartup",
                "    {",
                "        // For more information about this class, visit https://dotvvm.com/docs/tutorials/basics-project-structure",
                "        public void Configure(DotvvmConfiguration config, string applicationPath)",
                "        {");
            if (ViewModel.AddBusinessPack)
            {
                WriteLines("            config.AddBusinessPackConfiguration();");
            }
            if (ViewModel.AddBootstrapControls)
            {
                WriteLines(
                    "            config.AddBootstrapConfiguration(new DotvvmBootstrapOptions",
                    "            {",
                    "                BootstrapCssUrl = \"~/lib/bootstrap/dist/css/bootstrap.min.css\",",
                    "                BootstrapJsUrl = \"~/lib/bootstrap/dist/js/bootstrap.min.js\"",
                    "            });");
            }
            // Opens ConfigureRoutes and leaves it open after the Default route, which maps the
            // empty URL, so the optional CRUD routes can be appended before the closing brace
            // written below.
            WriteLines(
                "            ConfigureRoutes(config, applicationPath);",
                "            ConfigureControls(config, applicationPath);",
                "            ConfigureResources(config, applicationPath);",
                "        }",
                "",
                "        private void ConfigureRoutes(DotvvmConfiguration config, string applicationPath)",
                "        {",
                "            config.RouteTable.Add(\"Default\", \"\", \"Views/default.dothtml\");");
            // The two CRUD routes take an Id route parameter and are added before
            // AutoDiscoverRoutes runs.
            if (ViewModel.AddCrud)
            {
                WriteLines(
                    "            config.RouteTable.Add(\"CRUD_Detail\", \"detail/{Id}\", \"Views/CRUD/Detail.dothtml\");",
                    "            config.RouteTable.Add(\"CRUD_Edit\", \"edit/{Id}\", \"Views/CRUD/Edit.dothtml\");");
            }
            WriteLines(
                "            config.RouteTable.AutoDiscoverRoutes(new DefaultRouteStrategy(config));    ",
                "        }",
                "",
                "        private void ConfigureControls(DotvvmConfiguration config, string applicationPath)",
                "        {",
                "            // register code-only controls and markup controls",
                "        }",
                "",
                "        private void ConfigureResources(DotvvmConfiguration config, string applicationPath)",
                "        {",
                "            // register custom resources and adjust paths to the built-in resources");
            // AddBootstrap is a different flag from AddBootstrapControls: it registers plain
            // Bootstrap resources, where bootstrap-theme and the bootstrap script both depend on
            // bootstrap-css.
            if (ViewModel.AddBootstrap)
            {
                WriteLines(
                    "            config.Resources.Register(\"bootstrap-css\", new StylesheetResource",
                    "            {",
                    "                Location = new UrlResourceLocation(\"~/lib/bootstrap/dist/css/bootstrap.min.css\")",
                    "            });",
                    "            config.Resources.Register(\"bootstrap-theme\", new StylesheetResource",
                    "            {",
                    "                Location = new UrlResourceLocation(\"~/lib/bootstrap/dist/css/bootstrap-theme.min.css\"),",
                    "                Dependencies = new[] { \"bootstrap-css\" }",
                    "            });",
                    "            config.Resources.Register(\"bootstrap\", new ScriptResource",
                    "            {",
                    "                Location = new UrlResourceLocation(\"~/lib/bootstrap/dist/js/bootstrap.min.js\"),",
                    "                Dependencies = new[] { \"bootstrap-css\" , \"jquery\" }",
                    "            });");
            }
            // jQuery is also emitted when only AddBootstrap is set, because the bootstrap script
            // resource registered above names "jquery" as a dependency.
            if (ViewModel.AddjQuery || ViewModel.AddBootstrap)
            {
                WriteLines(
                    "            config.Resources.Register(\"jquery\", new ScriptResource",
                    "            {",
                    "                Location = new UrlResourceLocation(\"~/lib/jquery/dist/jquery.min.js\")",
                    "            });");
            }
            // One shared stylesheet serves both the CRUD pages and the authentication pages, so
            // either flag emits it, and it is emitted only once when both are set.
            if (ViewModel.AddCrud || ViewModel.AddAuthentication)
            {
                WriteLines(
                    "\t\t\tconfig.Resources.Register(\"Styles\", new StylesheetResource()",
                    "            {",
                    "                Location = new UrlResourceLocation(\"~/styles.css\")",
                    "            });");
            }
            // Closes ConfigureResources, the class and the namespace, matching the braces opened
            // in the earlier fixed fragments.
            WriteLines(
                "        }",
                "    }",
                "}");
            return GenerationEnvironment.ToString();
        }

        /// <summary>
        /// Appends each argument followed by CRLF, so an empty string produces an empty line and a
        /// single call can finish a line started with Write.
        /// </summary>
        private void WriteLines(params string[] lines)
        {
            foreach (var line in lines)
            {
                Write(line);
                Write("\r\n");
            }
        }
    }
}
