using System.IO;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore.wwwroot
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "16.0.0.0")]
    public class style_basic_css : BaseTemplate
    {
        public override string TransformText()
        {
            FilePath = Path.Combine("wwwroot", "Resources", "style.css");
            WriteLines(
                "",
                "html, body {",
                "    margin: 0 auto;",
                "    font-family: Segoe UI,SegoeUI,Segoe WP,Helvetica Neue,Helvetica,Tahoma,Arial,sans-serif;",
                "    height: 100%;",
                "}",
                "",
                ".content {",
                "    display: flex;",
                "    flex-direction: column;",
                "    position: relative;",
                "    align-items: center;",
                "    min-height: 100%;",
                "    overflow: hidden;",
                "}",
                "",
                ".content__background-image {",
                "    z-index: -1;",
                "    opacity: 0.1;",
                "    width: 50%;",
                "    height: 100%;",
                "    position: absolute;",
                "}",
                "",
                ".content__background-image--left {",
                "    left: -25%;",
                "}",
                "",
                ".content__background-image--right {",
                "    right: -25%;",
                "}",
                "",
                ".content__image {",
                "    width: 16rem;",
                "    padding-top: 15vh;",
                "}",
                "",
                ".content__text {",
                "    margin-top: 2rem;",
                "    align-items: center;",
                "    display: flex;",
                "    flex-direction: column;",
                "}",
                "",
                "    .content__text h3 {",
                "        margin-bottom: 0;",
                "    }",
                "",
                ".content__links-list {",
                "    padding: 0;",
                "}",
                "",
                ".content__links-list li {",
                "    list-style-type: none;",
                "    display: inline-block;",
                "    margin: 0 1rem;",
                "}",
                "",
                "    .content__links-list li a {",
                "        color: #337ab7;",
                "    }",
                "");
            return GenerationEnvironment.ToString();
        }

        public override bool AddToProject
        {
            get
            {
                return !ViewModel.AddCrud && !ViewModel.AddAuthentication;
            }
        }

        public style_basic_css()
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
