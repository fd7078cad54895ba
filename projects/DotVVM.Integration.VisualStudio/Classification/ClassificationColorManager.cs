using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;

namespace DotVVM.Integration.VisualStudio.Classification
{
    /// <summary>
    /// Colours of the dothtml classification formats for the current IDE theme. The format
    /// definitions take their initial colours from GetColor; UpdateColors re-applies the colours of
    /// the new theme to the editor's format map after a theme switch.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ClassificationColorManager
    {
        /// <summary>
        /// ClassificationTypeName must equal a registered classification type name, otherwise
        /// UpdateColors skips the entry.
        /// </summary>
        private class Entry
        {
            public string ClassificationTypeName;
            public ClassificationStyle Light;
            public ClassificationStyle Dark;
        }

        /// <summary>
        /// Keyed by format definition type for GetColor&lt;T&gt;. Any theme other than Dark uses
        /// the Light style.
        /// </summary>
        private static readonly Dictionary<Type, Entry> Entries = new Dictionary<Type, Entry>
        {
            [typeof(DothtmlBindingContentDefinition)] = new Entry
            {
                ClassificationTypeName = "Dothtml_BindingContent",
                Light = new ClassificationStyle { BackgroundColor = Color.FromRgb(0xFF, 0xF4, 0xC4) },
                Dark = new ClassificationStyle { BackgroundColor = Color.FromRgb(0x4A, 0x43, 0x1E) }
            },
            [typeof(DothtmlBindingNameDefinition)] = new Entry
            {
                ClassificationTypeName = "Dothtml_BindingName",
                Light = new ClassificationStyle { ForegroundColor = Color.FromRgb(0x00, 0x00, 0xFF), BackgroundColor = Color.FromRgb(0xFF, 0xF4, 0xC4) },
                Dark = new ClassificationStyle { ForegroundColor = Color.FromRgb(0x56, 0x9C, 0xD6), BackgroundColor = Color.FromRgb(0x4A, 0x43, 0x1E) }
            },
            [typeof(DothtmlBindingBraceDefinition)] = new Entry
            {
                ClassificationTypeName = "Dothtml_BindingBrace",
                Light = new ClassificationStyle { ForegroundColor = Color.FromRgb(0x00, 0x00, 0x00), BackgroundColor = Color.FromRgb(0xFF, 0xE0, 0x80) },
                Dark = new ClassificationStyle { ForegroundColor = Color.FromRgb(0xDC, 0xDC, 0xDC), BackgroundColor = Color.FromRgb(0x6B, 0x5B, 0x1A) }
            },
            [typeof(DothtmlDirectiveStartDefinition)] = new Entry
            {
                ClassificationTypeName = "Dothtml_DirectiveStart",
                Light = new ClassificationStyle { ForegroundColor = Color.FromRgb(0x00, 0x00, 0x00), BackgroundColor = Color.FromRgb(0xFF, 0xE0, 0x80) },
                Dark = new ClassificationStyle { ForegroundColor = Color.FromRgb(0xDC, 0xDC, 0xDC), BackgroundColor = Color.FromRgb(0x6B, 0x5B, 0x1A) }
            },
            [typeof(DothtmlDirectiveContentDefinition)] = new Entry
            {
                ClassificationTypeName = "Dothtml_DirectiveContent",
                Light = new ClassificationStyle { ForegroundColor = Color.FromRgb(0x80, 0x00, 0x00), BackgroundColor = Color.FromRgb(0xFF, 0xF4, 0xC4) },
                Dark = new ClassificationStyle { ForegroundColor = Color.FromRgb(0xD6, 0x9D, 0x85), BackgroundColor = Color.FromRgb(0x4A, 0x43, 0x1E) }
            }
        };

        private readonly IVisualStudioThemeInfoProvider themeInfoProvider;
        private readonly IClassificationFormatMapService formatMapService;
        private readonly IClassificationTypeRegistryService typeRegistry;

        [ImportingConstructor]
        public ClassificationColorManager(IVisualStudioThemeInfoProvider themeInfoProvider, IClassificationFormatMapService formatMapService, IClassificationTypeRegistryService typeRegistry)
        {
            this.themeInfoProvider = themeInfoProvider;
            this.formatMapService = formatMapService;
            this.typeRegistry = typeRegistry;
        }

        /// <summary>
        /// A definition type without an entry gets an empty style, which leaves its colours unset.
        /// </summary>
        public ClassificationStyle GetColor<T>()
        {
            return Entries.TryGetValue(typeof(T), out var entry) ? GetStyle(entry) : new ClassificationStyle();
        }

        public void UpdateColors()
        {
            // The "text" category is the editor's format map that holds these classifications.
            var formatMap = formatMapService.GetClassificationFormatMap("text");
            // Batching applies all entries as one change. EndBatchUpdate runs in finally so a
            // failing entry cannot leave the map in batch mode.
            formatMap.BeginBatchUpdate();
            try
            {
                foreach (var entry in Entries.Values)
                {
                    var classificationType = typeRegistry.GetClassificationType(entry.ClassificationTypeName);
                    if (classificationType == null)
                    {
                        continue;
                    }
                    var style = GetStyle(entry);
                    var properties = formatMap.GetTextProperties(classificationType);
                    // A style without a colour clears the brush, so a colour from the previous
                    // theme does not linger.
                    properties = style.ForegroundColor.HasValue ? properties.SetForeground(style.ForegroundColor.Value) : properties.ClearForegroundBrush();
                    properties = style.BackgroundColor.HasValue ? properties.SetBackground(style.BackgroundColor.Value) : properties.ClearBackgroundBrush();
                    formatMap.SetTextProperties(classificationType, properties);
                }
            }
            finally
            {
                formatMap.EndBatchUpdate();
            }
        }

        private ClassificationStyle GetStyle(Entry entry)
        {
            // The theme is read on every call, so the same entry gives the new theme's style after
            // a switch.
            return themeInfoProvider.GetCurrentTheme() == VisualStudioTheme.Dark ? entry.Dark : entry.Light;
        }
    }
}
