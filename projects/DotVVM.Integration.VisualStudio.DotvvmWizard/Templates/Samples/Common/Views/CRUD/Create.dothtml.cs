namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Views.CRUD
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class Create_dothtml : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("Views", "CRUD", "Create.dothtml");
            Write("@viewModel ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".ViewModels.CRUD.CreateViewModel, ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write("\r\n" +
                  "@masterPage Views/MasterPage.dotmaster\r\n" +
                  "@import ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".Resources\r\n" +
                  "\r\n" +
                  "<dot:Content ContentPlaceHolderID=\"MainContent\">\r\n" +
                  "    <div class=\"page-center\">\r\n" +
                  "        <dot:RouteLink RouteName=\"Default\" Text=\"Go back\" class=\"page-button btn-back btn-long\"/>\r\n" +
                  "        <form class=\"page-box\" \r\n" +
                  "             Validator.InvalidCssClass=\"has-error\"\r\n" +
                  "             Validator.SetToolTipText=\"true\">\r\n" +
                  "\r\n" +
                  "            <h1>{{resource: Texts.Title_Create}}</h1>\r\n" +
                  "            <div Validator.Value=\"{value: Student.FirstName}\"\r\n" +
                  "                 class=\"page-input-box\">\r\n" +
                  "                {{resource: Texts.Label_Firstname}}:\r\n" +
                  "                <dot:TextBox Text=\"{value: Student.FirstName}\" class=\"page-input\"/>\r\n" +
                  "            </div>\r\n" +
                  "\r\n" +
                  "            <div Validator.Value=\"{value: Student.LastName}\"\r\n" +
                  "                 class=\"page-input-box\">\r\n" +
                  "                {{resource: Texts.Label_Lastname}}:\r\n" +
                  "                <dot:TextBox Text=\"{value: Student.LastName}\" class=\"page-input\"/>\r\n" +
                  "            </div>\r\n" +
                  "\r\n" +
                  "            <div Validator.Value=\"{value: Student.EnrollmentDate}\"\r\n" +
                  "                 class=\"page-input-box\">\r\n" +
                  "                {{resource: Texts.Label_EnrollmentDate}}:\r\n" +
                  "                <dot:TextBox Text=\"{value: Student.EnrollmentDate}\" \r\n" +
                  "                             ValueType=\"DateTime\" \r\n" +
                  "                             FormatString=\"dd/MM/yyyy\"\r\n" +
                  "                             class=\"page-input\"/>\r\n" +
                  "            </div>\r\n" +
                  "\r\n" +
                  "            <div Validator.Value=\"{value: Student.About}\"\r\n" +
                  "                 class=\"page-input-box\">\r\n" +
                  "                {{resource: Texts.Label_About}}:\r\n" +
                  "                <dot:TextBox Text=\"{value: Student.About}\" Type=\"MultiLine\" class=\"page-input\"/>\r\n" +
                  "            </div>\r\n" +
                  "            <div class=\"btn-container\">\r\n" +
                  "                <dot:Button Text=\"{resource: Texts.Label_Add}\" Click=\"{command: AddStudent()}\" class=\"page-button\" IsSubmitButton />\r\n" +
                  "            </div>\r\n" +
                  "        </form>\r\n" +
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
