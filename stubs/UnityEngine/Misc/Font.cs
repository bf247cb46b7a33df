// Stand-in for the engine's Font, FontStyle, TextAnchor and CharacterInfo: glyph advances are measured
// with System.Drawing (GDI+) in the font's family (a sans-serif fallback), at the requested pixel size.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        /// <summary>Horizontal distance (pixels) from this glyph's origin to the next one's.</summary>
        public int advance;
        public int glyphWidth;
        public int glyphHeight;
    }

    public sealed class Font : Object
    {
        static readonly object gdi = new object();
        readonly Dictionary<(char, int, FontStyle), CharacterInfo> glyphs = new Dictionary<(char, int, FontStyle), CharacterInfo>();

        public Font() : this("Arial") { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; } = 16;
        public bool dynamic => true;

        /// <summary>Measures the glyphs of characters at size/style so GetCharacterInfo can return them.</summary>
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
            if (characters == null) return;
            if (size <= 0) size = fontSize;
            lock (gdi)
            {
                using (var bmp = new Bitmap(1, 1))
                using (var g = System.Drawing.Graphics.FromImage(bmp))
                using (var f = MakeFont(size, style))
                {
                    foreach (char c in characters)
                    {
                        if (glyphs.ContainsKey((c, size, style))) continue;
                        var fmt = StringFormat.GenericTypographic;
                        var s = g.MeasureString(c == ' ' ? "\u00a0" : c.ToString(), f, PointF.Empty, fmt);
                        glyphs[(c, size, style)] = new CharacterInfo { index = c, size = size, style = style, advance = (int)Math.Round(s.Width), glyphWidth = (int)Math.Round(s.Width), glyphHeight = (int)Math.Round(s.Height) };
                    }
                }
            }
        }

        System.Drawing.Font MakeFont(int size, FontStyle style)
        {
            var st = (style == FontStyle.Bold || style == FontStyle.BoldAndItalic ? System.Drawing.FontStyle.Bold : 0)
                   | (style == FontStyle.Italic || style == FontStyle.BoldAndItalic ? System.Drawing.FontStyle.Italic : 0);
            FontFamily fam;
            try { fam = new FontFamily(string.IsNullOrEmpty(name) ? "Arial" : name); }
            catch (ArgumentException) { fam = FontFamily.GenericSansSerif; }
            return new System.Drawing.Font(fam, size, st, GraphicsUnit.Pixel);
        }

        /// <summary>False (and an empty info) when the character was not requested at that size and style.</summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            if (size <= 0) size = fontSize;
            return glyphs.TryGetValue((ch, size, style), out info);
        }

        public bool HasCharacter(char c) => true;
        public static string[] GetOSInstalledFontNames()
        {
            using (var fonts = new System.Drawing.Text.InstalledFontCollection())
                return Array.ConvertAll(fonts.Families, f => f.Name);
        }
    }
}
