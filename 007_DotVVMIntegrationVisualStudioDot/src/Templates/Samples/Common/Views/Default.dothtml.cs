namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Views
{
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class Default_dothtml : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("Views", "Default.dothtml");
            Write("@viewModel ");
            
            #line 5 "Default.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".ViewModels.DefaultViewModel, ");
            
            #line 5 "Default.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write("\r\n@masterPage Views/MasterPage.dotmaster\r\n");
            
            #line 6 "Default.dothtml.tt"
 if (ViewModel.AddCrud || ViewModel.AddAuthentication) { 
            
            #line default
            #line hidden
            Write("@import ");
            
            #line 7 "Default.dothtml.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Resources\r\n");
            
            #line 8 "Default.dothtml.tt"
 } 
            
            #line default
            #line hidden
            Write("<dot:Content ContentPlaceHolderID=\"MainContent\">\r\n\r\n");
            
            #line 11 "Default.dothtml.tt"
 if (ViewModel.AddCrud) { 
            
            #line default
            #line hidden
            Write("    \r\n\t<div class=\"page-center\">\r\n\t\t<div class=\"page-grid-top\">\r\n\t\t<div class=\"student-" +
                    "image\"></div>\r\n\t\t\t<h1>{{resource: Texts.Title_StudentList}}</h1>\r\n\t\t\t");
            
            #line 15 "Default.dothtml.tt"
 Write(ToStringHelper.ToStringWithCulture(ViewModel.AddAuthentication ? "<dot:AuthenticatedView>\n        " : "")); 
            
            #line default
            #line hidden
            Write("\r\n\t\t\t\t<dot:RouteLink Text=\"{resource: Texts.Label_NewStudent}\" RouteName=\"CRUD_Create\" c" +
                    "lass=\"page-button btn-add btn-long\"/>\r\n\t\t\t");
            
            #line 18 "Default.dothtml.tt"
 Write(ToStringHelper.ToStringWithCulture(ViewModel.AddAuthentication ? "</dot:AuthenticatedView>" : "")); 
            
            #line default
            #line hidden
            Write("\r\n\t\t</div>\r\n\t\t<dot:GridView DataSource=\"{value: Students}\" class=\"page-grid\">\r\n\t\t\t<Columns" +
                    ">\r\n\t\t\t\t<dot:GridViewTextColumn ValueBinding=\"{value: FirstName}\" HeaderText=\"{resource" +
                    ": Texts.Label_Firstname}\" />\r\n\t\t\t\t<dot:GridViewTextColumn ValueBinding=\"{value: LastN" +
                    "ame}\" HeaderText=\"{resource: Texts.Label_Lastname}\" />\r\n\t\t\t\t<dot:GridViewTemplateColum" +
                    "n>\r\n\t\t\t\t\t<dot:RouteLink Text=\"{resource: Texts.Label_Detail}\" RouteName=\"CRUD_Detail\" P" +
                    "aram-Id=\"{value: Id}\" />\r\n\t\t\t\t</dot:GridViewTemplateColumn>\r\n\t\t\t\t<dot:GridViewTemp" +
                    "lateColumn>\r\n\t\t\t\t\t<dot:RouteLink Text=\"{resource: Texts.Label_Edit}\" RouteName=\"CRUD_Ed" +
                    "it\" Param-Id=\"{value: Id}\" />\r\n\t\t\t\t</dot:GridViewTemplateColumn>\r\n\t\t\t</Columns>\r\n" +
                    "\t\t\t <EmptyDataTemplate>\r\n                There are no registered students. First sign in " +
                    "or sign up and add some students.\r\n            </EmptyDataTemplate>\r\n\t\t</dot:GridView>" +
                    "\r\n\t</div>\r\n");
            
            #line 39 "Default.dothtml.tt"
 } 
            
            #line default
            #line hidden
            
            #line 42 "Default.dothtml.tt"
 if (!ViewModel.AddAuthentication && !ViewModel.AddCrud) { 
            
            #line default
            #line hidden
            Write("\t<h1>{{value: Title}}</h1>\r\n");
            
            #line 44 "Default.dothtml.tt"
 } 
            
            #line default
            #line hidden
            Write("</dot:Content>\r\n");
            return this.GenerationEnvironment.ToString();
        }
    }
}
