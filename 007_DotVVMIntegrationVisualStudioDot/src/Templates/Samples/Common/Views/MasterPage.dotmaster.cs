namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Views
{
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class MasterPage_dotmaster : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("Views", "MasterPage.dotmaster");
            Write("@viewModel ");
            
            #line 5 "MasterPage.dotmaster.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".ViewModels.MasterPageViewModel, ");
            
            #line 5 "MasterPage.dotmaster.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write("\r\n");
            
            #line 6 "MasterPage.dotmaster.tt"
 if (ViewModel.AddCrud || ViewModel.AddAuthentication) { 
            
            #line default
            #line hidden
            Write("@import ");
            
            #line 7 "MasterPage.dotmaster.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Resources\r\n");
            
            #line 8 "MasterPage.dotmaster.tt"
 } 
            
            #line default
            #line hidden
            Write("<!DOCTYPE html>\r\n\r\n<html lang=\"en\" xmlns=\"http://www.w3.org/1999/xhtml\">\r\n<head>\r\n    <meta ");
            Write("charset=\"utf-8\" />\r\n    <title>");
            
            #line 12 "MasterPage.dotmaster.tt"
 Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write("</title>\r\n");
            
            #line 13 "MasterPage.dotmaster.tt"
 if (ViewModel.AddBootstrap) { 
            
            #line default
            #line hidden
            Write("    <dot:RequiredResource Name=\"bootstrap\" />\r\n");
            
            #line 15 "MasterPage.dotmaster.tt"
 } else if (ViewModel.AddjQuery) { 
            
            #line default
            #line hidden
            Write("    <dot:RequiredResource Name=\"jquery\" />\r\n");
            
            #line 17 "MasterPage.dotmaster.tt"
 } 
            
            #line default
            #line hidden
            
            #line 18 "MasterPage.dotmaster.tt"
 if (ViewModel.AddCrud || ViewModel.AddAuthentication) { 
            
            #line default
            #line hidden
            Write("\t<dot:RequiredResource Name=\"Styles\"/>\r\n");
            
            #line 20 "MasterPage.dotmaster.tt"
 } 
            
            #line default
            #line hidden
            Write("</head>\r\n<body>\r\n\r\n ");
            
            #line 24 "MasterPage.dotmaster.tt"
 if (ViewModel.AddAuthentication) { 
            
            #line default
            #line hidden
            Write("\t<div class=\"page-top\">\r\n\t\t<span class=\"page-top-left\"> \r\n            <dot:RouteLink Te" +
                    "xt=\"Home\" RouteName=\"Default\" class=\"page-button-text\" />\r\n        </span>\r\n\t\t<dot:Aut" +
                    "henticatedView>\r\n\t        <AuthenticatedTemplate>\r\n\t\t        <dot:LinkButton Text=\"{res" +
                    "ource: Texts.Label_SignOut}\" Click=\"{command: SignOut()}\" class=\"page-button-text\" />\r\n\t   " +
                    "     </AuthenticatedTemplate>\r\n\t\t\t<NotAuthenticatedTemplate>\r\n\t            <dot:RouteLink" +
                    " Text=\"{resource: Texts.Label_SignIn}\" RouteName=\"Authentication_SignIn\" class=\"page-button" +
                    "-text\"/>\r\n\t\t\t</NotAuthenticatedTemplate>\r\n\t\t</dot:AuthenticatedView>\r\n\t</div>\r\n");
            
            #line 37 "MasterPage.dotmaster.tt"
 } else if (ViewModel.AddCrud) { 
            
            #line default
            #line hidden
            Write(" \r\n\t<div class=\"page-top\">\r\n\t\t<span class=page-top-left> <dot:RouteLink Text=\"Home\" Rou" +
                    "teName=\"Default\" class=\"page-button-text\" /></span>\r\n\t</div>\r\n");
            
            #line 41 "MasterPage.dotmaster.tt"
 } 
            
            #line default
            #line hidden
            Write("\t\r\n\r\n\t<dot:ContentPlaceHolder ID=\"MainContent\" />\r\n\r\n</body>\r\n</html>\r\n");
            return this.GenerationEnvironment.ToString();
        }
    }
}
