namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Views
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class Default_dothtml : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("Views", "Default.dothtml");
            Write("@viewModel ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".ViewModels.DefaultViewModel, ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write("\r\n" +
                  "@masterPage Views/MasterPage.dotmaster\r\n");
            if (ViewModel.AddCrud || ViewModel.AddAuthentication)
            {
                Write("@import ");
                Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
                Write(".Resources\r\n");
            }
            Write("<dot:Content ContentPlaceHolderID=\"MainContent\">\r\n" +
                  "\r\n");
            if (ViewModel.AddCrud)
            {
                Write("    \r\n" +
                      "    <div class=\"page-center\">\r\n" +
                      "        <div class=\"page-grid-top\">\r\n" +
                      "        <div class=\"student-image\"></div>\r\n" +
                      "            <h1>{{resource: Texts.Title_StudentList}}</h1>\r\n" +
                      "            ");
                Write(ToStringHelper.ToStringWithCulture(ViewModel.AddAuthentication ? "<dot:AuthenticatedView>\r\n        " : ""));
                Write("\r\n" +
                      "                <dot:RouteLink Text=\"{resource: Texts.Label_NewStudent}\" RouteName=\"CRUD_Create\" class=\"page-button btn-add btn-long\"/>\r\n" +
                      "            ");
                Write(ToStringHelper.ToStringWithCulture(ViewModel.AddAuthentication ? "</dot:AuthenticatedView>" : ""));
                Write("\r\n" +
                      "        </div>\r\n" +
                      "        <dot:GridView DataSource=\"{value: Students}\" class=\"page-grid\">\r\n" +
                      "            <Columns>\r\n" +
                      "                <dot:GridViewTextColumn ValueBinding=\"{value: FirstName}\" HeaderText=\"{resource: Texts.Label_Firstname}\" />\r\n" +
                      "                <dot:GridViewTextColumn ValueBinding=\"{value: LastName}\" HeaderText=\"{resource: Texts.Label_Lastname}\" />\r\n" +
                      "                <dot:GridViewTemplateColumn>\r\n" +
                      "                    <dot:RouteLink Text=\"{resource: Texts.Label_Detail}\" RouteName=\"CRUD_Detail\" Param-Id=\"{value: Id}\" />\r\n" +
                      "                </dot:GridViewTemplateColumn>\r\n" +
                      "                <dot:GridViewTemplateColumn>\r\n" +
                      "                    <dot:RouteLink Text=\"{resource: Texts.Label_Edit}\" RouteName=\"CRUD_Edit\" Param-Id=\"{value: Id}\" />\r\n" +
                      "                </dot:GridViewTemplateColumn>\r\n" +
                      "            </Columns>\r\n" +
                      "             <EmptyDataTemplate>\r\n" +
                      "                There are no registered students. First sign in or sign up and add some students.\r\n" +
                      "            </EmptyDataTemplate>\r\n" +
                      "        </dot:GridView>\r\n" +
                      "    </div>\r\n");
            }
            if (!ViewModel.AddAuthentication && !ViewModel.AddCrud)
            {
                Write("    <div class=\"content\">\r\n" +
                      "\r\n" +
                      "        <img src=\"/Resources/Images/tree.svg\" class=\"content__background-image content__background-image--left\" />\r\n" +
                      "\r\n" +
                      "        <a href=\"https://www.dotvvm.com/\" target=\"_blank\">\r\n" +
                      "            <img src=\"/Resources/Images/text.svg\" class=\"content__image\" />\r\n" +
                      "        </a>\r\n" +
                      "        <div class=\"content__text\">\r\n" +
                      "            <h1>{{value: Title}}</h1>\r\n" +
                      "\r\n" +
                      "            <p>Open source MVVM framework for ASP.NET Core and OWIN</p>\r\n" +
                      "\r\n" +
                      "            <h3>Helpful Links</h3>\r\n" +
                      "            <ul class=\"content__links-list\">\r\n" +
                      "                <li><a href=\"https://www.dotvvm.com/docs/latest\" target=\"_blank\">Docs</a></li>\r\n" +
                      "                <li><a href=\"https://academy.dotvvm.com\" target=\"_blank\">Academy</a></li>\r\n" +
                      "                <li><a href=\"https://www.dotvvm.com/samples\" target=\"_blank\">Samples</a></li>\r\n" +
                      "                <li><a href=\"https://gitter.im/prironia/dotvvm\" target=\"_blank\">Gitter</a></li>\r\n" +
                      "                <li><a href=\"https://www.youtube.com/channel/UCQZl8LNoe9kvE5FcjDyHlgQ\" target=\"_blank\">Youtube channel</a></li>\r\n" +
                      "            </ul>\r\n" +
                      "\r\n" +
                      "            <h3>Ecosystem</h3>\r\n" +
                      "            <ul class=\"content__links-list\">\r\n" +
                      "                <li><a href=\"https://github.com/prironia/dotvvm\" target=\"_blank\">Github repo</a></li>\r\n" +
                      "                <li><a href=\"https://www.dotvvm.com/products\" target=\"_blank\">Products</a></li>\r\n" +
                      "            </ul>\r\n" +
                      "        </div>\r\n" +
                      "\r\n" +
                      "        <img src=\"/Resources/Images/tree.svg\" class=\"content__background-image content__background-image content__background-image--right\" />\r\n" +
                      "    </div>\r\n");
            }
            Write("</dot:Content>\r\n");
            return GenerationEnvironment.ToString();
        }
    }
}
