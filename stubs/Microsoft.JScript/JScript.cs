// Stand-in for the framework's Microsoft.JScript assembly, which Mono does not have: the script
// object, typeof and the Date and Array constructors that the program calls, compiled into the
// program in its place.
using System;
using System.Collections.Generic;

namespace Microsoft.JScript
{
    /// <summary>
    /// A script object: named properties, undefined (null) until set.
    /// </summary>
    public class JSObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object this[string name]
        {
            get { return _properties.TryGetValue(name, out var value) ? value : null; }
            set { _properties[name] = value; }
        }
    }

    /// <summary>
    /// A script array of the given items.
    /// </summary>
    public class ArrayObject : List<object>
    {
        public ArrayObject(IEnumerable<object> items) : base(items)
        {
        }
    }

    /// <summary>
    /// A script date: milliseconds since 1970-01-01 UTC.
    /// </summary>
    public class DateObject : JSObject
    {
        public DateObject(double time)
        {
            Time = time;
        }

        public double Time { get; }
    }

    public static class Typeof
    {
        public static string JScriptTypeof(object value)
        {
            switch (value)
            {
                case null:
                    return "undefined";
                case string _:
                case char _:
                    return "string";
                case bool _:
                    return "boolean";
                case Delegate _:
                    return "function";
                case IConvertible convertible when convertible.GetTypeCode() >= TypeCode.SByte && convertible.GetTypeCode() <= TypeCode.Decimal:
                    return "number";
                default:
                    return "object";
            }
        }
    }

    public class DateConstructor
    {
        public DateObject CreateInstance(params object[] args)
        {
            return new DateObject(System.Convert.ToDouble(args[0]));
        }
    }

    public class ArrayConstructor
    {
        /// <summary>
        /// One argument that is a .NET array gives a script array of its items; otherwise the
        /// arguments are the items.
        /// </summary>
        public ArrayObject CreateInstance(params object[] args)
        {
            if (args.Length == 1 && args[0] is Array array)
            {
                var items = new List<object>();
                foreach (var item in array)
                {
                    items.Add(item);
                }

                return new ArrayObject(items);
            }

            return new ArrayObject(args);
        }
    }

    public static class GlobalObject
    {
        public static DateConstructor Date { get; } = new DateConstructor();

        public static ArrayConstructor Array { get; } = new ArrayConstructor();
    }
}
