/*
 * Holds WIA property IDs, document-handling flag values and an error code as named constants; no
 * code here talks to a device.
 */
namespace PeldeRen
{
    internal class WIA_PROPERTIES
    {
        public const uint WIA_RESERVED_FOR_NEW_PROPS = 1024;
        public const uint WIA_DIP_FIRST = 2;
        public const uint WIA_DPA_FIRST = WIA_DIP_FIRST + 1024;
        public const uint WIA_DPC_FIRST = WIA_DPA_FIRST + 1024;
        /*
         * Scanner only device properties (DPS)
        */
        public const uint WIA_DPS_FIRST = WIA_DPC_FIRST + 1024;
        /// <summary>
        /// Each group starts 1024 above the previous one, beginning at 2, so WIA_DPS_FIRST is 3074,
        /// the status ID 3087 and the select ID 3088.
        /// </summary>
        public const uint WIA_DPS_DOCUMENT_HANDLING_STATUS = WIA_DPS_FIRST + 13;
        public const uint WIA_DPS_DOCUMENT_HANDLING_SELECT = WIA_DPS_FIRST + 14;
    }

    /*
     * WIA_DPS_DOCUMENT_HANDLING_SELECT flags
    */
    internal class WIA_DPS_DOCUMENT_HANDLING_SELECT
    {
        public const uint FEEDER = 0x00000001;
        public const uint FLATBED = 0x00000002;
    }

    /*
     * WIA_DPS_DOCUMENT_HANDLING_STATUS flags
    */
    internal class WIA_DPS_DOCUMENT_HANDLING_STATUS
    {
        public const uint FEED_READY = 0x00000001;
    }

    /*
     * WIA Errors
    */
    internal class WIA_ERRORS
    {
        public const uint BASE_VAL_WIA_ERROR = 0x80210000;
        /// <summary>
        /// Evaluates to 0x80210003.
        /// </summary>
        public const uint WIA_ERROR_PAPER_EMPTY = BASE_VAL_WIA_ERROR + 3;
    }
}
