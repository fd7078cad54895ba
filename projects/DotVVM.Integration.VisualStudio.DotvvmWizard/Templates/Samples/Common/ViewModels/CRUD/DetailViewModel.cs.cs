namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.ViewModels.CRUD
{
    using System;
    using System.Threading.Tasks;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\DetailViewModel.cs.cs"
    [GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
    public class DetailViewModel : BaseTemplate
    {
#line hidden
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            this.FilePath = System.IO.Path.Combine("ViewModels", "CRUD", "DetailViewModel.cs");
            this.Write("using System;\r\nusing System.Collections.Generic;\r\nusing System.Linq;\r\nusing System.Threading.Tasks;\r\nusing DotVVM.Framework." +
                    "ViewModel;\r\nusing DotVVM.Framework.Hosting;\r\nusing ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".Models;\r\nusing ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".Services;\r\n\r\nnamespace ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".ViewModels.CRUD\r\n{\r\n    public class DetailViewModel : MasterPageViewModel\r\n    {\r\n        " +
                    "private readonly StudentService studentService;\r\n        \r\n        public Studen" +
                    "tDetailModel Student { get; set; }\r\n\r\n        [FromRoute(\"Id\")]\r\n        public in" +
                    "t Id { get; private set; }\r\n\r\n        public DetailViewModel(StudentService stud" +
                    "entService)\r\n        {\r\n            this.studentService = studentService;\r\n        " +
                    "}\r\n\r\n        public override async Task PreRender()\r\n        {\r\n            Stude" +
                    "nt = await studentService.GetStudentByIdAsync(Id);\r\n            await base.PreRen" +
                    "der();\r\n        }\r\n\r\n        public async Task DeleteStudent()\r\n        {\r\n");
            
            #line 21 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\DetailViewModel.cs.cs"
if (ViewModel.AddAuthentication) { 
            
            #line default
            #line hidden
            
            #line 22 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\DetailViewModel.cs.cs"
 if (ViewModel.AspNetCore) { 
            
            #line default
            #line hidden
            this.Write("            await Context.Authorize();       \r\n");
            
            #line 24 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\DetailViewModel.cs.cs"
}else{ 
            
            #line default
            #line hidden
            this.Write("            Context.Authorize();\r\n");
            
            #line 26 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\DetailViewModel.cs.cs"
} 
            
            #line default
            #line hidden
            
            #line 27 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\Common\ViewModels\CRUD\DetailViewModel.cs.cs"
} 
            
            #line default
            #line hidden
            this.Write("            await studentService.DeleteStudentAsync(Id);\r\n            Context.Red" +
                    "irectToRoute(\"Default\", replaceInHistory: true);\r\n        }\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject => ViewModel.AddCrud;
    }
}
