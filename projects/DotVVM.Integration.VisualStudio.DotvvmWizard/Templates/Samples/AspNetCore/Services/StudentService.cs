using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore.Services
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class StudentService : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("Services", "StudentService.cs");
            var rootNamespace = ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace);
            WriteLines(
                "using System.Collections.Generic;",
                "using System.Linq;",
                "using System.Threading.Tasks;",
                "using " + rootNamespace + ".DAL;",
                "using " + rootNamespace + ".DAL.Entities;",
                "using " + rootNamespace + ".Models;",
                "using Microsoft.EntityFrameworkCore;",
                "",
                "namespace " + rootNamespace + ".Services",
                "{",
                "    public class StudentService",
                "    {",
                "        private readonly StudentDbContext studentDbContext;",
                "",
                "        public StudentService(StudentDbContext studentDbContext)",
                "        {",
                "            this.studentDbContext = studentDbContext;",
                "        }",
                "",
                "        public async Task<List<StudentListModel>> GetAllStudentsAsync()",
                "        {",
                "",
                "            return await studentDbContext.Students.Select(",
                "                s => new StudentListModel",
                "                {",
                "                    Id = s.Id,",
                "                    FirstName = s.FirstName,",
                "                    LastName = s.LastName",
                "                }",
                "            ).ToListAsync();",
                "        }",
                "",
                "        public async Task<StudentDetailModel> GetStudentByIdAsync(int studentId)",
                "        {",
                "            return await studentDbContext.Students.Select(",
                "                    s => new StudentDetailModel",
                "                    {",
                "                        Id = s.Id,",
                "                        FirstName = s.FirstName,",
                "                        LastName = s.LastName,",
                "                        About = s.About,",
                "                        EnrollmentDate = s.EnrollmentDate",
                "                    })",
                "                .FirstOrDefaultAsync(s => s.Id == studentId);",
                "        }",
                "",
                "        public async Task UpdateStudentAsync(StudentDetailModel student)",
                "        {",
                "            var entity = await studentDbContext.Students.FirstOrDefaultAsync(s => s.Id == student.Id);",
                "",
                "            entity.FirstName = student.FirstName;",
                "            entity.LastName = student.LastName;",
                "            entity.About = student.About;",
                "            entity.EnrollmentDate = student.EnrollmentDate;",
                "",
                "            await studentDbContext.SaveChangesAsync();",
                "        }",
                "",
                "        public async Task InsertStudentAsync(StudentDetailModel student)",
                "        {",
                "            var entity = new Student()",
                "            {",
                "                FirstName = student.FirstName,",
                "                LastName = student.LastName,",
                "                About = student.About,",
                "                EnrollmentDate = student.EnrollmentDate",
                "            };",
                "",
                "            studentDbContext.Students.Add(entity);",
                "            await studentDbContext.SaveChangesAsync();",
                "        }",
                "",
                "        public async Task DeleteStudentAsync(int studentId)",
                "        {",
                "            var entity = new Student()",
                "            {",
                "                Id = studentId",
                "            };",
                "            studentDbContext.Students.Attach(entity);",
                "            studentDbContext.Students.Remove(entity);",
                "            await studentDbContext.SaveChangesAsync();",
                "        }",
                "",
                "    }",
                "}");
            return GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get
            {
                return ViewModel.AddCrud;
            }
        }

        public StudentService()
        {
        }

        private void WriteLines(params string[] lines)
        {
            foreach (var line in lines)
            {
                Write(line + "\r\n");
            }
        }
    }
}
