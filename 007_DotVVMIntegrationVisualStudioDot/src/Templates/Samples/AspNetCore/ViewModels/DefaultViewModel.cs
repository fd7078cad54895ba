/*
 * Builds the C# source for the default page's view model, which derives from the generated
 * MasterPageViewModel. ViewModel.AddAuthentication and ViewModel.AddCrud choose the using
 * directives and the body of the class. With neither flag set, it gets a Title property and a
 * constructor that sets it. With CRUD, it gets a constructor taking StudentService and a student
 * list that is loaded in PreRender. With authentication alone, the class body stays empty.
 */
using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore.ViewModels
{
    public class DefaultViewModel : BaseTemplate
    {
        public override string TransformText()
        {
            // Path.Combine puts the generated file in a ViewModels subfolder, using the platform's
            // directory separator.
            FilePath = Path.Combine("ViewModels", "DefaultViewModel.cs");
            WriteLines(
                "using System;",
                "using System.Collections.Generic;",
                "using System.Linq;",
                "using System.Reflection;",
                "using System.Text;",
                "using System.Threading.Tasks;",
                "using DotVVM.Framework.ViewModel;",
                "using DotVVM.Framework.Hosting;");
            if (ViewModel.AddAuthentication)
            {
                WriteLines("using Microsoft.AspNetCore.Identity;");
            }
            // The Models and Services using directives are both built from the root namespace, so
            // "MyApp" gives "using MyApp.Models;" and "using MyApp.Services;".
            if (ViewModel.AddCrud)
            {
                Write("using ");
                Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
                WriteLines(".Models;");
            }
            if (ViewModel.AddCrud)
            {
                Write("using ");
                Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
                WriteLines(".Services;");
            }
            WriteLines("");
            Write("namespace ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            WriteLines(
                ".ViewModels",
                "{",
                "    public class DefaultViewModel : MasterPageViewModel",
                "    {");
            // The greeting sample is only written for the bare template, so enabling either option
            // removes Title and the parameterless constructor.
            if (!ViewModel.AddAuthentication && !ViewModel.AddCrud)
            {
                WriteLines(
                    "\t\tpublic string Title { get; set;}",
                    "",
                    "\t\tpublic DefaultViewModel()",
                    "\t\t{",
                    "\t\t\tTitle = \"Hello from DotVVM!\";",
                    "\t\t}");
            }
            // Students is bound server-to-client only and is filled in PreRender before
            // base.PreRender is awaited, so each render reloads the list from the injected
            // service.
            if (ViewModel.AddCrud)
            {
                WriteLines(
                    "        private readonly StudentService studentService;",
                    "",
                    "\t\tpublic DefaultViewModel(StudentService studentService)",
                    "        {",
                    "            this.studentService = studentService;",
                    "        }",
                    "",
                    "        [Bind(Direction.ServerToClient)]",
                    "        public List<StudentListModel> Students { get; set; }",
                    "",
                    "        public override async Task PreRender()",
                    "        {",
                    "            Students =  await studentService.GetAllStudentsAsync();",
                    "            await base.PreRender();",
                    "        }");
            }
            WriteLines(
                "    }",
                "}");
            return GenerationEnvironment.ToString();
        }

        /// <summary>
        /// Writes each string and then CRLF, the same way as the helper in the startup template.
        /// </summary>
        private void WriteLines(params string[] lines)
        {
            foreach (var line in lines)
            {
                Write(line);
                Write("\r\n");
            }
        }
    }
}
