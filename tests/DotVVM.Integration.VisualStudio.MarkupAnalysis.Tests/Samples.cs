namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Tests
{
    /// <summary>
    /// The web project the tests analyse: one view model and a page bound to it.
    /// </summary>
    internal static class Samples
    {
        public const string ViewModel = @"
using System.Collections.Generic;
using DotVVM.Framework.ViewModel;

namespace App
{
    public class ViewModel : DotvvmViewModelBase
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public List<Item> Items { get; set; }
        public int Hits;
        public void Save() { }
    }

    public class Item
    {
        public string Title { get; set; }
    }
}";

        public const string Page = "@viewModel App.ViewModel, App\n<div class=\"{value: Name}\">{{value: Count}}</div>\n";
    }
}
