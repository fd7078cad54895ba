namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Views.CRUD
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class Detail_dothtml : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("Views", "CRUD", "Detail.dothtml");
            Write("@viewModel ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".ViewModels.CRUD.DetailViewModel, ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write("\r\n" +
                  "@masterPage Views/MasterPage.dotmaster\r\n" +
                  "@import ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".Resources\r\n" +
                  "\r\n" +
                  "<dot:Content ContentPlaceHolderID=\"MainContent\">\r\n" +
                  "\r\n" +
                  "    <div class=\"page-center\">\r\n" +
                  "\r\n" +
                  "        <dot:RouteLink RouteName=\"Default\" Text=\"Student list\" class=\"page-button btn-back btn-long\"/>\r\n" +
                  "\r\n" +
                  "        <div class=\"page-box\">\r\n" +
                  "            <h1>{{resource: Texts.Title_Detail}}</h1>\r\n" +
                  "            \r\n" +
                  "            <div class=\"page-input-box\">\r\n" +
                  "                {{resource: Texts.Label_Firstname}}\r\n" +
                  "                <span class=\"input-text-only\">{{value: Student.FirstName}}</span>\r\n" +
                  "            </div>\r\n" +
                  "\r\n" +
                  "            <div class=\"page-input-box\">\r\n" +
                  "                {{resource: Texts.Label_Lastname}}\r\n" +
                  "                <span class=\"input-text-only\">{{value: Student.LastName}}</span>\r\n" +
                  "            </div>\r\n" +
                  "\r\n" +
                  "            <div class=\"page-input-box\">\r\n" +
                  "                {{resource: Texts.Label_EnrollmentDate}}\r\n" +
                  "                <span class=\"input-text-only\"><dot:Literal Text=\"{value: Student.EnrollmentDate}\" FormatString=\"dd/MM/yyyy\" /></span>\r\n" +
                  "            </div>\r\n" +
                  "\r\n" +
                  "            <div class=\"page-input-box\">\r\n" +
                  "                {{resource: Texts.Label_About}}\r\n" +
                  "                <span class=\"input-text-only input-about\">{{value: Student.About}}</span>\r\n" +
                  "            </div>\r\n" +
                  "\r\n" +
                  "            <div class=\"btn-container\">\r\n" +
                  "                <dot:RouteLink RouteName=\"CRUD_Edit\" Param-Id=\"{value: Student.Id}\" Text=\"{resource: Texts.Label_Edit}\" class=\"page-button\"/>\r\n" +
                  "                <dot:Button Click=\"{command: DeleteStudent()}\" Text=\"{resource: Texts.Label_Delete}\" class=\"page-button\"/>\r\n" +
                  "            </div>\r\n" +
                  "        </div>\r\n" +
                  "    </div>\r\n" +
                  "</dot:Content>\r\n" +
                  "\r\n");
            return GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get { return ViewModel.AddCrud; }
        }
    }
}
