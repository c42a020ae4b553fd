/*
 * Declares a local, type-equivalent copy of a device-selection dialog COM interface and a
 * device-type enum. TypeIdentifier lets these embedded types match the same COM types defined
 * elsewhere.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WIA
{
    [ComImport]

    [Guid("B4760F13-D9F3-4DF8-94B5-D225F86EE9A1")]
    [TypeIdentifier]
    public interface ICommonDialog
    {
        /// <summary>
        /// The defaults let callers omit all three arguments, which requests an unspecified device
        /// type with both flags false.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Device ShowSelectDevice(
            [In] WiaDeviceType DeviceType = WiaDeviceType.UnspecifiedDeviceType,
            [In] bool AlwaysSelectDevice = false,
            [In] bool CancelError = false);
    }

    [Guid("E1FCB780-C848-4076-9637-7609156F47A2")]
    [TypeIdentifier("94a0e92d-43c0-494e-ac29-fd45948a5221", "WIA.WiaDeviceType")]
    public enum WiaDeviceType
    {
        UnspecifiedDeviceType = 0,
        ScannerDeviceType = 1,
        CameraDeviceType = 2,
        VideoDeviceType = 3,
    }
}
