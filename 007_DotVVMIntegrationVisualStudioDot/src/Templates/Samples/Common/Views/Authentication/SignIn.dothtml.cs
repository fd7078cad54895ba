#pragma warning disable 1591

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Views.Authentication
{
    using System;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "SignIn.dothtml"
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public partial class SignIn_dothtml : BaseTemplate
    {
#line hidden
        
        #line 2 "SignIn.dothtml"

public override string TransformText()
{
    FilePath = System.IO.Path.Combine("Views", "Authentication", "SignIn.dothtml");
    

#line default
#line hidden
            
            #line 5 "SignIn.dothtml"
 Write("@viewModel ");

            
            #line default
            #line hidden
            
            #line 5 "SignIn.dothtml"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".ViewModels.Authentication.SignInViewModel, ");
            
            #line 5 "SignIn.dothtml"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write("\r\n@masterPage Views/MasterPage.dotmaster\r\n@import ");
            
            #line 7 "SignIn.dothtml"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Resources\r\n\r\n");
            Write("\r\n<dot:Content ContentPlaceHolderID=\"MainContent\">\r\n\r\n    <div class=\"page-box\">\r\n\r\n        <div Validator.Value=\"{value: UserName}\"\r\n             Validator.InvalidCssClass=\"has-error\"\r\n             Validator.SetToolTipText=\"true\"\r\n             class=\"page-input-box\">\r\n            {{resource: Texts.Label_UserName}}\r\n            <dot:TextBox Text=\"{value: UserName}\" class=\"page-input\"/>\r\n        </div>\r\n            <div Validator.Value=\"{value: Password}\"\r\n             Validator.InvalidCssClass=\"has-error\"\r\n             Validator.SetToolTipText=\"true\"\r\n             class=\"page-input-box\">\r\n             {{resource: Texts.Label_Password}}\r\n             <dot:TextBox Text=\"{value: Password}\" Type=\"Password\" class=\"page-input\" />\r\n        </div>\r\n\r\n        <div class=\"btn-container\">\r\n\t\t\t<dot:Button Text=\"{resource: Texts.Label_SignIn}\" IsSubmitButton=\"true\" Click=\"{command: SignIn()}\" class=\"page-button\"/>\r\n\t\t\t\r\n\t\t    <dot:RouteLink RouteName=\"Authentication_Register\" Text=\"{resource: Texts.Label_Register}\" class=\"page-button\"/>\r\n\t\t</div>\r\n    </div>\r\n</dot:Content>\r\n\r\n");
            return this.GenerationEnvironment.ToString();
        }

public override bool AddToProject { get { return ViewModel.AddAuthentication; } }

#line default
#line hidden
    }
    
    #line default
    #line hidden
}
