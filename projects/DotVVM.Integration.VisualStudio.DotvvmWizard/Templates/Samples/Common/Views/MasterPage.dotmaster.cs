namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Views
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "18.0.0.0")]
    public class MasterPage_dotmaster : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("Views", "MasterPage.dotmaster");
            Write("@viewModel ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".ViewModels.MasterPageViewModel, ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write("\r\n");
            if (ViewModel.AddCrud || ViewModel.AddAuthentication)
            {
                Write("@import ");
                Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
                Write(".Resources\r\n");
            }
            Write("<!DOCTYPE html>\r\n" +
                  "\r\n" +
                  "<html lang=\"en\" xmlns=\"http://www.w3.org/1999/xhtml\">\r\n" +
                  "<head>\r\n" +
                  "    <meta charset=\"utf-8\" />\r\n" +
                  "    <title>");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write("</title>\r\n");
            if (ViewModel.AddBootstrap)
            {
                Write("    <dot:RequiredResource Name=\"bootstrap\" />\r\n");
            }
            else if (ViewModel.AddBootstrapFour)
            {
                Write("    <dot:RequiredResource Name=\"bootstrap\" />\r\n");
            }
            else if (ViewModel.AddBootstrapFiveControls)
            {
                Write("    <dot:RequiredResource Name=\"dotvvm.bootstrap\" />\r\n");
            }
            else if (ViewModel.AddBootstrapFive)
            {
                Write("    <dot:RequiredResource Name=\"bootstrap\" />\r\n");
            }
            else if (ViewModel.AddjQuery)
            {
                Write("    <dot:RequiredResource Name=\"jquery\" />\r\n");
            }
            if (ViewModel.AddTailwind)
            {
                Write("    <dot:RequiredResource Name=\"App\"/>\r\n");
            }
            Write("    <dot:RequiredResource Name=\"Styles\"/>\r\n" +
                  "</head>\r\n" +
                  "<body>\r\n" +
                  "\r\n" +
                  " ");
            if (ViewModel.AddAuthentication)
            {
                Write("    <div class=\"page-top\">\r\n" +
                      "        <span class=\"page-top-left\"> \r\n" +
                      "            <dot:RouteLink Text=\"Home\" RouteName=\"Default\" class=\"page-button-text\" />\r\n" +
                      "            <span class=\"clear-both\"></span>\r\n" +
                      "        </span>\r\n" +
                      "        \r\n" +
                      "        <dot:AuthenticatedView>\r\n" +
                      "            <AuthenticatedTemplate>\r\n" +
                      "                <dot:LinkButton Text=\"{resource: Texts.Label_SignOut}\" Click=\"{command: SignOut()}\" Validation.Enabled=\"false\" class=\"page-button-text\" />\r\n" +
                      "            </AuthenticatedTemplate>\r\n" +
                      "            <NotAuthenticatedTemplate>\r\n" +
                      "                <dot:RouteLink Text=\"{resource: Texts.Label_SignIn}\" RouteName=\"Authentication_SignIn\" class=\"page-button-text\"/>\r\n" +
                      "            </NotAuthenticatedTemplate>\r\n" +
                      "        </dot:AuthenticatedView>\r\n" +
                      "    </div>\r\n");
            }
            else if (ViewModel.AddCrud)
            {
                Write(" \r\n" +
                      "    <div class=\"page-top\">\r\n" +
                      "        <span class=page-top-left> <dot:RouteLink Text=\"Home\" RouteName=\"Default\" class=\"page-button-text\" /></span>\r\n" +
                      "    </div>\r\n");
            }
            Write("\t\r\n" +
                  "\r\n" +
                  "    <dot:ContentPlaceHolder ID=\"MainContent\" />\r\n" +
                  "\r\n" +
                  "</body>\r\n" +
                  "</html>\r\n");
            return GenerationEnvironment.ToString();
        }
    }
}
