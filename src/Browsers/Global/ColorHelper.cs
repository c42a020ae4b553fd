/*
 * Hands out a random colour from a fixed palette of sixteen colours. The palette is parsed from
 * HTML hex codes once, in the static constructor. One shared Random instance serves every call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PeldeRen.Browsers.Global
{
    public static class ColorHelper
    {
        private static readonly Random Rnd;

        private static List<Color> ColorList { get; set; } = new List<Color>();

        static ColorHelper()
        {
            Rnd = new Random();

            ColorList.Add(ColorTranslator.FromHtml("#001f3f"));
            ColorList.Add(ColorTranslator.FromHtml("#0074D9"));
            ColorList.Add(ColorTranslator.FromHtml("#7FDBFF"));
            ColorList.Add(ColorTranslator.FromHtml("#39CCCC"));
            ColorList.Add(ColorTranslator.FromHtml("#3D9970"));
            ColorList.Add(ColorTranslator.FromHtml("#2ECC40"));
            ColorList.Add(ColorTranslator.FromHtml("#01FF70"));
            ColorList.Add(ColorTranslator.FromHtml("#FFDC00"));
            ColorList.Add(ColorTranslator.FromHtml("#FF851B"));
            ColorList.Add(ColorTranslator.FromHtml("#FF4136"));
            ColorList.Add(ColorTranslator.FromHtml("#85144b"));
            ColorList.Add(ColorTranslator.FromHtml("#F012BE"));
            ColorList.Add(ColorTranslator.FromHtml("#B10DC9"));
            ColorList.Add(ColorTranslator.FromHtml("#111111"));
            ColorList.Add(ColorTranslator.FromHtml("#AAAAAA"));
            ColorList.Add(ColorTranslator.FromHtml("#DDDDDD"));

        }

        /// <summary>
        /// The upper bound of Next is exclusive, so the index runs from 0 to Count - 1 (0 to 15
        /// here), each value equally likely.
        /// </summary>
        public static Color RandomColor => ColorList[ Rnd.Next(0, ColorList.Count)];
    }
}
