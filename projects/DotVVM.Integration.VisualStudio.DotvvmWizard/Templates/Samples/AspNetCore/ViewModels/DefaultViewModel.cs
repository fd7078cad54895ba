using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore.ViewModels
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class DefaultViewModel : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("ViewModels", "DefaultViewModel.cs");
            var rootNamespace = ToStringHelper.ToStringWithCulture(ViewModel.RootNamespace);
            WriteLines(
                "using System;",
                "using System.Collections.Generic;",
                "using System.Linq;",
                "using System.Threading.Tasks;",
                "using DotVVM.Framework.ViewModel;");
            if (ViewModel.AddCrud)
            {
                WriteLines("using " + rootNamespace + ".Models;");
            }
            if (ViewModel.AddCrud)
            {
                WriteLines("using " + rootNamespace + ".Services;");
            }
            WriteLines(
                "",
                "namespace " + rootNamespace + ".ViewModels",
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
            else if (ViewModel.AddCrud)
            {
                WriteLines(
                    "        private readonly StudentService studentService;",
                    "",
                    "        [Bind(Direction.ServerToClient)]",
                    "        public List<StudentListModel> Students { get; set; }",
                    "",
                    "\t\tpublic DefaultViewModel(StudentService studentService)",
                    "        {",
                    "            this.studentService = studentService;",
                    "        }",
                    "        public override async Task PreRender()",
                    "        {",
                    "            Students =  await studentService.GetAllStudentsAsync();",
                    "            await base.PreRender();",
                    "        }");
            }
            WriteLines(
                "",
                "    }",
                "}");
            return GenerationEnvironment.ToString();
        }

        public DefaultViewModel()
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
