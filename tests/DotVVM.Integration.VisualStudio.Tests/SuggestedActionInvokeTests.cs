/*
 * Invokes light bulb actions by title prefix at a line and column of a dothtml document, from the
 * hand-made project or a page made on the spot, and compares the lines reported. The first line
 * names the invoked action, then "- n:" shows a removed line and "+ n:" an added one, and edits to
 * another file follow a "path:" header line. Host.Run waits for each asynchronous invocation to
 * finish.
 */
using System.Linq;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>Light bulb actions invoked by name (the unlicensed ones), with the lines they change.</summary>
    public class SuggestedActionInvokeTests
    {
        [Fact]
        public void ASubmitButtonTurnsIntoTheButtonControl()
        {
            var document = HandMadeProject.Open("Views/Page.dothtml");
            var lines = Host.Run(() => Host.Jobs.InvokeSuggestedActionAsync(document, 7, 6, "Turn to"));

            Assert.Equal(new[]
            {
                "invoked Turn to <dot:Button>",
                "- 7:     <button type=\"submit\">Save</button>",
                "+ 7:     <dot:Button IsSubmitButton=\"true\" ButtonTagName=\"button\">Save</dot:Button>",
            }, lines);
        }

        [Fact]
        public void AScriptOfARegisteredResourceBecomesARequiredResource()
        {
            var document = HandMadeProject.Open("Views/Page.dothtml");
            var lines = Host.Run(() => Host.Jobs.InvokeSuggestedActionAsync(document, 8, 6, "use dotvvm resources"));

            Assert.Equal(new[]
            {
                "invoked use dotvvm resources: <dot:RequiredResource Name=\"app\" />",
                "- 8:     <script src=\"~/Scripts/app.js\"></script>",
                "+ 8:     <dot:RequiredResource Name=\"app\" />",
            }, lines);
        }

        [Fact]
        public void ATextareaWithAValueTurnsIntoATextBoxWithItsInnerText()
        {
            var page = ShopPage.Make("ShopTextarea", "<textarea value=\"old\">Note</textarea>");
            var lines = Host.Run(() => Host.Jobs.InvokeSuggestedActionAsync(page, 3, 2, "Turn to"));

            Assert.Equal("invoked Turn to <dot:TextBox>", lines.First());
            // The textarea's value attribute says "old", but the expected Text comes from its
            // inner text, "Note".
            Assert.Contains("Text=\"Note\"", lines.Last());
        }

        [Fact]
        public void ACheckBoxInALabelKeepsTheLabelsStartTag()
        {
            var page = ShopPage.Make("ShopCheckBox", "<label><input type=\"checkbox\" /> Remember me\n</label>");
            // Column 9 lies past the seven characters of "<label>", inside the input, so the
            // action targets the checkbox and not the label.
            var lines = Host.Run(() => Host.Jobs.InvokeSuggestedActionAsync(page, 3, 9, "Turn to"));

            Assert.Equal("invoked Turn to <dot:CheckBox>", lines.First());
            // The new control is expected right after the kept "<label>", on the same line.
            Assert.StartsWith("+ 3: <label><dot:CheckBox", lines.Last());
        }

        [Fact]
        public void ASelectTurnsIntoAComboBoxAndTheViewModelGetsItsProperties()
        {
            var document = HandMadeProject.Open("Views/Page.dothtml");
            var lines = Host.Run(() => Host.Jobs.InvokeSuggestedActionAsync(document, 6, 6, "Turn to"));

            Assert.Equal(new[]
            {
                "invoked Turn to <dot:ComboBox>",
                "- 6:     <select><option value=\"1\">One</option></select>",
                "+ 6:     <dot:ComboBox DataSource=\"{value: ComboboxDataSource }\" SelectedValue=\"{value: ComboboxSelectedValue }\"/>",
                HandMadeProject.PathOf("ViewModels/PageViewModel.cs") + ":",
                "+ 1: using System.Collections.Generic;",
                "+ 2: using System;",
                "+ 3: ",
                "+ 9:         public List<string> ComboboxDataSource { get; set; } = new List<string> { \"One\" };",
                "+ 10:         public string ComboboxSelectedValue { get; set; }",
            }, lines);
        }
    }
}
