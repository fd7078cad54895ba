#pragma warning disable 1591

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.ViewModels.CRUD
{
    using System;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "CreateViewModel.cs.cs"
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public partial class CreateViewModel : BaseTemplate
    {
#line hidden
        
        #line 2 "CreateViewModel.cs.cs"

public override string TransformText()
{
    FilePath = System.IO.Path.Combine("ViewModels", "CRUD", "CreateViewModel.cs");
    

#line default
#line hidden
            
            #line 5 "CreateViewModel.cs.cs"
 Write("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\nusing System.Reflection;\r\nusing System.Text;\r\nusing System.Threading.Tasks;\r\nusing DotVVM.Framework.ViewModel;\r\nusing DotVVM.Framework.Runtime.Filters;\r\nusing ");
            
            #line 17 "CreateViewModel.cs.cs"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Models;\r\nusing ");
            
            #line 18 "CreateViewModel.cs.cs"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Services;\r\n\r\nnamespace ");
            
            #line 20 "CreateViewModel.cs.cs"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".ViewModels.CRUD\r\n{\r\n");
            
            #line 22 "CreateViewModel.cs.cs"

    if (ViewModel.AddAuthentication)
    {

#line default
#line hidden
            Write("    [Authorize]\r\n");
            
            #line 25 "CreateViewModel.cs.cs"

    }

#line default
#line hidden
            Write("    public class CreateViewModel : MasterPageViewModel\r\n    {\r\n        private readonly" +
                    " StudentService studentService;\r\n\r\n        public StudentDetailModel Student { get"+
                    "; set; } = new StudentDetailModel { EnrollmentDate = DateTime.UtcNow.Date };\r\n\r" +
                    "\n        public CreateViewModel(StudentService studentService)\r\n        {\r\n            " +
                    "this.studentService = studentService;\r\n        }\r\n\r\n\r\n        public async Task" +
                    " AddStudent()\r\n        {\r\n            await studentService.InsertStudentAsync(Student" +
                    ");\r\n            Context.RedirectToRoute(\"Default\");\r\n        }\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

public override bool AddToProject { get { return ViewModel.AddCrud; } }

#line default
#line hidden
    }
    
    #line default
    #line hidden
}
