namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Views.CRUD
{
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class Edit_dothtml : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("Views", "CRUD", "Edit.dothtml");
            Write("@viewModel ");
            
            #line 5 "Edit.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".ViewModels.CRUD.EditViewModel, ");
            
            #line 5 "Edit.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write("\r\n@masterPage Views/MasterPage.dotmaster\r\n@import ");
            
            #line 7 "Edit.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Resources\r\n\r\n<dot:Content ContentPlaceHolderID=\"MainContent\">\r\n\r\n    <div class=\"page-c" +
                    "enter\">\r\n\r\n        <dot:RouteLink RouteName=\"Default\" Text=\"Go back\" class=\"page-butto" +
                    "n btn-back btn-long\"/>\r\n\r\n        <div class=\"page-box\">\r\n            \r\n            <h1" +
                    ">{{resource: Texts.Title_Edit}}</h1>\r\n\r\n            <div Validator.Value=\"{value: Student." +
                    "FirstName}\"\r\n                 Validator.InvalidCssClass=\"has-error\"\r\n                 " +
                    "Validator.SetToolTipText=\"true\"\r\n                 class=\"page-input-box\">\r\n                " +
                    "{{resource: Texts.Label_Firstname}}\r\n                <dot:TextBox Text=\"{value: Student.Fi" +
                    "rstName}\" class=\"page-input\"/>\r\n            </div>\r\n\r\n            <div Validator.Value=" +
                    "\"{value: Student.LastName}\"\r\n                 Validator.InvalidCssClass=\"has-error\"\r\n      " +
                    "           Validator.SetToolTipText=\"true\"\r\n                 class=\"page-input-box\">\r\n " +
                    "               {{resource: Texts.Label_Lastname}}\r\n                <dot:TextBox Text=\"{value:" +
                    " Student.LastName}\" class=\"page-input\"/>\r\n            </div>\r\n\r\n            <div Valid" +
                    "ator.Value=\"{value: Student.EnrollmentDate}\"\r\n                 Validator.InvalidCssClass=" +
                    "\"has-error\"\r\n                 Validator.SetToolTipText=\"true\"\r\n                 class=" +
                    "\"page-input-box\">\r\n                {{resource: Texts.Label_EnrollmentDate}}\r\n               " +
                    " <dot:TextBox Text=\"{value: Student.EnrollmentDate}\"\r\n                             ValueTy" +
                    "pe=\"DateTime\"\r\n                             FormatString=\"dd/MM/yyyy\" class=\"page-input" +
                    "\"/>\r\n            </div>\r\n\r\n            <div Validator.Value=\"{value: Student.About}\"\r\n" +
                    "                 Validator.InvalidCssClass=\"has-error\"\r\n                 Validator.SetTo" +
                    "olTipText=\"true\"\r\n                 class=\"page-input-box\">\r\n                {{resource: " +
                    "Texts.Label_About}}\r\n                <dot:TextBox Text=\"{value: Student.About}\" Type=\"Mu" +
                    "ltiLine\" class=\"page-input\"/>\r\n            </div>\r\n\r\n            <dot:Button Text=\"{resou" +
                    "rce: Texts.Label_Save}\" Click=\"{command: EditStudent()}\" class=\"page-button\"/>\r\n        </d" +
                    "iv>\r\n    </div>\r\n</dot:Content>\r\n\r\n\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get { return ViewModel.AddCrud; }
        }
    }
}
