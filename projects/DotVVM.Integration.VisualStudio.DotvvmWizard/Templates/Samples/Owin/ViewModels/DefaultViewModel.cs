using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.Owin.ViewModels
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class DefaultViewModel : BaseTemplate
    {
        public override string TransformText()
        {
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
            if (ViewModel.AddCrud)
            {
                Write("using ");
                Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
                WriteLines(".Models;");
            }
            if (ViewModel.AddAuthentication || ViewModel.AddCrud)
            {
                Write("using ");
                Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
                WriteLines(".Services;");
            }

            Write("\r\nnamespace ");
            Write(ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace));
            WriteLines(
                ".ViewModels",
                "{",
                "    public class DefaultViewModel : MasterPageViewModel",
                "    {",
                "");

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

            if (ViewModel.AddCrud)
            {
                WriteLines(
                    "        private readonly StudentService studentService;",
                    "        ",
                    "        public DefaultViewModel(StudentService studentService)",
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
                    "        }",
                    "");
            }

            WriteLines(
                "    }",
                "}");
            return GenerationEnvironment.ToString();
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
