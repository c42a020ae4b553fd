/*
 * Holds a height and width pair and the WIA property IDs the scanner code uses, each ID built from
 * a chain of base offsets.
 */
using System.ComponentModel.Design;

namespace PeldeRen.Wia
{
    public struct PageSize
    {
        public PageSize(double height, double width)
        {
            Height = height;
            Width = width;
        }

        public double Height;
        public double Width;
    }

    class WiaProperties
    {

        public const uint WiaReservedForNewProps = 1024;
        public const uint WiaDipFirst = 2;
        public const uint WiaDpaFirst = WiaReservedForNewProps + 2;
        public const uint WiaDpcFirst = WiaReservedForNewProps + WiaDpaFirst;
        public const uint WiaDpsFirst = WiaReservedForNewProps + WiaDpcFirst;
        /// <summary>
        /// Tracing the sums: WiaDpaFirst is 1026, WiaDpcFirst 2050 and WiaDpsFirst 3074, so status
        /// is 3087 and select is 3088.
        /// </summary>
        public const uint WiaDpsDocumentHandlingStatus = WiaDpsFirst + 13;
        public const uint WiaDpsDocumentHandlingSelect = WiaDpsFirst + 14;

    }

}
