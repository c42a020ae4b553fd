/*
 * Wraps late-bound reflection calls on COM objects (reading and setting properties, invoking
 * methods, releasing the object) so that a failure comes back as the caught Exception instead of
 * being thrown. Callers must test whether the result is an Exception before using it as a value.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PeldeRen
{
    /// <summary>
    /// A set of COM interface methods
    /// </summary>
    static class Com
    {
        /// <summary>
        /// Uses the same GetProperty lookup as getProperty, so both give the same result for the
        /// same name and arguments.
        /// </summary>
        public static object getDefaultProperty(object ComObject, string szProperty, params object[] parameters)
        {
            try
            {
                return ComObject.GetType().InvokeMember(szProperty,
                        BindingFlags.GetProperty, null,
                        ComObject, parameters);
            }
            catch (Exception ex)
            {
                // A null ComObject also lands here, because GetType throws before InvokeMember
                // runs.
                return ex;
            }
        }
        public static object getProperty(object ComObject, string szProperty, params object[] parameters)
        {
            try
            {
                return ComObject.GetType().InvokeMember(szProperty,
                        BindingFlags.GetProperty, null,
                        ComObject, parameters);
            }
            catch (Exception ex)
            {
                return ex;
            }
        }
        public static object getProperty(object ComObject, string szProperty)
        {
            // Null arguments read a property that takes no index parameters.
            return getProperty(ComObject, szProperty, null);
        }
        public static object setProperty(object ComObject, string szProperty, params object[] parameters)
        {
            try
            {
                // The value to assign is passed inside parameters, after any index arguments.
                return ComObject.GetType().InvokeMember(szProperty,
                        BindingFlags.SetProperty, null,
                        ComObject, parameters);
            }
            catch (Exception ex)
            {
                return ex;
            }
        }
        public static object invokeMethod(object ComObject, string szMethod, params object[] parameters)
        {
            try
            {
                return ComObject.GetType().InvokeMember(szMethod,
                        BindingFlags.InvokeMethod, null,
                        ComObject, parameters);
            }
            catch (Exception ex)
            {
                return ex;
            }
        }
        public static object invokeMethod(object ComObject, string szMethod)
        {
            return invokeMethod(ComObject, szMethod, null);
        }
        public static object disposeObject(ref object ComObject)
        {
            try
            {
                // Releases this runtime wrapper's reference to the COM object.
                Marshal.ReleaseComObject(ComObject);
            }
            catch (Exception ex)
            {
                return ex;
            }
            // The caller's variable is cleared only when the release succeeded, because a failed
            // release returns early.
            ComObject = null;
            return null;
        }
    }
}
