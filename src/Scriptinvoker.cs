/*
 * A COM-visible bridge between the hosting forms and script running in a Browser page. Script can
 * call openWindow to open another FormBrowser and gets back that window's External object. The
 * host calls fireEvent to run a page function named m_szHandler plus the event name. The overloads
 * that call m_Event.init reset the shared event state first, and the page can read that state
 * through the Event property as a JScript object. If Browser is unset, fireEvent fails inside its
 * try block and returns null.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.JScript;
using System;

namespace PeldeRen
{
    [ComVisible(true)]
    public class ScriptInvoker
    {
        private Browser m_Browser;
        private Form m_Form;

        public Browser Browser
        {
            set
            {
                m_Browser = value;
            }
            get
            {
                return m_Browser;
            }
        }

        public Form Parent
        {
            get {
                return m_Form;
            }
            set {
                m_Form = value;
            }
        }

        public object openWindow(object parameters)
        {
            // Every setting is read from the script object passed in; url names the page, and data
            // is handed to the new window unchanged.
            var jsParameters = new JScript(parameters);
            // --- Params ---
            string url = jsParameters.getPropertyString("url");

            // The window opens maximized. The size and position values below are applied only when
            // greater than 0, so a missing or 0 value keeps the form's own default.
            var window = new FormBrowser(url) {WindowState = FormWindowState.Maximized};

            window.Data = jsParameters.getProperty("data");

            int width = jsParameters.getPropertyIntDefault("width", 0);
            if (width > 0) window.Width = width;

            int height = jsParameters.getPropertyIntDefault("height", 0);
            if (height > 0) window.Height = height;

            int top = jsParameters.getPropertyIntDefault("top", 0);
            if (top > 0) window.Top = top;

            int left = jsParameters.getPropertyIntDefault("left", 0);
            if (left > 0) window.Left = left;

            window.Show();
            window.Focus();
            // Returns the new window's External object so that the calling script can talk to it.
            return window.External;

        }

        /// <summary>
        /// The prefix of every page function that fireEvent calls: for example, event "Click" runs
        /// the page's Framework_Click.
        /// </summary>
        public string m_szHandler = "Framework_";

        /// <summary>
        /// The mutable state of the one event currently being fired; init clears it and the Event
        /// getter reads it.
        /// </summary>
        public class Framework_event
        {
            public int keyCode;
            public bool shiftKey;
            public bool controlKey;
            public bool altKey;
            private string m_szName = "";
            public string name
            {
                get 
                {
                    return m_szName;
                }
            }

            private List<EventExtention> m_EventExtention;

            public Framework_event()
            {
                m_EventExtention = new List<EventExtention>();
            }

            /// <summary>
            /// Copies each extra name/value pair onto the script object in insertion order. A later
            /// pair with the same name overwrites an earlier one. Because the Event getter calls
            /// this last, a pair can also replace name, keyCode or the key flags.
            /// </summary>
            public void extent(ref JSObject jsObject)
            {
                for (int i = 0; i < m_EventExtention.Count; i++)
                {
                    jsObject[m_EventExtention[i].name] = m_EventExtention[i].value;
                }
                
            }

            public void init(string szEvent)
            {
                m_EventExtention.Clear();
                // A leading "on" is stripped: "onKeyDown" becomes the name "KeyDown", while
                // "KeyDown" is kept as it is.
                if (szEvent.Substring(0,2) == "on")
                {
                    m_szName = szEvent.Substring(2);
                }
                else
                {
                    m_szName = szEvent;
                }
                keyCode = 0;
                shiftKey = false;
                controlKey = false;
                altKey = false;
            }
            public void addEventExention(string szName, object oValue)
            {
                EventExtention eventExtention = new EventExtention(szName, oValue);
                m_EventExtention.Add(eventExtention);
            }
            private class EventExtention
            {
                public string name;
                public object value;

                public EventExtention(string name, object value)
                {
                    this.name = name;
                    this.value = value;
                }
            }
        }

        public Framework_event m_Event = new Framework_event();

        public object Event
        {
            get
            {
                // A new script object is built on each read, so changes made to it by script don't
                // reach m_Event.
                JSObject jsObject = new JSObject();
                jsObject["name"] = m_Event.name;
                jsObject["keyCode"] = m_Event.keyCode;
                jsObject["shiftKey"] = m_Event.shiftKey;
                jsObject["ctrlKey"] = m_Event.controlKey;
                jsObject["altKey"] = m_Event.altKey;
                m_Event.extent(ref jsObject);
                return jsObject;
            }
        }

        /// <summary>
        /// Calls the page function named m_szHandler plus szEvent and returns its result. Any
        /// exception or a missing document gives null.
        /// </summary>
        public object fireEvent(string szEvent, object [] parameters, bool bEventSet)
        {
            try
            {
                if (Browser.webBrowser.Document != null)
                {
                    return Browser.webBrowser.Document.InvokeScript(m_szHandler + szEvent, parameters);
                }
                
            }
            catch(Exception)
            {
            }
            return null;
        }

        public object fireEvent(string szEvent, object [] parameters)
        {
            // Null becomes an empty array, so the page function gets no arguments.
            if (parameters == null)
            {
                parameters = new object[0];
            }
            // Resets the shared event before the call, so stale key flags and extensions from an
            // earlier event are not seen by the page.
            m_Event.init(szEvent);
            return fireEvent(szEvent, parameters, true);
        }

        public object fireEvent(string szEvent)
        {
            return fireEvent(szEvent, null);
        }

        /// <summary>
        /// Unlike the other overloads, this one skips m_Event.init, so the page still sees the
        /// previous event state; null is passed as the parameters.
        /// </summary>
        public object fireEvent(string szEvent, bool bEventSet)
        {
            return fireEvent(szEvent, null, bEventSet);
        }
    }
}
