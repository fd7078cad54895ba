namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore
{
    using System;
    using System.CodeDom.Compiler;
    
    /// <summary>
    /// Class to produce the template output
    /// </summary>
    
    #line 1 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\appsettings.json.cs"
    [GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class appsettings_json : BaseTemplate
    {
#line hidden
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            this.FilePath = "appsettings.json";
            this.Write("{\r\n");
            
            #line 3 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\appsettings.json.cs"
if (ViewModel.AddAuthentication || ViewModel.AddCrud) { 
            this.Write("    \"ConnectionStrings\": {\r\n        \"DefaultConnection\": \"Server=(localdb)\\\\mssqllo" +
                    "caldb;Database=");
            this.Write(this.ToStringHelper.ToStringWithCulture(string.Format("{0}-{1}", ViewModel.RootNamespace, Guid.NewGuid())));
            this.Write(";Trusted_Connection=True;\"\r\n    }\r\n");
            
            #line 5 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\appsettings.json.cs"
} else if(ViewModel.AddAzureAdAuth) {  
            this.Write("    \"AzureAd\": {\r\n        \"ClientId\": \"TODO\",\r\n        \"Tenant\": \"common\"," +
                    "\r\n        \"AadInstance\": \"https://login.microsoftonline.com/{0}\",\r\n        \"" +
                    "PostLogoutRedirectUri\": \"TODO\"\r\n    }\r\n");
            
            #line 9 "D:\Downloads\dotvvm-business-examples\dotvvm-sign-out\DotVVM.Integration.VisualStudio.DotvvmWizard.ViewModels\Templates\Samples\AspNetCore\appsettings.json.cs"
} 
            
            #line default
            #line hidden
            this.Write("}\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject => ViewModel.AddAuthentication || ViewModel.AddCrud || ViewModel.AddAzureAdAuth;
    }
}
