namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.DAL.Entities
{
    using System;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\DAL\Entities\Student.cs.cs"
    [GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class Student : BaseTemplate
    {
#line hidden
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            this.FilePath = System.IO.Path.Combine("DAL", "Entities", "Student.cs");
            this.Write("using System;\r\n\r\nnamespace ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".DAL.Entities\r\n{\r\n    public class Student\r\n    {\r\n        public int Id { get;" +
                    " set; }\r\n        public string FirstName { get; set; }\r\n        public string L" +
                    "astName { get; set; }\r\n        public string About { get; set; }\r\n        publ" +
                    "ic DateTime EnrollmentDate { get; set; }\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject => ViewModel.AddCrud;
    }
}
