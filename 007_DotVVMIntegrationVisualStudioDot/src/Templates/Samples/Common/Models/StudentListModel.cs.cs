#pragma warning disable 1591

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Common.Models
{
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "StudentListModel.cs.cs"
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public partial class StudentListModel : BaseTemplate
    {
#line hidden
        
        #line 2 "StudentListModel.cs.cs"

public override string TransformText()
{
    FilePath = System.IO.Path.Combine("Models", "StudentListModel.cs");
    

#line default
#line hidden
            Write("using System;\r\n\r\nnamespace ");
            
            #line 7 "StudentListModel.cs.cs"
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            
            #line default
            #line hidden
            Write(".Models\r\n{\r\n    public class StudentListModel\r\n    {\r\n        public int Id { g" +
                    "et; set; }\r\n        public string FirstName { get; set; }\r\n        public strin" +
                    "g LastName { get; set; }\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

public override bool AddToProject { get { return ViewModel.AddCrud; } }

#line default
#line hidden
    }
    
    #line default
    #line hidden
}
