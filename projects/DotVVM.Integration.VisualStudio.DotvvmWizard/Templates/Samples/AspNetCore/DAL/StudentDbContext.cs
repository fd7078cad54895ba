namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore.DAL
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public partial class StudentDbContext : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = System.IO.Path.Combine("DAL", "StudentDbContext.cs");
            if (ViewModel.AddAuthentication)
            {
                Write("using Microsoft.AspNetCore.Identity.EntityFrameworkCore;\r\n");
            }
            Write("using Microsoft.EntityFrameworkCore;\r\n");
            if (ViewModel.AddCrud)
            {
                Write("using ");
                Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
                Write(".DAL.Entities;\r\n");
            }
            Write("\r\n");
            Write("namespace ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".DAL\r\n");
            Write("{\r\n");
            Write("    public class StudentDbContext : ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.AddAuthentication ? "IdentityDbContext" : "DbContext"));
            Write("\r\n");
            Write("    {\r\n");
            Write("        public StudentDbContext(DbContextOptions options) : base(options)\r\n");
            Write("        {\r\n");
            Write("            Database.EnsureCreated();\r\n");
            Write("        }\r\n");
            if (ViewModel.AddCrud)
            {
                Write("        public DbSet<Student> Students { get; set; }\r\n");
            }
            Write("    }\r\n");
            Write("}\r\n");
            return GenerationEnvironment.ToString();
        }
    }
}
