namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Views.CRUD
{
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class Detail_dothtml : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("Views", "CRUD", "Detail.dothtml");
            Write("@viewModel ");
            
            #line 5 "Detail.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".ViewModels.CRUD.DetailViewModel, ");
            
            #line 5 "Detail.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write("\r\n@masterPage Views/MasterPage.dotmaster\r\n@import ");
            
            #line 7 "Detail.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Resources\r\n\r\n<dot:Content ContentPlaceHolderID=\"MainContent\">\r\n\r\n    <div class=\"page-c" +
                    "enter\">\r\n\r\n        <dot:RouteLink RouteName=\"Default\" Text=\"Student list\" class=\"page-" +
                    "button btn-back btn-long\"/>\r\n\r\n        <div class=\"page-box\">\r\n            <h1>{{resourc" +
                    "e: Texts.Title_Detail}}</h1>\r\n            \r\n            <div class=\"page-input-box\">\r\n   " +
                    "             {{resource: Texts.Label_Firstname}}\r\n                <span class=\"input-text-" +
                    "only\">{{value: Student.FirstName}}</span>\r\n            </div>\r\n\r\n            <div class=\"" +
                    "page-input-box\">\r\n                {{resource: Texts.Label_Lastname}}\r\n                <sp" +
                    "an class=\"input-text-only\">{{value: Student.LastName}}</span>\r\n            </div>\r\n\r\n     " +
                    "       <div class=\"page-input-box\">\r\n                {{resource: Texts.Label_EnrollmentDat" +
                    "e}}\r\n                <span class=\"input-text-only\"><dot:Literal Text=\"{value: Student.E" +
                    "nrollmentDate}\" FormatString=\"dd/MM/yyyy\" /></span>\r\n            </div>\r\n\r\n            <d" +
                    "iv class=\"page-input-box\">\r\n                {{resource: Texts.Label_About}}\r\n               " +
                    " <span class=\"input-text-only input-about\">{{value: Student.About}}</span>\r\n            </d" +
                    "iv>\r\n\r\n            <div class=\"btn-container\">\r\n                <dot:RouteLink RouteName=" +
                    "\"CRUD_Edit\" Param-Id=\"{value: Student.Id}\" Text=\"{resource: Texts.Label_Edit}\" class=\"page" +
                    "-button\"/>\r\n                <dot:Button Click=\"{command: DeleteStudent()}\" Text=\"{reso" +
                    "urce: Texts.Label_Delete}\" class=\"page-button\"/>\r\n            </div>\r\n        </div>\r\n  " +
                    "  </div>\r\n</dot:Content>\r\n\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get { return ViewModel.AddCrud; }
        }
    }
}
