namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Views.Authentication
{
    using System;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\Views\Authentication\SignIn.dothtml.cs"
    [GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class SignIn_dothtml : BaseTemplate
    {
#line hidden
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            this.FilePath = System.IO.Path.Combine("Views", "Authentication", "SignIn.dothtml");
            this.Write("@viewModel ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".ViewModels.Authentication.SignInViewModel, ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write("\r\n@masterPage Views/MasterPage.dotmaster\r\n@import ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".Resources\r\n\r\n\r\n<dot:Content ContentPlaceHolderID=\"MainContent\">\r\n\r\n    <form class=\"page-box\" \r\n        Validator.InvalidCssClass=\"has-error\"\r\n        Validator.SetToolTipText=\"true\">\r\n\r\n        <div Validator.Value=\"{value: UserName}\"\r\n             class=\"page-input-box\">\r\n            {{resource: Texts.Label_UserName}}\r\n            <dot:TextBox Text=\"{value: UserName}\" class=\"page-input\"/>\r\n        </div>\r\n            <div Validator.Value=\"{value: Password}\"\r\n             class=\"page-input-box\">\r\n             {{resource: Texts.Label_Password}}\r\n             <dot:TextBox Text=\"{value: Password}\" Type=\"Password\" class=\"page-input\" />\r\n        </div>\r\n        <dot:ValidationSummary Validator.HideWhenValid=\"true\" />\r\n\r\n        <div class=\"btn-container\">\r\n            <dot:Button Text=\"{resource: Texts.Label_SignIn}\" IsSubmitButton=\"true\" Click=\"{command: SignIn()}\" class=\"page-button\" />\r\n            \r\n            <dot:RouteLink RouteName=\"Authentication_Register\" Text=\"{resource: Texts.Label_Register}\" class=\"page-button\"/>\r\n        </div>\r\n    </form>\r\n</dot:Content>\r\n\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject => ViewModel.AddAuthentication;
    }
}
