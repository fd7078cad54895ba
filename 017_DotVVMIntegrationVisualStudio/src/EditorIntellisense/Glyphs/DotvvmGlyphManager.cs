/*
 * Loads completion icons from PNG files in a Resources/Glyphs folder next to the extension
 * assembly. There is one subfolder per type full name and one file per member. Each type's folder
 * is read on first request and cached, and a lookup falls back to a file named "default" when no
 * icon matches the member.
 */
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Threading;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.VisualStudio.ImageCatalog;
using Microsoft.VisualStudio.Imaging.Interop;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Glyphs
{
    [Export(typeof(IDotvvmGlyphManager))]
    public class DotvvmGlyphManager : IDotvvmGlyphManager
    {
        private static string rootDirectory = Path.Combine(Path.GetDirectoryName(typeof(DotvvmGlyphManager).Assembly.Location), "Resources/Glyphs");
        /// <summary>
        /// Maps a type name to its icons, keyed by lowercase file name. Types without a folder get
        /// a cached null, so the disk is not checked for them again.
        /// </summary>
        private ConcurrentDictionary<string, Dictionary<string, ImageSource>> cache = new ConcurrentDictionary<string, Dictionary<string, ImageSource>>();

        public ImageSource GetGlyph(ISymbol symbol)
        {
            // Only field symbols get an icon, looked up under their containing type's full name;
            // any other symbol yields null.
            if (symbol is IFieldSymbol fieldSymbol)
            {
                return GetGlyph(fieldSymbol.ContainingType.FullName(), fieldSymbol.Name);
            }
            return null;
        }

        public ImageSource GetGlyph(string typeName, string property)
        {
            Dictionary<string, ImageSource> dictionary = cache.GetOrAdd(typeName, InitTypeDictionary);
            if (dictionary != null)
            {
                // Underscores are removed and the name is lowercased, so "Primary_Button" is
                // looked up as "primarybutton". File names are only lowercased when they are
                // loaded.
                property = property.Replace("_", "").ToLower();
                if (!dictionary.TryGetValue(property, out var icon))
                {
                    dictionary.TryGetValue("default", out icon);
                }
                return icon;
            }

            return null;
        }

        private Dictionary<string, ImageSource> InitTypeDictionary(string typeName)
        {
            string directory = Path.Combine(rootDirectory, typeName);
            if (!Directory.Exists(directory))
            {
                return null;
            }

            var dict = new Dictionary<string, ImageSource>();
            foreach (var file in Directory.EnumerateFiles(directory, "*.png"))
            {
                try
                {
                    // Any exception while loading or adding a file is swallowed by the empty
                    // catch, so that file simply gets no icon.
                    var icon = BitmapFrame.Create(new Uri(file));

                    dict.Add(Path.GetFileNameWithoutExtension(file).ToLower(), icon);
                }
                catch { }
            }

            return dict;
        }
    }
}
