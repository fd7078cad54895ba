namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "18.0.0.0")]
    public class GettingStarted_html : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = "GettingStarted.html";
            Write("<!DOCTYPE html>\r\n" +
                  "<html>\r\n" +
                  "<head>\r\n" +
                  "    <meta charset=\"utf-8\" />\r\n" +
                  "    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">\r\n" +
                  "    <title>Getting started</title>\r\n" +
                  "    \r\n" +
                  "    <link href=\"https://maxcdn.bootstrapcdn.com/font-awesome/4.7.0/css/font-awesome.min.css\" rel=\"stylesheet\"/>\r\n" +
                  "    <style>\r\n" +
                  "        body {\r\n" +
                  "            margin: 0;\r\n" +
                  "            font-family: 'Segoe UI', Tahoma, Geneva, Verdana, sans-serif;\r\n" +
                  "        }\r\n" +
                  "\r\n" +
                  "        .main-container {\r\n" +
                  "            box-sizing: border-box;\r\n" +
                  "            margin: 0 auto;\r\n" +
                  "            width: 90%;\r\n" +
                  "        }\r\n" +
                  "\r\n" +
                  "        .app-logo {\r\n" +
                  "            width: 200px;\r\n" +
                  "            margin-top: 1rem;\r\n" +
                  "        }\r\n" +
                  "\r\n" +
                  "        .top-container {\r\n" +
                  "        }\r\n" +
                  "\r\n" +
                  "        .top-container > h1 {\r\n" +
                  "            color: #3773c2;\r\n" +
                  "            font-size: 18px;\r\n" +
                  "            font-weight: 500;\r\n" +
                  "            text-transform: uppercase;\r\n" +
                  "        }\r\n" +
                  "\r\n" +
                  "\r\n" +
                  "        .section-container {\r\n" +
                  "            display: flex;\r\n" +
                  "            flex-wrap: wrap;\r\n" +
                  "            flex-direction: row;\r\n" +
                  "            justify-content: space-between;\r\n" +
                  "        }\r\n" +
                  "\r\n" +
                  "        .section-container .content-box {\r\n" +
                  "            flex: 0 1 32%;\r\n" +
                  "        }\r\n" +
                  "\r\n" +
                  "        .section-container .content-box > h1 {\r\n" +
                  "            color: #3773c2;\r\n" +
                  "            font-size: 18px;\r\n" +
                  "            font-weight: 500;\r\n" +
                  "            text-transform: uppercase;\r\n" +
                  "        }\r\n" +
                  "\r\n" +
                  "        .section-container .content-box > a {\r\n" +
                  "            background-color: #27bf89;\r\n" +
                  "            color: white;\r\n" +
                  "            padding: 10px 25px;\r\n" +
                  "            text-align: center;\r\n" +
                  "            text-decoration: none;\r\n" +
                  "            display: inline-block;\r\n" +
                  "            font-size: 16px;\r\n" +
                  "            margin: 10px auto;\r\n" +
                  "            cursor: pointer;\r\n" +
                  "            border-radius: 50px;\r\n" +
                  "            transition: all 0.1s ease;\r\n" +
                  "            border-width: 0;\r\n" +
                  "        }\r\n" +
                  "\r\n" +
                  "        .section-container .content-box > a:after {\r\n" +
                  "            font-size: 16px;\r\n" +
                  "            padding-top: 10px;\r\n" +
                  "            padding-left: 10px;\r\n" +
                  "            font-family: \"FontAwesome\";\r\n" +
                  "            content: \"\\f061\";\r\n" +
                  "        }\r\n" +
                  "\r\n" +
                  "        .section-container .content-box > a:hover {\r\n" +
                  "            background-color: #52cba0;\r\n" +
                  "            transition: background-color 0.3s;\r\n" +
                  "            color: white;\r\n" +
                  "            text-decoration: none;\r\n" +
                  "        }\r\n" +
                  "\r\n" +
                  "    </style>\r\n" +
                  "</head>\r\n" +
                  "<body>\r\n" +
                  "    <div class=\"main-container\">\r\n" +
                  "        <img src=\"https://www.dotvvm.com/Images/logos/logo-dotvvm.svg\" class=\"app-logo\" />\r\n" +
                  "\r\n" +
                  "        <section class=\"top-container\">\r\n" +
                  "            <h1>\r\n" +
                  "                Project Contents\r\n" +
                  "            </h1>\r\n" +
                  "            The project you have just created contains the following files:\r\n" +
                  "            <ul>\r\n" +
                  "                <li><code>Views/*.dothml</code> are the files that describe individual pages of your app using enhanced HTML syntax.</li>\r\n" +
                  "                <li><code>Views/masterpage.dotmaster</code> is a master page of your application. It should define the base layout for your site and is common for all of your pages. See <a href=\"https://www.dotvvm.com/docs/tutorials/basics-master-pages/latest\">documentation</a> for more information about master pages.</li>\r\n" +
                  "                <li><code>ViewModels/*.cs</code> are viewmodels of your application - C# classes referenced from <code>.dothtml</code> files using the <code>@viewModel</code> directive.</li>\r\n" +
                  "                <li><code>DotvvmStartup.cs</code> contains the configuration of DotVVM (see <a href=\"https://www.dotvvm.com/docs/tutorials/basics-configuration/latest\">documentation</a> for details).</li>\r\n" +
                  "            ");
            if (ViewModel.AddCrud)
            {
                Write("                <li><code>DAL/*.cs</code> contains classes which are used as data access layer of your app. In real-world applications, you should put these into separate project.</li>\r\n" +
                      "                <li><code>Services/*.cs</code> and <code>Models/*.cs</code> contains classes which serve as a business layer of your application. Again, you should put these into separate project in real-world apps.</li>\r\n" +
                      "            ");
            }
            else if (ViewModel.AddAuthentication)
            {
                Write("                <li><code>DAL/*.cs</code> contains classes which are used as data access layer of your app. In real-world applications, you should put these into separate project.</li>\r\n" +
                      "                <li><code>Services/*.cs</code> and <code>Models/*.cs</code> contains classes which serve as a business layer of your application. Again, you should put these into separate project in real-world apps.</li>\r\n" +
                      "            ");
            }
            Write("            </ul>\r\n" +
                  "        </section>\r\n" +
                  "        ");
            if (ViewModel.VisualStudioVersion == 15 && ViewModel.AspNetCore)
            {
                Write("        <section class=\"top-container\">\r\n" +
                      "            <h1>\r\n" +
                      "                Prerequisites\r\n" +
                      "            </h1>\r\n" +
                      "\r\n" +
                      "            <i style=\"color: #a70c0c\">Make sure you have installed .NET Core 2.2 SDK that supports Visual Studio 2017 (v15.9).</i>\r\n" +
                      "            <br />\r\n" +
                      "            <i>You can download the SDK <a href=\"https://dotnet.microsoft.com/download/dotnet-core/2.2\">https://dotnet.microsoft.com/download/dotnet-core/2.2</a>.</i>\r\n" +
                      "            <br /><br />\r\n" +
                      "        </section>\r\n" +
                      "        ");
            }
            Write("        \r\n" +
                  "        \r\n" +
                  "        <!--Theese are information that will be shown to an empty project.-->\r\n" +
                  "        <section class=\"section-container\">\r\n" +
                  "            <div class=\"content-box\">\r\n" +
                  "                <h1><i class=\"fa fa-graduation-cap\"></i> Tutorial</h1>\r\n" +
                  "                If you are new to DotVVM, you can learn basics of DotVVM at DotVVM Academy. It will guide you through the principles of DotVVM and make you ready to get started with DotVVM development.<br />\r\n" +
                  "                <a href=\"https://academy.dotvvm.com/\">Visit DotVVM Academy</a>\r\n" +
                  "            </div>\r\n" +
                  "            <div class=\"content-box\">\r\n" +
                  "            ");
            if (ViewModel.AddBusinessPack)
            {
                Write("                <h1><i class=\"fa fa-code\"></i> Business Pack controls</h1>\r\n" +
                      "                You have installed Business Pack package in your project. <strong>DotVVM Business Pack</strong> is a set of more than 20 professional controls that will speed up development of your enterprise web applications.<br />\r\n" +
                      "                <a href=\"https://www.dotvvm.com/docs/controls/businesspack/Alert/latest\">List of all controls</a>\r\n" +
                      "            ");
            }
            else if (ViewModel.AddBootstrapControls)
            {
                Write("                <h1><i class=\"fa fa-code\"></i> Bootstrap controls</h1>\r\n" +
                      "                You have installed Bootstrap package in your project. <strong>Bootstrap for DotVVM</strong> contains more than 40 Bootstrap controls with full support of DotVVM data-binding.<br />\r\n" +
                      "                <a href=\"https://www.dotvvm.com/docs/controls/bootstrap/Accordion/latest\">List of Bootstrap controls</a>\r\n" +
                      "            ");
            }
            else if (ViewModel.AddBootstrapFourControls)
            {
                Write("                <h1><i class=\"fa fa-code\"></i> Bootstrap controls</h1>\r\n" +
                      "                You have installed Bootstrap 4 package in your project. <strong>Bootstrap 4 for DotVVM</strong> contains more than 60 Bootstrap controls with full support of DotVVM data-binding.<br />\r\n" +
                      "                <a href=\"https://www.dotvvm.com/docs/controls/bootstrap4/Accordion/2.0\">List of Bootstrap 4 controls</a>\r\n" +
                      "            ");
            }
            else
            {
                Write("                <h1><i class=\"fa fa-code\"></i> Built-in controls</h1>\r\n" +
                      "                DotVVM contains about 25 built-in controls. You can use them for building forms, displaying collections of objects, performing validation or adding resources to your project.<br />\r\n" +
                      "                <a href=\"https://www.dotvvm.com/docs/tutorials/basics-built-in-controls/latest\">List of all controls</a>\r\n" +
                      "            ");
            }
            Write("            </div>\r\n" +
                  "            <div class=\"content-box\">\r\n" +
                  "            ");
            if (ViewModel.AddCookieAuth)
            {
                Write(" \r\n" +
                      "                <h1><i class=\"fa fa-shield\"></i> Authentication</h1>\r\n" +
                      "                You have added cookie authentication in the project. DotVVM integrates with ASP.NET authentication infrastructure.<br />\r\n" +
                      "                <a href=\"https://www.dotvvm.com/docs/tutorials/advanced-authentication-authorization/latest\">More information</a>\r\n" +
                      "            ");
            }
            else if (ViewModel.AddAuthentication)
            {
                Write("                <h1><i class=\"fa fa-shield\"></i> Authentication</h1>\r\n" +
                      "                You have added sample authentication pages in the project. It uses ASP.NET Identity with EntityFramework identity store. <br />\r\n" +
                      "                <a href=\"https://www.dotvvm.com/docs/tutorials/advanced-authentication-authorization/latest\">More information</a>\r\n" +
                      "            ");
            }
            else if (ViewModel.AddAzureAdAuth)
            {
                Write("                <h1><i class=\"fa fa-shield\"></i> Authentication</h1>\r\n" +
                      "                You have added Azure Active Directory authentication in the project. Don't forget to add your Azure AD information to <code>appsettings.json</code> or <code>web.config</code>! <br />\r\n" +
                      "                <a href=\"https://www.dotvvm.com/docs/tutorials/advanced-authentication-authorization/latest\">More information</a>\r\n" +
                      "            ");
            }
            else
            {
                Write("                <h1><i class=\"fa fa-shield\"></i> Authentication</h1>\r\n" +
                      "                You have chosen not to add authentication to the project. If you change your mind, you can find all the information about authentication in DotVVM in the documentation.<br />\r\n" +
                      "                <a href=\"https://www.dotvvm.com/docs/tutorials/advanced-authentication-authorization/latest\">More information</a>\r\n" +
                      "            ");
            }
            Write("            </div>\r\n" +
                  "        </section>\r\n" +
                  "    </div>\r\n" +
                  "</body>\r\n" +
                  "</html>");
            return GenerationEnvironment.ToString();
        }
    }
}
