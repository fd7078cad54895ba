#pragma warning disable 1591

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Models
{
    using System;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "StudentDetailModel.cs.cs"
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public partial class StudentDetailModel : BaseTemplate
    {
#line hidden
        
        #line 2 "StudentDetailModel.cs.cs"

public override string TransformText()
{
    FilePath = System.IO.Path.Combine("Models", "StudentDetailModel.cs");
    

#line default
#line hidden
            Write("using System;\r\nusing System.ComponentModel.DataAnnotations;\r\n\r\nnamespace ");
            
            #line 8 "StudentDetailModel.cs.cs"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Models\r\n{\r\n    public class StudentDetailModel\r\n    {\r\n        public int Id { g" +
                    "et; set; }\r\n        [Required]\r\n        public string FirstName { get; set; }\r" +
                    "\n        [Required]\r\n        public string LastName { get; set; }\r\n        [Requ" +
                    "ired]\r\n        public DateTime EnrollmentDate { get; set; }\r\n        public string " +
                    "About { get; set; }\r\n\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

public override bool AddToProject { get { return ViewModel.AddCrud; } }

#line default
#line hidden
    }
    
    #line default
    #line hidden
}
