/*
 * Contract for a node in a view-model property tree exposing name, type and value, with expand,
 * collapse, visibility and options controls, plus filtering by a criteria string.
 */
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.ViewModel {
    public interface IViewModelProperty {
        string Name { get; set; }
        string Type { get; }
        string Value { get; }
        bool IsExpanded { get; set; }
        bool IsVisible { get; set; }
        void Expand();
        void Collapse();
        void MakeVisible();
        /// <summary>
        /// Receives the enclosing properties as a stack alongside the criteria string.
        /// </summary>
        void ApplyCriteria(string criteria, Stack<IViewModelProperty> ancestors);
        bool MatchesCriteria(string criteria);
        void ShowOptions();
        void HideOptions();
    }
}
