#pragma warning disable 1591

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.ViewModels.CRUD
{
    using System;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "EditViewModel.cs.cs"
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public partial class EditViewModel : BaseTemplate
    {
#line hidden
        
        #line 2 "EditViewModel.cs.cs"

public override string TransformText()
{
    FilePath = System.IO.Path.Combine("ViewModels", "CRUD", "EditViewModel.cs");
    

#line default
#line hidden
            
            #line 5 "EditViewModel.cs.cs"
 Write("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\nusing System.Reflection;\r\nusing System.Text;\r\nusing System.Threading.Tasks;\r\nusing DotVVM.Framework.Runtime.Filters;\r\nusing ");
            
            #line 16 "EditViewModel.cs.cs"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Models;\r\nusing ");
            
            #line 17 "EditViewModel.cs.cs"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Services;\r\n\r\nnamespace ");
            
            #line 19 "EditViewModel.cs.cs"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".ViewModels.CRUD\r\n{\r\n");
            
            #line 21 "EditViewModel.cs.cs"

    if (ViewModel.AddAuthentication)
    {

#line default
#line hidden
            Write("    [Authorize]\r\n");
            
            #line 24 "EditViewModel.cs.cs"

    }

#line default
#line hidden
            Write("    public class EditViewModel : MasterPageViewModel\r\n    {\r\n        private readonly" +
                    " StudentService studentService;\r\n\r\n        public StudentDetailModel Student { get"+
                    "; set; }\r\n\r\n        public EditViewModel(StudentService studentService)\r\n       " +
                    " {\r\n            this.studentService = studentService;\r\n        }\r\n\r\n\r\n        public" +
                    " override async Task PreRender()\r\n        {\r\n\t\t\tint id = 0;\r\n            if (int.Tr" +
                    "yParse(Context.Parameters[\"Id\"].ToString(), out id))\r\n            {\r\n                " +
                    "Student = await studentService.GetStudentByIdAsync(id);\r\n            }\r\n            aw" +
                    "ait base.PreRender();\r\n        }\r\n\r\n\r\n        public async Task EditStudent()\r\n       " +
                    " {\r\n            await studentService.UpdateStudentAsync(Student);\r\n            Cont" +
                    "ext.RedirectToRoute(\"CRUD_Detail\", new {id = Student.Id});\r\n        }\r\n    }\r\n}\r\n" +
                    "");
            return this.GenerationEnvironment.ToString();
        }

public override bool AddToProject { get { return ViewModel.AddCrud; } }

#line default
#line hidden
    }
    
    #line default
    #line hidden
}
