namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Views.CRUD
{
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class Create_dothtml : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("Views", "CRUD", "Create.dothtml");
            Write("@viewModel ");
            
            #line 5 "Create.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".ViewModels.CRUD.CreateViewModel, ");
            
            #line 5 "Create.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write("\r\n@masterPage Views/MasterPage.dotmaster\r\n@import ");
            
            #line 7 "Create.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Resources\r\n\r\n<dot:Content ContentPlaceHolderID=\"MainContent\">\r\n\t<div class=\"page-center" +
                    "\">\r\n\t\t<dot:RouteLink RouteName=\"Default\" Text=\"Go back\" class=\"page-button btn-back bt" +
                    "n-long\"/>\r\n\t\t<div class=\"page-box\">\r\n\t\t\t<h1>{{resource: Texts.Title_Create}}</h1>\r\n" +
                    "\t\t\t<div Validator.Value=\"{value: Student.FirstName}\"\r\n\t\t\t\t Validator.InvalidCssClass=" +
                    "\"has-error\"\r\n\t\t\t\t Validator.SetToolTipText=\"true\"\r\n\t\t\t\t class=\"page-input-box\">\r\n" +
                    "\t\t\t\t{{resource: Texts.Label_Firstname}}:\r\n\t\t\t\t<dot:TextBox Text=\"{value: Student.Fi" +
                    "rstName}\" class=\"page-input\"/>\r\n\t\t\t</div>\r\n\r\n\t\t\t<div Validator.Value=\"{value: Stu" +
                    "dent.LastName}\"\r\n\t\t\t\t Validator.InvalidCssClass=\"has-error\"\r\n\t\t\t\t Validator.Set" +
                    "ToolTipText=\"true\"\r\n\t\t\t\t class=\"page-input-box\">\r\n\t\t\t\t{{resource: Texts.Label_Last" +
                    "name}}:\r\n\t\t\t\t<dot:TextBox Text=\"{value: Student.LastName}\" class=\"page-input\"/>\r\n\t\t\t" +
                    "</div>\r\n\r\n\t\t\t<div Validator.Value=\"{value: Student.EnrollmentDate}\"\r\n\t\t\t\t Validator" +
                    ".InvalidCssClass=\"has-error\"\r\n\t\t\t\t Validator.SetToolTipText=\"true\"\r\n\t\t\t\t class=" +
                    "\"page-input-box\">\r\n\t\t\t\t{{resource: Texts.Label_EnrollmentDate}}:\r\n\t\t\t\t<dot:TextBox " +
                    "Text=\"{value: Student.EnrollmentDate}\" \r\n\t\t\t\t\t\t\t ValueType=\"DateTime\" \r\n\t\t\t\t\t\t" +
                    "\t FormatString=\"dd/MM/yyyy\"\r\n\t\t\t\t\t\t\t class=\"page-input\"/>\r\n\t\t\t</div>\r\n\r\n\t\t\t" +
                    "<div Validator.Value=\"{value: Student.About}\"\r\n\t\t\t\t Validator.InvalidCssClass=\"has-er" +
                    "ror\"\r\n\t\t\t\t Validator.SetToolTipText=\"true\"\r\n\t\t\t\t class=\"page-input-box\">\r\n\t\t\t\t{" +
                    "{resource: Texts.Label_About}}:\r\n\t\t\t\t<dot:TextBox Text=\"{value: Student.About}\" Type=\"" +
                    "MultiLine\" class=\"page-input\"/>\r\n\t\t\t</div>\r\n\t\t\t<div class=\"btn-container\">\r\n\t\t\t\t" +
                    "<dot:Button Text=\"{resource: Texts.Label_Add}\" Click=\"{command: AddStudent()}\" class=\"pag" +
                    "e-button\"/>\r\n\t\t\t</div>\r\n\t\t</div>\r\n\t</div>\r\n</dot:Content>\r\n\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get { return ViewModel.AddCrud; }
        }
    }
}
