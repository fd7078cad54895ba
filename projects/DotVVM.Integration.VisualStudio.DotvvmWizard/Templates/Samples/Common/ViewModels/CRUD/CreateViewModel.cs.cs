namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.ViewModels.CRUD
{
    using System;
    using System.Threading.Tasks;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\CreateViewModel.cs.cs"
    [GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class CreateViewModel : BaseTemplate
    {
#line hidden
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            this.FilePath = System.IO.Path.Combine("ViewModels", "CRUD", "CreateViewModel.cs");
            this.Write("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\nusing System.Threading.Tasks;\r\nusing DotVVM.Framework." +
                    "Hosting;\r\nusing ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".Models;\r\nusing ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".Services;\r\n\r\nnamespace ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".ViewModels.CRUD\r\n{\r\n    public class CreateViewModel : MasterPageViewModel\r\n    {\r\n        p" +
                    "rivate readonly StudentService studentService;\r\n\r\n        public StudentDetailM" +
                    "odel Student { get; set; } = new StudentDetailModel { EnrollmentDate = DateTime" +
                    ".UtcNow.Date };\r\n\r\n        public CreateViewModel(StudentService studentService" +
                    ")\r\n        {\r\n            this.studentService = studentService;\r\n        }\r\n\r\n");
            
            #line 15 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\CreateViewModel.cs.cs"
 if (ViewModel.AddAuthentication) { 
            
            #line default
            #line hidden
            this.Write("        public override async Task Init() \r\n        {\r\n");
            
            #line 18 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\CreateViewModel.cs.cs"
 if (ViewModel.AspNetCore) { 
            
            #line default
            #line hidden
            this.Write("            await Context.Authorize();       \r\n");
            
            #line 20 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\CreateViewModel.cs.cs"
}else{ 
            
            #line default
            #line hidden
            this.Write("            Context.Authorize();\r\n");
            
            #line 22 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\CreateViewModel.cs.cs"
} 
            
            #line default
            #line hidden
            this.Write("            await base.Init();\r\n        }\r\n");
            
            #line 25 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\CreateViewModel.cs.cs"
} 
            
            #line default
            #line hidden
            this.Write("\r\n        public async Task AddStudent()\r\n        {\r\n            await studentSer" +
                    "vice.InsertStudentAsync(Student);\r\n            Context.RedirectToRoute(\"Default" +
                    "\");\r\n        }\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject => ViewModel.AddCrud;
    }
}
