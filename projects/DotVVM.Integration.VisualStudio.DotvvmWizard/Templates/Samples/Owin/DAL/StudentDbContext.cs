namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin.DAL
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class StudentDbContext : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("DAL", "StudentDbContext.cs");
            Write("using System;\r\n" +
                  "using System.Collections.Generic;\r\n" +
                  "using System.ComponentModel.DataAnnotations;\r\n" +
                  "using System.Linq;\r\n" +
                  "using System.Web;\r\n");
            if (ViewModel.AddAuthentication)
            {
                Write("using Microsoft.AspNet.Identity.EntityFramework;\r\n");
            }
            if (ViewModel.AddCrud)
            {
                Write("using ");
                Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
                Write(".DAL.Entities;\r\n");
            }
            Write("using System.Data.Entity;\r\n" +
                  "\r\n" +
                  "namespace ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".DAL\r\n" +
                  "{\r\n" +
                  "    public class StudentDbContext : ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.AddAuthentication ? "IdentityDbContext" : "DbContext"));
            Write("\r\n" +
                  "    {\r\n" +
                  "        public StudentDbContext() : base(\"DefaultConnection\") { }\r\n");
            if (ViewModel.AddCrud)
            {
                Write("        public DbSet<Student> Students { get; set; }\r\n");
            }
            Write("    }\r\n" +
                  "}\r\n");
            return GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get { return ViewModel.AddAuthentication || ViewModel.AddCrud; }
        }
    }
}
