/*
 * Maps a field symbol to an icon loaded from disk. The containing type's full name picks a folder
 * under Resources/Glyphs beside the assembly, and the field name picks a PNG inside that folder.
 * Each type name's folder is read once and kept in a concurrent cache. A missing folder is cached
 * as null, so later lookups for that type return null without touching the disk.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.CodeAnalysis;
using System.IO;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Glyphs
{
    [Export(typeof(IDotvvmGlyphManager))]
    public class DotvvmGlyphManager : IDotvvmGlyphManager
    {
        private ConcurrentDictionary<string, Dictionary<string, ImageSource>> cache
            = new ConcurrentDictionary<string, Dictionary<string, ImageSource>>();

        private static string rootDirectory = Path.Combine(Path.GetDirectoryName(typeof(DotvvmGlyphManager).Assembly.Location), "Resources/Glyphs");


        public ImageSource GetGlyph(ISymbol symbol)
        {
            // Only fields get glyphs here; any other symbol kind returns null.
            if (symbol is IFieldSymbol field)
            {
                return GetGlyph(field.ContainingType.FullName(), field.Name);
            }
            return null;
        }

        public ImageSource GetGlyph(string typeName, string property)
        {
            // InitTypeDictionary runs only on a cache miss, and its result, null included, is
            // stored for the type name.
            var translations = cache.GetOrAdd(typeName, InitTypeDictionary);

            if (translations != null)
            {
                // Underscores are stripped and the name is lowercased before lookup. For example,
                // field "Read_Only" looks up key "readonly", which matches a file named
                // ReadOnly.png.
                property = property.Replace("_","").ToLower();

                if (!translations.TryGetValue(property, out var imgTranslation))
                    translations.TryGetValue("default", out imgTranslation);
                return imgTranslation;
            }
            else
            {
                return null;
            }
        }

        private Dictionary<string, ImageSource> InitTypeDictionary(string typeName)
        {
            var direcotry = Path.Combine(rootDirectory, typeName);
            if (!Directory.Exists(direcotry))
            {
                return null;
            }

            var result = new Dictionary<string, ImageSource>();

            foreach (var path in Directory.EnumerateFiles(direcotry, "*.png"))
            {
                try
                {
                    var image = BitmapFrame.Create(new Uri(path));

                    // Keys are lowercased file names without the extension. If two files differ
                    // only by case, Add throws for the second and the catch below skips it.
                    result.Add(Path.GetFileNameWithoutExtension(path).ToLower(), image);
                }
                catch
                {
                    // ignore invalid entries
                }
            }

            return result;
        }

    }
}
