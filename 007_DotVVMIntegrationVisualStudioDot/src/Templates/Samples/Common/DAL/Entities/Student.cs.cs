namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.DAL.Entities
{
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;

    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class Student : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("DAL", "Entities", "Student.cs");
            Write("using System;\r\n\r\nnamespace ");
            
            #line 5 "Student.cs.tt"
Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".DAL.Entities\r\n{\r\n    public class Student\r\n    {\r\n        public int Id { get; set; }\r\n   " +
                    "     public string FirstName { get; set; }\r\n        public string LastName { get; set; }" +
                    "\r\n        public string About { get; set; }\r\n        public DateTime EnrollmentDate { get;" +
                    " set; }\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get { return ViewModel.AddCrud; }
        }
    }
}
