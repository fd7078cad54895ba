#pragma warning disable 1591

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.ViewModels.CRUD
{
    using System;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "DetailViewModel.cs.cs"
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public partial class DetailViewModel : BaseTemplate
    {
#line hidden
        
        #line 2 "DetailViewModel.cs.cs"

public override string TransformText()
{
    FilePath = System.IO.Path.Combine("ViewModels", "CRUD", "DetailViewModel.cs");
    

#line default
#line hidden
            
            #line 5 "DetailViewModel.cs.cs"
 Write("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\nusing System.Reflection;\r\nusing System.Text;\r\nusing System.Threading.Tasks;\r\nusing DotVVM.Framework.ViewModel;\r\nusing DotVVM.Framework.Runtime.Filters;\r\nusing ");
            
            #line 16 "DetailViewModel.cs.cs"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Models;\r\nusing ");
            
            #line 17 "DetailViewModel.cs.cs"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Services;\r\n\r\n\r\nnamespace ");
            
            #line 20 "DetailViewModel.cs.cs"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".ViewModels.CRUD\r\n{\r\n    public class DetailViewModel : MasterPageViewModel\r\n    {" +
                    "\r\n        private readonly StudentService studentService;\r\n\r\n        public Deta" +
                    "ilViewModel(StudentService studentService)\r\n        {\r\n            this.studentSe" +
                    "rvice = studentService;\r\n        }\r\n\r\n        public StudentDetailModel Student {" +
                    " get; set; }\r\n\r\n        public override async Task PreRender()\r\n        {\r\n      " +
                    "      int id = Convert.ToInt32(Context.Parameters[\"Id\"]);\r\n            Student = a" +
                    "wait studentService.GetStudentByIdAsync(id);\r\n            await base.PreRender()" +
                    ";\r\n        }\r\n");
            
            #line 33 "DetailViewModel.cs.cs"

    if (ViewModel.AddAuthentication)
    {

#line default
#line hidden
            Write("\t\t[Authorize]\r\n");
            
            #line 36 "DetailViewModel.cs.cs"

    }

#line default
#line hidden
            Write("        public async Task DeleteStudent()\r\n        {\r\n            await studentServic" +
                    "e.DeleteStudentAsync(Student.Id);\r\n            Context.RedirectToRoutePermanent(\"D" +
                    "efault\", replaceInHistory: true);\r\n        }\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

public override bool AddToProject { get { return ViewModel.AddCrud; } }

#line default
#line hidden
    }
    
    #line default
    #line hidden
}
