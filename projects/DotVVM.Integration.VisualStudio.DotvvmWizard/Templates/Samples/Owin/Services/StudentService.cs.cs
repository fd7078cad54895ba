using System.CodeDom.Compiler;
using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin.Services
{
    [GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class StudentService : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("Services", "StudentService.cs");
            Write("using System;\r\n");
            Write("using System.Collections.Generic;\r\n");
            Write("using System.Linq;\r\n");
            Write("using System.Threading.Tasks;\r\n");
            Write("using System.Data.Entity;\r\n");
            Write("using ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".Models;\r\n");
            Write("using ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".DAL;\r\n");
            Write("using ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".DAL.Entities;\r\n");
            Write("\r\n");
            Write("\r\n");
            Write("namespace ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            Write(".Services\r\n");
            Write("{\r\n");
            Write("    public class StudentService\r\n");
            Write("    {\r\n");
            Write("        public async Task<List<StudentListModel>> GetAllStudentsAsync()\r\n");
            Write("        {\r\n");
            Write("            using (var dbContext = CreateDbContext())\r\n");
            Write("            {\r\n");
            Write("                return await dbContext.Students.Select(\r\n");
            Write("                    s => new StudentListModel\r\n");
            Write("                    {\r\n");
            Write("                        Id = s.Id,\r\n");
            Write("                        FirstName = s.FirstName,\r\n");
            Write("                        LastName = s.LastName\r\n");
            Write("                    }\r\n");
            Write("                    ).ToListAsync();\r\n");
            Write("            }\r\n");
            Write("        }\r\n");
            Write("\r\n");
            Write("        public async Task<StudentDetailModel> GetStudentByIdAsync(int studentId)\r\n");
            Write("        {\r\n");
            Write("            using (var dbContext = CreateDbContext())\r\n");
            Write("            {\r\n");
            Write("                return await dbContext.Students.Select(\r\n");
            Write("                    s => new StudentDetailModel\r\n");
            Write("                    {\r\n");
            Write("                        Id = s.Id,\r\n");
            Write("                        FirstName = s.FirstName,\r\n");
            Write("                        LastName = s.LastName,\r\n");
            Write("                        About = s.About,\r\n");
            Write("                        EnrollmentDate = s.EnrollmentDate\r\n");
            Write("                    })\r\n");
            Write("                    .FirstOrDefaultAsync(s => s.Id == studentId);\r\n");
            Write("            }\r\n");
            Write("        }\r\n");
            Write("\r\n");
            Write("        public async Task UpdateStudentAsync(StudentDetailModel student)\r\n");
            Write("        {\r\n");
            Write("            using (var dbContext = CreateDbContext())\r\n");
            Write("            {\r\n");
            Write("                var entity = await dbContext.Students.FirstOrDefaultAsync(s => s.Id == student.Id);\r\n");
            Write("\r\n");
            Write("                entity.FirstName = student.FirstName;\r\n");
            Write("                entity.LastName = student.LastName;\r\n");
            Write("                entity.About = student.About;\r\n");
            Write("                entity.EnrollmentDate = student.EnrollmentDate;\r\n");
            Write("                \r\n");
            Write("                await dbContext.SaveChangesAsync();\r\n");
            Write("            }\r\n");
            Write("        }\r\n");
            Write("\r\n");
            Write("        public async Task InsertStudentAsync(StudentDetailModel student)\r\n");
            Write("        {\r\n");
            Write("            using (var dbContext = CreateDbContext())\r\n");
            Write("            {\r\n");
            Write("                var entity = new Student()\r\n");
            Write("                {\r\n");
            Write("                    FirstName = student.FirstName,\r\n");
            Write("                    LastName = student.LastName,\r\n");
            Write("                    About = student.About,\r\n");
            Write("                    EnrollmentDate = student.EnrollmentDate\r\n");
            Write("                };\r\n");
            Write("\r\n");
            Write("                dbContext.Students.Add(entity);\r\n");
            Write("                await dbContext.SaveChangesAsync();\r\n");
            Write("            }\r\n");
            Write("        }\r\n");
            Write("\r\n");
            Write("        public async Task DeleteStudentAsync(int studentId)\r\n");
            Write("        {\r\n");
            Write("            using(var dbContext = CreateDbContext())\r\n");
            Write("            {\r\n");
            Write("                var entity = new Student()\r\n");
            Write("                {\r\n");
            Write("                    Id = studentId\r\n");
            Write("                };\r\n");
            Write("                dbContext.Students.Attach(entity);\r\n");
            Write("                dbContext.Students.Remove(entity);\r\n");
            Write("                await dbContext.SaveChangesAsync();\r\n");
            Write("            }\r\n");
            Write("        }\r\n");
            Write("\r\n");
            Write("        protected StudentDbContext CreateDbContext()\r\n");
            Write("        {\r\n");
            Write("            return new StudentDbContext();\r\n");
            Write("        }\r\n");
            Write("\r\n");
            Write("    }\r\n");
            Write("}\r\n");
            return GenerationEnvironment.ToString();
        }

        public override bool AddToProject => ViewModel.AddCrud;
    }
}
