/*
 * Names four HRESULT error codes; the uint base holds these values, which exceed int's range.
 */
using WIA;

namespace PeldeRen
{
    public enum WiaScannerError : uint
    {
        LibraryNotInstalled = 0x80040154,
        OutputFileExists = 0x80070050,
        ScannerNotAvailable = 0x80210015,
        OperationCancelled = 0x80210064,
    }
}
