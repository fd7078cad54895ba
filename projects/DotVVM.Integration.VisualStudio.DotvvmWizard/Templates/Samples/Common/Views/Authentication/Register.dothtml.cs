namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Views.Authentication
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class Register_dothtml : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("Views", "Authentication", "Register.dothtml");
            Write("@viewModel ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".ViewModels.Authentication.RegisterViewModel, ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write("\r\n" +
                  "@masterPage Views/MasterPage.dotmaster\r\n" +
                  "@import ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".Resources\r\n" +
                  "\r\n" +
                  "<dot:Content ContentPlaceHolderID=\"MainContent\">\r\n" +
                  "\r\n" +
                  "    <form class=\"page-box\" \r\n" +
                  "            Validator.InvalidCssClass=\"has-error\"\r\n" +
                  "            Validator.SetToolTipText=\"true\">\r\n" +
                  "        <div Validator.Value=\"{value: UserName}\"\r\n" +
                  "             class=\"page-input-box\">\r\n" +
                  "            {{resource: Texts.Label_UserName}}\r\n" +
                  "            <dot:TextBox Text=\"{value: UserName}\" class=\"page-input\"/>\r\n" +
                  "        </div>\r\n" +
                  "\r\n" +
                  "        <div Validator.Value=\"{value: Password}\"\r\n" +
                  "             class=\"page-input-box\">\r\n" +
                  "            {{resource: Texts.Label_Password}}\r\n" +
                  "            <dot:TextBox Text=\"{value: Password}\" Type=\"Password\" class=\"page-input\"/>\r\n" +
                  "        </div>\r\n" +
                  "    \r\n" +
                  "        <div Validator.Value=\"{value: ConfirmPassword}\"\r\n" +
                  "             class=\"page-input-box\">\r\n" +
                  "            {{resource: Texts.Label_ConfirmPassword}}\r\n" +
                  "            <dot:TextBox Text=\"{value: ConfirmPassword}\" Type=\"Password\" class=\"page-input\"/>\r\n" +
                  "        </div>\r\n" +
                  "\r\n" +
                  "        <dot:ValidationSummary Validator.HideWhenValid=\"true\"/>\r\n" +
                  "        <div class=\"btn-container\">\r\n" +
                  "            <dot:Button Text=\"{resource: Texts.Label_Register}\" IsSubmitButton=\"true\" Click=\"{command: Register()}\" class=\"page-button\" />\r\n" +
                  "        </div>\r\n" +
                  "    </form>\r\n" +
                  "    \r\n" +
                  "</dot:Content>\r\n" +
                  "\r\n");
            return GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get { return ViewModel.AddAuthentication; }
        }
    }
}
