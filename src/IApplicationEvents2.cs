/*
 * Declares an existing COM event interface so managed code can receive its calls. Each method is
 * bound to an event by its dispatch ID rather than by its declaration order. Document, window and
 * selection arguments arrive as untyped interface pointers. Several events also pass flags by
 * reference.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PeldeRen
{
    /// <summary>
    /// ComImport together with Guid makes the runtime treat this as the COM interface with that
    /// IID, so the GUID must match the one the event source uses.
    /// </summary>
    [ComImport]

    [Guid("000209FE-0000-0000-C000-000000000046")]
    [TypeLibType(4304)]
    public interface IApplicationEvents2
    {
        /// <summary>
        /// Members have no managed bodies, and calls go through COM by DispId; no member here uses
        /// DispId 5.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        [TypeLibFunc(65)]
        void Startup();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void Quit();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void DocumentChange();

        /// <summary>
        /// Doc, Wn and Sel come in typed as object, so a handler must cast them or late-bind them
        /// before use.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void DocumentOpen([In][MarshalAs(UnmanagedType.Interface)] object Doc);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        void DocumentBeforeClose([In][MarshalAs(UnmanagedType.Interface)] object Doc, [In] ref bool Cancel);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        void DocumentBeforePrint([In][MarshalAs(UnmanagedType.Interface)] object Doc, [In] ref bool Cancel);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        void DocumentBeforeSave([In][MarshalAs(UnmanagedType.Interface)] object Doc, [In] ref bool SaveAsUI, [In] ref bool Cancel);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        void NewDocument([In][MarshalAs(UnmanagedType.Interface)] object Doc);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        void WindowActivate([In][MarshalAs(UnmanagedType.Interface)] object Doc, [In][MarshalAs(UnmanagedType.Interface)] object Wn);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        void WindowDeactivate([In][MarshalAs(UnmanagedType.Interface)] object Doc, [In][MarshalAs(UnmanagedType.Interface)] object Wn);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        void WindowSelectionChange([In][MarshalAs(UnmanagedType.Interface)] object Sel);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        void WindowBeforeRightClick([In][MarshalAs(UnmanagedType.Interface)] object Sel, [In] ref bool Cancel);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        void WindowBeforeDoubleClick([In][MarshalAs(UnmanagedType.Interface)] object Sel, [In] ref bool Cancel);
    }
}
