using System;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class Web_config : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = "Web.config";
            WriteLines(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>",
                "<configuration>",
                "    <configSections>",
                "        <!-- For more information on Entity Framework configuration, visit http://go.microsoft.com/fwlink/?LinkID=237468 -->",
                "        <section name=\"entityFramework\" type=\"System.Data.Entity.Internal.ConfigFile.EntityFrameworkSection, EntityFramework, Version=6.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\" requirePermission=\"false\" />",
                "    </configSections>",
                "    <connectionStrings>");
            Write("        <add name=\"DefaultConnection\" connectionString=\"Data Source=(LocalDB)\\MSSQLLocalDB;Initial Catalog=");
            Write(ToStringHelper.ToStringWithCulture(string.Format("{0}_{1}", ViewModel.RootNamespace, Guid.NewGuid())));
            WriteLines(
                ";MultipleActiveResultSets=True;Integrated Security=True;\" providerName=\"System.Data.SqlClient\" />",
                "    </connectionStrings>",
                "    <system.web>",
                "        <compilation debug=\"true\" />",
                "    </system.web>",
                "    <entityFramework>",
                "        <defaultConnectionFactory type=\"System.Data.Entity.Infrastructure.LocalDbConnectionFactory, EntityFramework\">",
                "            <parameters>",
                "                <parameter value=\"mssqllocaldb\" />",
                "            </parameters>",
                "        </defaultConnectionFactory>",
                "        <providers>",
                "            <provider invariantName=\"System.Data.SqlClient\" type=\"System.Data.Entity.SqlServer.SqlProviderServices, EntityFramework.SqlServer\" />",
                "        </providers>",
                "    </entityFramework>",
                "    <runtime>",
                "        <assemblyBinding xmlns=\"urn:schemas-microsoft-com:asm.v1\">");
            WriteDotvvmBindingRedirect("DotVVM.Core");
            WriteDotvvmBindingRedirect("DotVVM.Framework");
            WriteLines(
                "\t\t\t<dependentAssembly>",
                "\t\t\t\t<assemblyIdentity name=\"System.Runtime.CompilerServices.Unsafe\" publicKeyToken=\"B03F5F7F11D50A3A\" culture=\"neutral\"/>",
                "\t\t\t\t<bindingRedirect oldVersion=\"0.0.0.0-4.0.4.1\" newVersion=\"4.0.4.1\"/>",
                "\t\t\t</dependentAssembly>",
                "\t\t\t<dependentAssembly>",
                "\t\t\t\t<assemblyIdentity name=\"System.Buffers\" publicKeyToken=\"CC7B13FFCD2DDD51\" culture=\"neutral\"/>",
                "\t\t\t\t<bindingRedirect oldVersion=\"0.0.0.0-4.0.3.0\" newVersion=\"4.0.3.0\"/>",
                "\t\t\t</dependentAssembly>",
                "\t\t\t<dependentAssembly>",
                "\t\t\t\t<assemblyIdentity name=\"Newtonsoft.Json\" publicKeyToken=\"30AD4FE6B2A6AEED\" culture=\"neutral\"/>",
                "\t\t\t\t<bindingRedirect oldVersion=\"0.0.0.0-12.0.0.0\" newVersion=\"12.0.0.0\"/>",
                "\t\t\t</dependentAssembly>",
                "\t\t\t<dependentAssembly>",
                "\t\t\t\t<assemblyIdentity name=\"Microsoft.Owin.Security\" publicKeyToken=\"31BF3856AD364E35\" culture=\"neutral\"/>",
                "\t\t\t\t<bindingRedirect oldVersion=\"0.0.0.0-4.2.2.0\" newVersion=\"4.2.2.0\"/>",
                "\t\t\t</dependentAssembly>",
                "\t\t\t<dependentAssembly>",
                "\t\t\t\t<assemblyIdentity name=\"Microsoft.Owin\" publicKeyToken=\"31BF3856AD364E35\" culture=\"neutral\"/>",
                "\t\t\t\t<bindingRedirect oldVersion=\"0.0.0.0-4.2.2.0\" newVersion=\"4.2.2.0\"/>",
                "\t\t\t</dependentAssembly>",
                "        </assemblyBinding>",
                "    </runtime>  ",
                "</configuration>");
            return GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get
            {
                return ViewModel.AddAuthentication || ViewModel.AddCrud;
            }
        }

        private void WriteDotvvmBindingRedirect(string assemblyName)
        {
            WriteLines(
                "            <dependentAssembly>",
                "                <assemblyIdentity name=\"" + assemblyName + "\" publicKeyToken=\"23f3607db32275da\" culture=\"neutral\"/>");
            Write("                <bindingRedirect oldVersion=\"0.0.0.0-");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.DotvvmPackagesAssemblyVersion));
            Write("\" newVersion=\"");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.DotvvmPackagesAssemblyVersion));
            WriteLines(
                "\"/>",
                "            </dependentAssembly>");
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
