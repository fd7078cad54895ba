namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common
{
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class GettingStarted_html : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = "GettingStarted.html";
            Write("<!DOCTYPE html>\r\n<html>\r\n<head>\r\n    <meta charset=\"utf-8\" />\r\n    <meta name=\"viewport\" content" +
                    "=\"width=device-width, initial-scale=1.0\">\r\n    <link rel=\"stylesheet\" type=\"text/css\" hre" +
                    "f=\"Style.css\">\r\n    <title>Getting started</title>\r\n    \r\n    <link href=\"https://maxcdn.b" +
                    "ootstrapcdn.com/font-awesome/4.7.0/css/font-awesome.min.css\" rel=\"stylesheet\"/>\r\n    <styl" +
                    "e>\r\n        body {\r\n            margin: 0;\r\n            font-family: \'Segoe UI\', Tahoma, " +
                    "Geneva, Verdana, sans-serif;\r\n        }\r\n\r\n        .main-container {\r\n            box-s" +
                    "izing: border-box;\r\n            margin: 0 auto;\r\n            width: 90%;\r\n        }\r\n" +
                    "\r\n        .app-logo {\r\n            width: 200px;\r\n            margin-top: 1rem;\r\n       " +
                    " }\r\n\r\n        .top-container {\r\n        }\r\n\r\n        .top-container > h1 {\r\n            " +
                    "color: #3773c2;\r\n            font-size: 18px;\r\n            font-weight: 500;\r\n            " +
                    "text-transform: uppercase;\r\n        }\r\n\r\n\r\n        .section-container {\r\n            di" +
                    "splay: flex;\r\n            flex-wrap: wrap;\r\n            flex-direction: row;\r\n            " +
                    "justify-content: space-between;\r\n        }\r\n\r\n        .section-container .content-box " +
                    "{\r\n            flex: 0 1 32%;\r\n        }\r\n\r\n        .section-container .content-box > h1 " +
                    "{\r\n            color: #3773c2;\r\n            font-size: 18px;\r\n            font-weight: 500;" +
                    "\r\n            text-transform: uppercase;\r\n        }\r\n\r\n        .section-container .con" +
                    "tent-box > a {\r\n            background-color: #27bf89;\r\n            color: white;\r\n         " +
                    "   padding: 10px 25px;\r\n            text-align: center;\r\n            text-decoration: none;" +
                    "\r\n            display: inline-block;\r\n            font-size: 16px;\r\n            margin: 10p" +
                    "x auto;\r\n            cursor: pointer;\r\n            border-radius: 50px;\r\n            transi" +
                    "tion: all 0.1s ease;\r\n            border-width: 0;\r\n        }\r\n\r\n        .section-container" +
                    " .content-box > a:after {\r\n            font-size: 16px;\r\n            padding-top: 10px;\r\n     " +
                    "       padding-left: 10px;\r\n            font-family: \"FontAwesome\";\r\n            content: \"" +
                    "\\f061\";\r\n        }\r\n\r\n        .section-container .content-box > a:hover {\r\n            bac" +
                    "kground-color: #52cba0;\r\n            transition: background-color 0.3s;\r\n            color: w" +
                    "hite;\r\n            text-decoration: none;\r\n        }\r\n\r\n    </style>\r\n</head>\r\n<body>\r\n   " +
                    " <div class=\"main-container\">\r\n        <img src=\"https://www.vendor.example/Content/images/logos" +
                    "/logo-dotvvm.svg\" class=\"app-logo\" />\r\n\r\n        <section class=\"top-container\">\r\n         " +
                    "   <h1>\r\n                Project Contents\r\n            </h1>\r\n            The project you ha" +
                    "ve just created contains the following files:\r\n            <ul>\r\n                <li><code>Vi" +
                    "ews/*.dothml</code> are the files that describe individual pages of your app using enhanced H" +
                    "TML syntax.</li>\r\n                <li><code>Views/masterpage.dotmaster</code> is a master p" +
                    "age of your application. It should define the base layout for your site and is common for al" +
                    "l of your pages. See <a href=\"https://www.dotvvm.com/docs/tutorials/basics-master-pages/late" +
                    "st\">documentation</a> for more information about master pages.</li>\r\n                <li><" +
                    "code>ViewModels/*.cs</code> are viewmodels of your application - C# classes referenced from <" +
                    "code>.dothtml</code> files using the <code>@viewModel</code> directive.</li>\r\n                " +
                    "<li><code>Startup.cs</code> is OWIN / ASP.NET Core startup class which registers DotVVM and a" +
                    "ll other middlewares.</li>\r\n                <li><code>DotvvmStartup.cs</code> contains the " +
                    "configuration of DotVVM (see <a href=\"https://www.dotvvm.com/docs/tutorials/basics-configura" +
                    "tion/latest\">documentation</a> for details).</li>\r\n\t\t\t");
            
            #line 154 "GettingStarted.html.tt"
 if (ViewModel.AddCrud) { 
            
            #line default
            #line hidden
            Write("\t\t\t\t<li><code>DAL/*.cs</code> contains classes which are used as data accesss layer of your a" +
                    "pp. In real-world applications, you should put these into separate project.</li>\r\n           " +
                    "     <li><code>Services/*.cs</code> and <code>Models/*.cs</code> contains classes which serve a" +
                    "s a business layer of your application. Again, you should put these into separate project in" +
                    " real-world apps.</li>\r\n\t\t\t");
            
            #line 158 "GettingStarted.html.tt"
 } else if (ViewModel.AddAuthentication) { 
            
            #line default
            #line hidden
            Write("\t\t\t\t<li><code>DAL/*.cs</code> contains classes which are used as data accesss layer of your a" +
                    "pp. In real-world applications, you should put these into separate project.</li>\r\n           " +
                    "     <li><code>Services/*.cs</code> and <code>Models/*.cs</code> contains classes which serve a" +
                    "s a business layer of your application. Again, you should put these into separate project in" +
                    " real-world apps.</li>\r\n\t\t\t");
            
            #line 162 "GettingStarted.html.tt"
 } 

            
            #line default
            #line hidden
            Write("            </ul>\r\n        </section>\r\n        \r\n        \r\n        \r\n        <!--Theese are inform" +
                    "ation that will be shown to an empty project.-->\r\n        <section class=\"section-container" +
                    "\">\r\n            <div class=\"content-box\">\r\n                <h1><i class=\"fa fa-graduation-ca" +
                    "p\"></i> Tutorial</h1>\r\n                If you are new to DotVVM, you can learn basics of Do" +
                    "tVVM at DotVVM Academy. It will guide you through the principles of DotVVM and make you rea" +
                    "dy to get started with DotVVM development.<br />\r\n                <a href=\"https://academy.d" +
                    "otvvm.com/\">Visit DotVVM Academy</a>\r\n            </div>\r\n            <div class=\"content-b" +
                    "ox\">\r\n\t\t\t");
            
            #line 175 "GettingStarted.html.tt"
 if (ViewModel.AddBusinessPack) { 
            
            #line default
            #line hidden
            Write("\t\t\t\t<h1><i class=\"fa fa-code\"></i> Business Pack controls</h1>\r\n                You hav" +
                    "e installed Business Pack package in your project. <strong>DotVVM Business Pack</strong> is " +
                    "a set of more than 20 professional controls that will speed up development of your enterpris" +
                    "e web applications.<br />\r\n                <a href=\"https://www.dotvvm.com/docs/controls/busi" +
                    "nesspack/Alert/latest\">List of all controls</a>\r\n\t\t\t");
            
            #line 179 "GettingStarted.html.tt"
 } else if (ViewModel.AddBootstrapControls) { 
            
            #line default
            #line hidden
            Write("\t\t\t\t<h1><i class=\"fa fa-code\"></i> Bootstrap controls</h1>\r\n                You have ins" +
                    "talled Bootstrap package in your project. <strong>Bootstrap for DotVVM</strong> contains mor" +
                    "e than 40 Bootstrap controls with full support of DotVVM data-binding.<br />\r\n                <" +
                    "a href=\"https://www.dotvvm.com/docs/controls/bootstrap/Accordion/latest\">List of Bootstrap c" +
                    "ontrols</a>\r\n\t\t\t");
            
            #line 183 "GettingStarted.html.tt"
 } else { 
            
            #line default
            #line hidden
            Write("                <h1><i class=\"fa fa-code\"></i> Built-in controls</h1>\r\n                DotVVM contain" +
                    "s about 25 built-in controls. You can use them for building forms, displaying collections of" +
                    " objects, performing validation or adding resources to your project.<br />\r\n                <a " +
                    "href=\"https://www.dotvvm.com/docs/tutorials/basics-built-in-controls/latest\">List of all contro" +
                    "ls</a>\r\n\t\t\t");
            
            #line 187 "GettingStarted.html.tt"
 } 

            
            #line default
            #line hidden
            Write("            </div>\r\n            <div class=\"content-box\">\r\n\t\t\t");
            
            #line 190 "GettingStarted.html.tt"
 if (ViewModel.AddCookieAuth) { 
            
            #line default
            #line hidden
            Write(" \r\n\t\t\t\t<h1><i class=\"fa fa-shield\"></i> Authentication</h1>\r\n                You have add" +
                    "ed cookie authentication in the project. DotVVM integrates with ASP.NET authentication infr" +
                    "astructure.<br />\r\n                <a href=\"https://www.dotvvm.com/docs/tutorials/advanced-aut" +
                    "hentication-authorization/latest\">More information</a>\r\n\t\t\t");
            
            #line 194 "GettingStarted.html.tt"
 } else if (ViewModel.AddAuthentication) { 
            
            #line default
            #line hidden
            Write("\t\t\t\t<h1><i class=\"fa fa-shield\"></i> Authentication</h1>\r\n                You have added " +
                    "sample authentication pages in the project. It uses ASP.NET Identity with EntityFramework i" +
                    "dentity store. <br />\r\n                <a href=\"https://www.dotvvm.com/docs/tutorials/advanced" +
                    "-authentication-authorization/latest\">More information</a>\r\n\t\t\t");
            
            #line 198 "GettingStarted.html.tt"
 } else if (ViewModel.AddAzureAdAuth) { 
            
            #line default
            #line hidden
            Write("\t\t\t\t<h1><i class=\"fa fa-shield\"></i> Authentication</h1>\r\n\t\t\t\tYou have added Azure Active" +
                    " Directory authentication in the project. Don\'t forget to add your Azure AD information t" +
                    "o <code>appsettings.json</code> or <code>web.config</code>! <br />\r\n\t\t\t\t<a href=\"https://www." +
                    "dotvvm.com/docs/tutorials/advanced-authentication-authorization/latest\">More information</a>\r\n" +
                    "\t\t\t");
            
            #line 202 "GettingStarted.html.tt"
 } else { 
            
            #line default
            #line hidden
            Write("                <h1><i class=\"fa fa-shield\"></i> Authentication</h1>\r\n                You have c" +
                    "hosen not to add authentication to the project. If you change your mind, you can find all th" +
                    "e information about authentication in DotVVM in the documentation.<br />\r\n                <a" +
                    " href=\"https://www.dotvvm.com/docs/tutorials/advanced-authentication-authorization/latest\">Mor" +
                    "e information</a>\r\n\t\t\t");
            
            #line 206 "GettingStarted.html.tt"
 } 

            
            #line default
            #line hidden
            Write("            </div>\r\n        </section>\r\n    </div>\r\n</body>\r\n</html>");
            return this.GenerationEnvironment.ToString();
        }
    }
}
