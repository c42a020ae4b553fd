/*
 * Wraps a script object reached through COM late binding and reads its properties by name with
 * reflection. Every typed getter goes through getProperty, which turns a DBNull result or a
 * COMException into null; each getter then maps null to its own fallback (null, zero, false, a
 * caller default or an empty list) and converts any other value.
 */
using System;

namespace PeldeRen
{
    public class JScript
    {
        /// <summary>
        /// The wrapped object, set once in the constructor; it may be DBNull, which getType reports
        /// as "null".
        /// </summary>
        private object m_js;

        public JScript(object jsobject)
        {
            this.m_js = jsobject;
        }

        /// <summary>
        /// Calls the named property getter through InvokeMember with GetProperty, passing param as
        /// its arguments. Only COMException is caught and logged to the console; any other
        /// exception from the call reaches the caller.
        /// </summary>
        public object getProperty(string szProperty, object[] param)
        {
            try
            {
                object o = m_js.GetType().InvokeMember(szProperty,
                    System.Reflection.BindingFlags.GetProperty, null, m_js, param);

                if (o == System.DBNull.Value)
                {
                    return null;
                }
                else
                {
                    return o;
                }
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                Console.WriteLine(string.Format("Property '{0}', exception: {1}", szProperty, e.Message));
                return null;
            }
        }

        public object getProperty(string szProperty)
        {
            return getProperty(szProperty, new object[] { });
        }

        public string getPropertyString(string szProperty, object[] param)
        {
            // A non-null value that is not a string makes this cast throw InvalidCastException; no
            // conversion is tried.
            Object o = getProperty(szProperty, param);
            if (o != null)
            {
                return (string)o;
            }
            return null;
        }

        public string getPropertyString(string szProperty)
        {
            return getPropertyString(szProperty, new object[] { });
        }

        public string getPropertyStringDefault(string szProperty, object[] param, string szDefault)
        {
            Object o = getProperty(szProperty, param);
            if (o != null)
            {
                return (string)o;
            }
            return szDefault;
        }

        public string getPropertyStringDefault(string szProperty, string szDefault)
        {
            return getPropertyStringDefault(szProperty, new object[] { }, szDefault);
        }

        public decimal getPropertyDecimal(string szProperty, object[] param)
        {
            Object o = getProperty(szProperty, param);
            if (o != null)
            {
                // Convert accepts numbers and numeric text in the current culture, so 3 and "3.5"
                // both convert; non-numeric text throws.
                return System.Convert.ToDecimal(o);
            }
            return decimal.Zero;
        }

        public decimal getPropertyDecimal(string szProperty)
        {
            return getPropertyDecimal(szProperty, new object[] { });
        }

        public int getPropertyInt(string szProperty, object[] param)
        {
            Object o = getProperty(szProperty, param);
            if (o != null)
            {
                // Convert rounds fractions half to even, so 2.5 gives 2 and 3.5 gives 4; a value
                // outside the int range throws OverflowException.
                return System.Convert.ToInt32(o);
            }
            return 0;
        }

        public int getPropertyInt(string szProperty)
        {
            return getPropertyInt(szProperty, new object[] { });
        }

        public int getPropertyIntDefault(string szProperty, object[] param, int nDefault)
        {
            Object o = getProperty(szProperty, param);
            if (o != null)
            {
                return System.Convert.ToInt32(o);
            }
            return nDefault;
        }

        public int getPropertyIntDefault(string szProperty, int nDefault)
        {
            return getPropertyIntDefault(szProperty, new object[] { }, nDefault);
        }

        public bool getPropertyBoolean(string szProperty, object[] param)
        {
            Object o = getProperty(szProperty, param);
            // Null, including a failed read, is false; a non-null value that is not a boxed bool
            // makes the unboxing throw.
            return (o != null && (bool)o);
        }

        public bool getPropertyBoolean(string szProperty)
        {
            return getPropertyBoolean(szProperty, new object[] { });
        }

        public System.Collections.ArrayList getPropertyStringArray(string szProperty, object[] param)
        {
            System.Collections.ArrayList a = new System.Collections.ArrayList();
            Object o = getProperty(szProperty, param);
            if (o != null)
            {
                JScript jobj = new JScript(o); // child object
                // The length is read once before the loop because each splice call below shortens
                // the array; for a length of 3 the loop runs three times and leaves the array
                // empty.
                int nLength = jobj.getPropertyInt("length");
                for (int i = 0; i < nLength; i++)
                {
                    // splice(0, 1) removes the first element on each pass, and whatever it returns
                    // is added to the list as is, in the array's order.
                    Object s =
                        jobj.getProperty("splice", new object[] { 0, 1 });
                    a.Add(s);
                }
            }
            return a;

        }

        public System.Collections.ArrayList getPropertyStringArray(string szProperty)
        {
            return getPropertyStringArray(szProperty, new object[] { });
        }

        public string getType()
        {
            // DBNull is checked first; any other value is classified by the JScript typeof
            // operator, so the result uses its names such as string, number or object.
            if (m_js == System.DBNull.Value)
            {
                return "null";
            }
            string s = Microsoft.JScript.Typeof.JScriptTypeof(m_js);
            if (s != "object")
            {
                return s;
            }
            else
            {
                return "object";
            }
        }

        public string getString()
        {
            string type = getType();
            if (type == "string")
            {
                return (string)m_js;
            }
            return "unknown";
        }

        public static object createDate(DateTime dt)
        {
            DateTime javaScriptDateStartingPoint = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // The time is moved to UTC and measured in ticks from the epoch built above, then
            // passed as milliseconds; one second past the epoch in UTC gives 1000.
            TimeSpan dtAsTicksRelativeToJsStartingPoint = new TimeSpan(dt.ToUniversalTime().Ticks - javaScriptDateStartingPoint.Ticks);
            return Microsoft.JScript.GlobalObject.Date.CreateInstance(dtAsTicksRelativeToJsStartingPoint.TotalMilliseconds);

        }
    }
}
