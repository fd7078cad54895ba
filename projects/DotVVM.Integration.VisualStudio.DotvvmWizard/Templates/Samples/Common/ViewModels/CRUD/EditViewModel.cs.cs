namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.ViewModels.CRUD
{
    using System;
    using System.Threading.Tasks;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\EditViewModel.cs.cs"
    [GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class EditViewModel : BaseTemplate
    {
#line hidden
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            this.FilePath = System.IO.Path.Combine("ViewModels", "CRUD", "EditViewModel.cs");
            this.Write("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\nusing System.Threading.Tasks;\r\nusing DotVVM.Framework." +
                    "ViewModel;\r\nusing DotVVM.Framework.Hosting;\r\nusing ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".Models;\r\nusing ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".Services;\r\n\r\nnamespace ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".ViewModels.CRUD\r\n{\r\n    public class EditViewModel : MasterPageViewModel\r\n    {\r\n " +
                    "       private readonly StudentService studentService;\r\n\r\n        public Studen" +
                    "tDetailModel Student { get; set; }\r\n\r\n        [FromRoute(\"Id\")]\r\n        public in" +
                    "t Id { get; private set; }\r\n\r\n        public EditViewModel(StudentService studen" +
                    "tService)\r\n        {\r\n            this.studentService = studentService;\r\n        " +
                    "}\r\n\r\n");
            
            #line 21 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\EditViewModel.cs.cs"
 if (ViewModel.AddAuthentication) { 
            
            #line default
            #line hidden
            this.Write("        public override async Task Init() \r\n        {\r\n");
            
            #line 24 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\EditViewModel.cs.cs"
 if (ViewModel.AspNetCore) { 
            
            #line default
            #line hidden
            this.Write("            await Context.Authorize();       \r\n");
            
            #line 26 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\EditViewModel.cs.cs"
}else{ 
            
            #line default
            #line hidden
            this.Write("            Context.Authorize();\r\n");
            
            #line 28 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\EditViewModel.cs.cs"
} 
            
            #line default
            #line hidden
            this.Write("            await base.Init();\r\n        }\r\n");
            
            #line 31 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\EditViewModel.cs.cs"
} 
            
            #line default
            #line hidden
            this.Write("\r\n        public override async Task PreRender()\r\n        {\r\n            if (Id " +
                    "!= 0)\r\n            {\r\n                Student = await studentService.GetStuden" +
                    "tByIdAsync(Id);\r\n            }\r\n            await base.PreRender();\r\n        }" +
                    "\r\n\r\n        public async Task EditStudent()\r\n        {\r\n            await stud" +
                    "entService.UpdateStudentAsync(Student);\r\n            Context.RedirectToRoute(\"C" +
                    "RUD_Detail\", new { Id = Id });\r\n        }\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject => ViewModel.AddCrud;
    }
}
