using System.Collections.Generic;
using System.Linq;

namespace PeldeRen.Wia
{
    /// <summary>
    /// The scanning entry of the page API, joined to WiaScanner: the device is chosen through
    /// WIA, the source given here is used, and the paths of the scanned JPEG files come back in
    /// scan order. WiaScanner scans the device's whole bed, the A4 extent it works with, and
    /// shows the item dialog only when asked.
    /// </summary>
    public class WiaWrapper
    {
        public static readonly PageSize A4 = new PageSize(11.65, 8.25);

        public List<string> Scan(PageSize pageSize, bool showItemDialog, int dpi, bool useAdf, bool duplex)
        {
            return WiaScanner.Scan(dpi, dpi, useAdf, showItemDialog).Cast<string>().ToList();
        }
    }
}
