namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Models
{
    using System;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\Models\StudentDetailModel.cs.cs"
    [GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class StudentDetailModel : BaseTemplate
    {
#line hidden
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            this.FilePath = System.IO.Path.Combine("Models", "StudentDetailModel.cs");
            this.Write("using System;\r\nusing System.ComponentModel.DataAnnotations;\r\n\r\nnamespace ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".Models\r\n{\r\n    public class StudentDetailModel\r\n    {\r\n\r\n        public int" +
                    " Id { get; set; }\r\n\r\n        [Required]\r\n        public string FirstName { ge" +
                    "t; set; }\r\n\r\n        [Required]\r\n        public string LastName { get; set; }" +
                    "\r\n\r\n        [Required]\r\n        public DateTime EnrollmentDate { get; set; }\r\n\r\n" +
                    "        public string About { get; set; }\r\n\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject => ViewModel.AddCrud;
    }
}
