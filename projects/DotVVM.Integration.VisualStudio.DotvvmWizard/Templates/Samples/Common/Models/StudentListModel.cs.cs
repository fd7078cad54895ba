namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Models
{
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\Models\StudentListModel.cs.cs"
    [GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class StudentListModel : BaseTemplate
    {
#line hidden
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            this.FilePath = System.IO.Path.Combine("Models", "StudentListModel.cs");
            this.Write("using System;\r\n\r\nnamespace ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".Models\r\n{\r\n    public class StudentListModel\r\n    {\r\n\r\n        public int I" +
                    "d { get; set; }\r\n\r\n        public string FirstName { get; set; }\r\n\r\n        p" +
                    "ublic string LastName { get; set; }\r\n\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject => ViewModel.AddCrud;
    }
}
