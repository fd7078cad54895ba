namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin.DAL
{
    using System.IO;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "15.0.0.0")]
    public class StudentDbContext : BaseTemplate
    {
        /// <summary>
        /// Create the template output
        /// </summary>
        public override string TransformText()
        {
            this.FilePath = System.IO.Path.Combine("DAL", "StudentDbContext.cs");
            this.Write("using System;\r\nusing System.Collections.Generic;\r\nusing System.ComponentModel.DataAnno" +
                    "tations;\r\nusing System.Linq;\r\nusing System.Web;\r\n");
            if (ViewModel.AddAuthentication)
            {
                this.Write("using Microsoft.AspNet.Identity.EntityFramework;\r\n");
            }
            if (ViewModel.AddCrud)
            {
                this.Write("using ");
                this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
                this.Write(".DAL.Entities;\r\n");
            }
            this.Write("using System.Data.Entity;\r\n\r\nnamespace ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            this.Write(".DAL\r\n{\r\n    public class StudentDbContext : ");
            this.Write(this.ToStringHelper.ToStringWithCulture(ViewModel.AddAuthentication ? "IdentityDbContext" : "DbContext"));
            this.Write("\r\n    {\r\n        public StudentDbContext() : base(\"DefaultConnection\") { }" +
                    "\r\n");
            if (ViewModel.AddCrud)
            {
                this.Write("        public DbSet<Student> Students { get; set; }\r\n");
            }
            this.Write("    }\r\n}\r\n");
            return this.GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get { return ViewModel.AddAuthentication || ViewModel.AddCrud; }
        }
    }
}
