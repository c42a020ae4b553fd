// Stand-in for the PdfiumViewer library, which no package registry here serves: loading a PDF
// and printing its pages, through the native PDFium library that NuGet's bblanchon.PDFium.Linux
// ships (put beside the program by the build).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    public enum PdfPrintMode
    {
        AdjustForMargin,
    }

    public class PdfDocument : IDisposable
    {
        private static readonly object Lock = new object();
        private static bool _initialized;
        private IntPtr _document;

        private PdfDocument(IntPtr document)
        {
            _document = document;
        }

        public int PageCount => NativeMethods.FPDF_GetPageCount(_document);

        public static PdfDocument Load(string path)
        {
            lock (Lock)
            {
                if (!_initialized)
                {
                    NativeMethods.FPDF_InitLibrary();
                    _initialized = true;
                }
            }

            var document = NativeMethods.FPDF_LoadDocument(path, null);
            if (document == IntPtr.Zero)
            {
                // A file that PDFium cannot open throws IOException here, with PDFium's error
                // number in the message, whereas PdfiumViewer throws its own PdfException.
                throw new IOException($"'{path}' is not a PDF that can be read (PDFium error {NativeMethods.FPDF_GetLastError()})");
            }

            return new PdfDocument(document);
        }

        /// <summary>
        /// A print document that draws each page, as large as fits with its aspect kept, into the
        /// margins of the printer's page.
        /// </summary>
        public PrintDocument CreatePrintDocument(PdfPrintMode mode)
        {
            var printDocument = new PrintDocument();
            var page = 0;
            printDocument.BeginPrint += (sender, e) => page = 0;
            printDocument.PrintPage += (sender, e) =>
            {
                DrawPage(page++, e.Graphics, e.MarginBounds);
                e.HasMorePages = page < PageCount;
            };
            return printDocument;
        }

        private void DrawPage(int index, Graphics graphics, Rectangle bounds)
        {
            var page = NativeMethods.FPDF_LoadPage(_document, index);
            try
            {
                var width = NativeMethods.FPDF_GetPageWidth(page);
                var height = NativeMethods.FPDF_GetPageHeight(page);
                var scale = Math.Min(bounds.Width / width, bounds.Height / height);
                var target = new Rectangle(bounds.X, bounds.Y, (int)(width * scale), (int)(height * scale));

                // Rendered at 200 dots per inch of the page (page sizes are in points, 1/72 inch).
                var pixelWidth = (int)(width * 200 / 72);
                var pixelHeight = (int)(height * 200 / 72);
                using (var bitmap = new Bitmap(pixelWidth, pixelHeight, PixelFormat.Format32bppArgb))
                {
                    var data = bitmap.LockBits(new Rectangle(0, 0, pixelWidth, pixelHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                    var pdfBitmap = NativeMethods.FPDFBitmap_CreateEx(pixelWidth, pixelHeight, NativeMethods.FPDFBitmap_BGRA, data.Scan0, data.Stride);
                    NativeMethods.FPDFBitmap_FillRect(pdfBitmap, 0, 0, pixelWidth, pixelHeight, 0xFFFFFFFF);
                    NativeMethods.FPDF_RenderPageBitmap(pdfBitmap, page, 0, 0, pixelWidth, pixelHeight, 0, NativeMethods.FPDF_PRINTING);
                    NativeMethods.FPDFBitmap_Destroy(pdfBitmap);
                    bitmap.UnlockBits(data);
                    graphics.DrawImage(bitmap, target);
                }
            }
            finally
            {
                NativeMethods.FPDF_ClosePage(page);
            }
        }

        public void Dispose()
        {
            if (_document != IntPtr.Zero)
            {
                NativeMethods.FPDF_CloseDocument(_document);
                _document = IntPtr.Zero;
            }
        }

        private static class NativeMethods
        {
            public const int FPDFBitmap_BGRA = 4;
            public const int FPDF_PRINTING = 0x800;

            [DllImport("pdfium")]
            public static extern void FPDF_InitLibrary();

            [DllImport("pdfium", CharSet = CharSet.Ansi)]
            public static extern IntPtr FPDF_LoadDocument(string path, string password);

            [DllImport("pdfium")]
            public static extern uint FPDF_GetLastError();

            [DllImport("pdfium")]
            public static extern int FPDF_GetPageCount(IntPtr document);

            [DllImport("pdfium")]
            public static extern IntPtr FPDF_LoadPage(IntPtr document, int index);

            [DllImport("pdfium")]
            public static extern double FPDF_GetPageWidth(IntPtr page);

            [DllImport("pdfium")]
            public static extern double FPDF_GetPageHeight(IntPtr page);

            [DllImport("pdfium")]
            public static extern void FPDF_ClosePage(IntPtr page);

            [DllImport("pdfium")]
            public static extern void FPDF_CloseDocument(IntPtr document);

            [DllImport("pdfium")]
            public static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr buffer, int stride);

            [DllImport("pdfium")]
            public static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);

            [DllImport("pdfium")]
            public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);

            [DllImport("pdfium")]
            public static extern void FPDFBitmap_Destroy(IntPtr bitmap);
        }
    }
}
