/*
 * PDFsharp 6 finds no fonts by itself. This resolver serves the one font the captions use, Arial,
 * from Windows' Fonts\arial.ttf where it exists, else from Debian fonts-liberation's
 * metric-compatible LiberationSans-Regular.ttf. Generator registers it once.
 */
using System;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace MelbeNor.PDF.Generator
{
    class ArialFontResolver : IFontResolver
    {
        private static readonly string[] fontFiles = {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf"),
            "/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf"
        };

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo("Arial");
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(fontFiles.First(File.Exists));
        }
    }
}
