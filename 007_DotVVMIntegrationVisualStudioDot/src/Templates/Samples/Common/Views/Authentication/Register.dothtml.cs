namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Views.Authentication
{
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class Register_dothtml : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("Views", "Authentication", "Register.dothtml");
            Write("@viewModel ");
            
            #line 5 "Register.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".ViewModels.Authentication.RegisterViewModel, ");
            
            #line 5 "Register.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write("\r\n@masterPage Views/MasterPage.dotmaster\r\n@import ");
            
            #line 7 "Register.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Resources\r\n\r\n<dot:Content ContentPlaceHolderID=\"MainContent\">\r\n\r\n    <div class=\"page-bo" +
                    "x\">\r\n        <div Validator.Value=\"{value: UserName}\"\r\n             Validator.Invalid" +
                    "CssClass=\"has-error\"\r\n             Validator.SetToolTipText=\"true\"\r\n             class=" +
                    "\"page-input-box\">\r\n            {{resource: Texts.Label_UserName}}\r\n            <dot:Tex" +
                    "tBox Text=\"{value: UserName}\" class=\"page-input\"/>\r\n        </div>\r\n\r\n        <div Vali" +
                    "dator.Value=\"{value: Password}\"\r\n             Validator.InvalidCssClass=\"has-error\"\r\n   " +
                    "          Validator.SetToolTipText=\"true\"\r\n             class=\"page-input-box\">\r\n       " +
                    "     {{resource: Texts.Label_Password}}\r\n            <dot:TextBox Text=\"{value: Password" +
                    "}\" Type=\"Password\" class=\"page-input\"/>\r\n        </div>\r\n    \r\n        <div Validator.Va" +
                    "lue=\"{value: ConfirmPassword}\"\r\n             Validator.InvalidCssClass=\"has-error\"\r\n    " +
                    "         Validator.SetToolTipText=\"true\"\r\n             class=\"page-input-box\">\r\n        " +
                    "    {{resource: Texts.Label_ConfirmPassword}}\r\n            <dot:TextBox Text=\"{value: Conf" +
                    "irmPassword}\" Type=\"Password\" class=\"page-input\"/>\r\n        </div>\r\n\r\n        <dot:Valid" +
                    "ationSummary Validator.HideWhenValid=\"true\"/>\r\n\t\t<div class=\"btn-container\">\r\n\t\t\t<dot:Bu" +
                    "tton Text=\"{resource: Texts.Label_Register}\" IsSubmitButton=\"true\" Click=\"{command: Regist" +
                    "er()}\" class=\"page-button\"/>\r\n\t\t</div>\r\n    </div>\r\n    \r\n</dot:Content>\r\n\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get { return ViewModel.AddAuthentication; }
        }
    }
}
