#pragma warning disable 1591

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore
{
    using System;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "appsettings.json.cs.cs"
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public partial class appsettings_json : BaseTemplate
    {
#line hidden
        
        #line 2 "appsettings.json.cs.cs"

public override string TransformText()
{
    FilePath = "appsettings.json";
    

#line default
#line hidden
            Write("{\r\n    \"ConnectionStrings\": {\r\n        \"DefaultConnection\": \"Server=(localdb)\\\\" +
                    "mssqllocaldb;Database=");
            
            #line 8 "appsettings.json.cs.cs"
            Write(ToStringHelper.ToStringWithCulture(string.Format("{0}-{1}", ViewModel.RootNamespace, Guid.NewGuid())));
            
            #line default
            #line hidden
            Write(";Trusted_Connection=True;\"\r\n    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

public override bool AddToProject { get { return ViewModel.AddAuthentication || ViewModel.AddCrud; } }

#line default
#line hidden
    }
    
    #line default
    #line hidden
}
