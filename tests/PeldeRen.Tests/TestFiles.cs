using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PeldeRen.Tests
{
    public static class TestFiles
    {
        public static string Folder
        {
            get
            {
                // Created on every read so callers can write into it at once.
                var folder = Path.Combine(Path.GetTempPath(), "PeldeRen.Tests");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string NewPath(string extension)
        {
            // "N" gives 32 hex digits without dashes. With "" the result is a bare name, which
            // callers use as a folder.
            return Path.Combine(Folder, Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>
        /// A PDF of that many empty A4 pages.
        /// </summary>
        public static byte[] Pdf(int pages)
        {
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{string.Join(" ", Enumerable.Range(3, pages).Select(i => i + " 0 R"))}] /Count {pages} >>",
            };
            // 595 x 842 points is A4.
            objects.AddRange(Enumerable.Repeat("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] >>", pages));
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                // Recorded before the append, so it is the offset of "n 0 obj". The text is ASCII,
                // so the character count equals the byte offset.
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj {objects[i]} endobj\n");
            }

            var xref = pdf.Length;
            // Entry 0 is the free-list head with generation 65535; it is why Size is objects + 1.
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                // Every xref entry must be 20 bytes: a 10-digit offset, a 5-digit generation, "n",
                // and " \n".
                pdf.Append($"{offset:D10} 00000 n \n");
            }

            pdf.Append($"trailer << /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        public static int PageCount(byte[] pdf)
        {
            // [^s] leaves out /Pages. A /Page at the very end of the text, with no character after
            // it, is not counted.
            return Regex.Matches(Encoding.ASCII.GetString(pdf), @"/Type\s*/Page[^s]").Count;
        }

        public static string Image(int width, int height, ImageFormat format)
        {
            var path = NewPath("." + format.ToString().ToLowerInvariant());
            using (var bitmap = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.SteelBlue);
                    // The orange quarter keeps the image from being a single colour.
                    graphics.FillRectangle(Brushes.Orange, 0, 0, width / 2, height / 2);
                }

                bitmap.Save(path, format);
            }

            return path;
        }
    }
}
