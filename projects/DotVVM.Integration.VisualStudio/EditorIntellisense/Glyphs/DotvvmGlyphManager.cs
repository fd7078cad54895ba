/*
 * Supplies editor icons for code symbols from PNG files laid out as Resources/Glyphs/<type
 * name>/<member>.png next to the assembly. The first request for a type name scans that folder and
 * caches a dictionary from member name to image, or null when the folder is missing, so later
 * lookups skip the file system. Member names match case-insensitively with underscores ignored,
 * and a "default" image is the fallback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using Microsoft.CodeAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Glyphs
{
    [Export(typeof(IDotvvmGlyphManager))]
    public class DotvvmGlyphManager : IDotvvmGlyphManager
    {
        static string rootDirectory = Path.Combine(
            Path.GetDirectoryName(typeof(DotvvmGlyphManager).Assembly.Location),
            "Resources/Glyphs"
        );

        /// <summary>
        /// Keyed by type name; a null value records that no folder exists for that type.
        /// </summary>
        ConcurrentDictionary<string, Dictionary<string, ImageSource>> cache = new ConcurrentDictionary<string, Dictionary<string, ImageSource>>();

        public ImageSource GetGlyph(ISymbol symbol)
        {
            // Only field symbols, such as enum members, are looked up; any other symbol gets null.
            var field = symbol as IFieldSymbol;
            if (field != null)
                return GetGlyph(field.ContainingType.FullName(), field.Name);

            return null;
        }

        public ImageSource GetGlyph(string typeName, string property)
        {
            var dict = cache.GetOrAdd(typeName, InitTypeDictionary);
            if (dict != null)
            {
                // E.g. "Some_Value" becomes "somevalue", which matches a file named SomeValue.png
                // because file names are lowercased on load.
                property = property.Replace("_", "").ToLowerInvariant();
                // If neither the member nor "default" has an image, value stays null.
                if (!dict.TryGetValue(property, out var value))
                    dict.TryGetValue("default", out value);

                return value;
            }
            return null;
        }

        private Dictionary<string, ImageSource> InitTypeDictionary(string typeName)
        {
            var dictPath = Path.Combine(rootDirectory, typeName);
            if (!Directory.Exists(dictPath)) return null;

            var dict = new Dictionary<string, ImageSource>();
            foreach (var f in Directory.EnumerateFiles(dictPath, "*.png"))
            {
                // A file that fails to load, or whose lowercased name is already present, is
                // skipped by the empty catch.
                try
                {
                    var bmp = BitmapFrame.Create(new Uri(f));
                    dict.Add(Path.GetFileNameWithoutExtension(f).ToLowerInvariant(), bmp);
                }
                catch { }
            }
            return dict;
        }
    }
}
