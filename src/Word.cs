/*
 * Wraps a late-bound Word automation instance that the class holds and shares across calls,
 * driving it entirely through the Com helper and reflection with named member strings.
 * getWordApplication is the single gate: every other member either creates Word on demand through
 * it or, more often, asks it without creating so it acts only when Word is already running. A
 * deferred-dispose flag lets callers request teardown that happens on the next access, and an
 * event sink is attached to each newly created instance and detached in release. The nested
 * classes group document, selection, window and WordBasic operations over that same shared
 * instance.
 */
namespace PeldeRen
{
    using Serilog;
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;
    using Microsoft.Win32;

    internal class Word
    {
        /// <summary>
        /// Set by disposeLater; the next getWordApplication call sees it and releases the current
        /// instance before doing anything else.
        /// </summary>
        public static bool m_bNeedToDispose;
        /// <summary>
        /// The one Word application object every member works on; null until created and again
        /// after release.
        /// </summary>
        private static object m_Word;
        private static object[] oFalse = new object[] { false };
        private static object[] oTrue = new object[] { false };
        /// <summary>
        /// Passed in COM argument arrays for each optional parameter to be left at Word's default.
        /// </summary>
        private static object missing = Missing.Value;
        /// <summary>
        /// Cookie from Advise, kept with connectionPoint so release can Unadvise; zero means no
        /// sink is attached.
        /// </summary>
        private static int sinkCookie;
        private static IConnectionPoint connectionPoint;
        private static ApplicationEvents2_SinkHelper sink;

        static Word()
        {
            oFalse[0] = false;
            oTrue[0] = false;
        }

        public static bool open()
        {
            return (getWordApplication() != null);
        }

        /// <summary>
        /// Returns the live Word instance, or, when create is true and none is usable, starts a new
        /// one; returns null if none exists and create is false, if Word is not registered, or if
        /// startup fails.
        /// </summary>
        private static object getWordApplication(bool create)
        {
            if (m_bNeedToDispose)
            {
                dispose();
            }
            if (m_Word != null)
            {
                // Reading Build serves only as a liveness probe: if the held instance has died,
                // the read throws and the stale reference is released so a fresh one can be made
                // below.
                try
                {
                    string str = (string)Com.getProperty(m_Word, "Build");
                    return m_Word;
                }
                catch (Exception)
                {
                    release();
                }
            }
            if (create)
            {
                try
                {
                    Type typeFromProgID = Type.GetTypeFromProgID("Word.Application");
                    if(typeFromProgID == null) return null;
                    // The event sink is hooked up only here, so only instances this class creates
                    // ever receive it.
                    m_Word = Activator.CreateInstance(typeFromProgID);
                    IConnectionPointContainer connectionPointContainer = m_Word as IConnectionPointContainer;
                    // Interface id of the connection point the sink is advised on;
                    // FindConnectionPoint looks it up on the new instance.
                    Guid riid = new Guid("000209FE-0000-0000-C000-000000000046");
                    connectionPointContainer.FindConnectionPoint(ref riid, out connectionPoint);
                    sink = new ApplicationEvents2_SinkHelper();
                    connectionPoint.Advise(sink, out sinkCookie);
                    return m_Word;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        private static object getWordApplication()
        {
            return getWordApplication(true);
        }

        /// <summary>
        /// Detaches the event sink and frees the held instance; each COM call is wrapped so a dead
        /// instance cannot stop the fields from being cleared.
        /// </summary>
        public static void release()
        {
            if ((sinkCookie != 0) && (connectionPoint != null))
            {
                try
                {
                    connectionPoint.Unadvise(sinkCookie);
                }
                catch (Exception)
                {
                }
                try
                {
                    Marshal.ReleaseComObject(connectionPoint);
                }
                catch (Exception)
                {
                }
                connectionPoint = null;
                sink = null;
                // Resetting the cookie to zero makes a second release skip this block.
                sinkCookie = 0;
            }
            if (m_Word != null)
            {
                Com.disposeObject(ref m_Word);
                m_Word = null;
            }
        }

        public static void disposeLater()
        {
            m_bNeedToDispose = true;
        }

        /// <summary>
        /// The flag is cleared before the lookup because getWordApplication calls dispose whenever
        /// the flag is set, so leaving it on would recurse.
        /// </summary>
        public static void dispose()
        {
            m_bNeedToDispose = false;
            if (getWordApplication(false) != null)
            {
                release();
            }
        }

        /// <summary>
        /// Calls Quit with all three optional arguments at their defaults, waits half a second,
        /// then frees the reference; does nothing if Word is not running.
        /// </summary>
        public static void quit()
        {
            object application = getWordApplication(false);
            if (application != null)
            {
                Com.invokeMethod(application, "Quit", new object[] { missing, missing, missing });
                Thread.Sleep(500);
                dispose();
            }
        }

        /// <summary>
        /// Selects the active printer through WordBasic FilePrintSetup; Word itself is never
        /// started here.
        /// </summary>
        public static void setPrinter(string szPrinter, bool bSetAsDefault)
        {
            Log.Information("Word: Set printer: {0}, as default: {1}", szPrinter, bSetAsDefault);
            if (getWordApplication(false) != null)
            {
                // Word takes the inverse flag: setPrinter("X") sends DoNotSetAsSysDefault = 1, so
                // the system default printer stays unchanged.
                int doNotSetAsSysDefault = bSetAsDefault ? 0 : 1;
                object[] rgValues = new object[] { szPrinter, doNotSetAsSysDefault };
                string[] rgNames = new string[] { "Printer", "DoNotSetAsSysDefault" };
                basic.invokeMember("FilePrintSetup", rgNames, rgValues);
            }
        }

        public static void setPrinter(string szPrinter)
        {
            setPrinter(szPrinter, false);
        }

        /// <summary>
        /// Prints the active document in the foreground: argument 0 is Background = false, argument
        /// 7 is Copies and argument 11 is Collate.
        /// </summary>
        public static void print(int nAmmount, bool collate = false)
        {
            Log.Information("Word: Print ammount: {0}", nAmmount);
            object application = getWordApplication(false);
            if (application != null)
            {
                Com.invokeMethod(application, "PrintOut", new object[] { false, missing, missing, missing, missing, missing, missing, nAmmount, missing, missing, missing, collate, missing, missing, missing, missing, missing, missing, missing });
                // Blocks, polling every 100 ms, until Word reports no background print jobs left.
                while (((int)Com.getProperty(m_Word, "BackgroundPrintingStatus")) > 0)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Finds a COM add-in by Description, ignoring case, and returns it once it is connected;
        /// the caller then owns the returned object. Returns null if Word cannot be started, if no
        /// add-in matches, if it does not connect within about five seconds, or if any call throws.
        /// </summary>
        public static object getAddIn(string szName)
        {
            try
            {
                // Resetting LoadBehavior first lets Word load the add-in even if it was disabled
                // earlier.
                ReEnableAddIn();
                object application = getWordApplication();
                if (application != null)
                {
                    object addIn = null;
                    object comAddIns = Com.getProperty(application, "COMAddIns");
                    if (comAddIns != null)
                    {
                        int count = (int)Com.getProperty(comAddIns, "Count");
                        // COMAddIns is indexed from 1, so the loop runs 1..Count; each
                        // non-matching item is freed before moving on.
                        for (int i = 1; i <= count; i++)
                        {
                            object item = Com.invokeMethod(comAddIns, "Item", new object[] { i });
                            if (string.Compare((string)Com.getProperty(item, "Description"), szName, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                addIn = item;
                                break;
                            }
                            Com.disposeObject(ref item);
                        }
                        if (addIn == null)
                        {
                            Com.disposeObject(ref comAddIns);
                            return null;
                        }
                        if (!((bool)Com.getProperty(addIn, "Connect")))
                        {
                            // Gives a loading add-in up to five seconds, checked every 100 ms, to
                            // report Connect = true.
                            DateTime time = DateTime.Now.Add(new TimeSpan(0, 0, 5));
                            while ((time >= DateTime.Now) && !((bool)Com.getProperty(addIn, "Connect")))
                            {
                                Thread.Sleep(100);
                            }
                        }
                        if ((bool)Com.getProperty(addIn, "Connect"))
                        {
                            Com.disposeObject(ref comAddIns);
                            return addIn;
                        }
                        Com.disposeObject(ref addIn);
                        Com.disposeObject(ref comAddIns);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message);
            }
            return null;
        }

        /// <summary>
        /// Sets the add-in's LoadBehavior registry value to 3, meaning load at startup, when it
        /// holds any other value; a missing key or value is left alone, and registry errors are
        /// ignored.
        /// </summary>
        private static void ReEnableAddIn()
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Word\Addins\PeldeRen Word Add-In", true))
                if (rk != null)
                {
                    object obj_Value = rk.GetValue("LoadBehavior");
                    if (obj_Value != null && (int)obj_Value != 3)
                    {
                        rk.SetValue("LoadBehavior", 3);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same search and five-second connect wait as getAddIn, but only reports a status and
        /// frees the add-in: 0 connected, 2 found but not connected in time, 1 COMAddIns was null,
        /// -1 if Word is unavailable, no add-in matched, or a call threw.
        /// </summary>
        public static int checkAddIn(object szName)
        {
            int result = -1;
            try
            {
                ReEnableAddIn();
                object application = getWordApplication();
                if (application != null)
                {
                    object addIn = null;
                    object comAddIns = Com.getProperty(application, "COMAddIns");
                    if (comAddIns != null)
                    {
                        int count = (int)Com.getProperty(comAddIns, "Count");
                        for (int i = 1; i <= count; i++)
                        {
                            object item = Com.invokeMethod(comAddIns, "Item", new object[] { i });
                            if (string.Compare((string)Com.getProperty(item, "Description"), (string)szName, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                addIn = item;
                                break;
                            }
                            Com.disposeObject(ref item);
                        }
                        if (addIn == null)
                        {
                            Com.disposeObject(ref comAddIns);
                            return result;
                        }
                        if (!((bool)Com.getProperty(addIn, "Connect")))
                        {
                            DateTime time = DateTime.Now.Add(new TimeSpan(0, 0, 5));
                            while ((time >= DateTime.Now) && !((bool)Com.getProperty(addIn, "Connect")))
                            {
                                Thread.Sleep(100);
                            }
                        }
                        if ((bool)Com.getProperty(addIn, "Connect"))
                        {
                            result = 0;
                        }
                        else
                        {
                            result = 2;
                        }
                        Com.disposeObject(ref addIn);
                        Com.disposeObject(ref comAddIns);
                    }
                    else
                    {
                        result = 1;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message);
            }
            return result;
        }

        /// <summary>
        /// Gateway to Word's WordBasic object, whose commands take named arguments.
        /// </summary>
        public static class basic
        {
            public static object invokeMember(string szMember, string[] rgNames, object[] rgValues)
            {
                object application = Word.getWordApplication(false);
                if (application == null)
                {
                    return null;
                }
                object wordBasic = Com.getProperty(application, "WordBasic", null);
                // rgNames supplies the parameter names for rgValues position by position, so both
                // arrays must have the same length and order.
                return wordBasic.GetType().InvokeMember(szMember, BindingFlags.InvokeMethod, null, wordBasic, rgValues, null, null, rgNames);
            }
        }

        public static class document
        {
            /// <summary>
            /// Opens a file only when Word is already running; argument 2 (ReadOnly) is false and
            /// argument 11 (Visible) is true, and the opened document is returned to the caller.
            /// </summary>
            public static object open(string szFile)
            {
                if (Word.getWordApplication(false) == null)
                {
                    return null;
                }
                object collection = Word.document.collection;
                object document = Com.invokeMethod(collection, "Open", new object[] { szFile, Word.missing, false, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, true, Word.missing, Word.missing, Word.missing, Word.missing });
                Com.disposeObject(ref collection);
                return document;
            }

            /// <summary>
            /// Reads the Documents collection, starting Word when it is not running, unlike most
            /// members here.
            /// </summary>
            public static object collection
            {
                get
                {
                    return Com.getProperty(Word.getWordApplication(), "Documents");
                }
            }

            /// <summary>
            /// Returns the number of open documents, or 0 when Count comes back null.
            /// </summary>
            public static int count
            {
                get
                {
                    object collection = Word.document.collection;
                    object documentCount = Com.getProperty(collection, "Count");
                    if (documentCount == null)
                    {
                        return 0;
                    }
                    Com.disposeObject(ref collection);
                    return (int)documentCount;
                }
            }

            /// <summary>
            /// Setting Saved to true marks the document unchanged, so Word will not prompt to save
            /// it on close.
            /// </summary>
            public static void setSaved(object document, bool bSaved)
            {
                Com.setProperty(document, "Saved", new object[] { bSaved });
            }

            /// <summary>
            /// Closes with SaveChanges, OriginalFormat and RouteDocument all left at Word's
            /// defaults.
            /// </summary>
            public static void close(object document)
            {
                Com.invokeMethod(document, "Close", new object[] { Word.missing, Word.missing, Word.missing });
            }

            /// <summary>
            /// Saves under szPath with every other SaveAs option at Word's default, so the format
            /// is not set here.
            /// </summary>
            public static void save(object document, string szPath)
            {
                Com.invokeMethod(document, "SaveAs", new object[] { szPath, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing, Word.missing });
            }

            public static void focus(object document)
            {
                Com.invokeMethod(document, "Activate", null);
            }
        }

        public static class selection
        {
            /// <summary>
            /// SetRange(0, 0) collapses the selection to the very start of the document.
            /// </summary>
            public static void moveToBegin()
            {
                object application = Word.getWordApplication(false);
                if (application != null)
                {
                    object selection = Com.getProperty(application, "Selection");
                    if (selection != null)
                    {
                        Com.invokeMethod(selection, "SetRange", new object[] { 0, 0 });
                        Com.disposeObject(ref selection);
                    }
                }
            }
        }

        public static class window
        {
            /// <summary>
            /// WindowState value 1 is Word's maximized state; nothing happens if Word is not
            /// running.
            /// </summary>
            public static void maximize()
            {
                object application = Word.getWordApplication(false);
                if (application != null)
                {
                    Com.setProperty(application, "WindowState", new object[] { 1 });
                }
            }

            /// <summary>
            /// The getter returns false when Word is not running instead of starting it; the setter
            /// likewise does nothing in that case.
            /// </summary>
            public static bool visible
            {
                get
                {
                    object application = Word.getWordApplication(false);
                    return ((application != null) && ((bool)Com.getProperty(application, "Visible", new object[1])));
                }
                set
                {
                    object application = Word.getWordApplication(false);
                    if (application != null)
                    {
                        Com.setProperty(application, "Visible", new object[] { value });
                    }
                }
            }

            /// <summary>
            /// Brings the Word application window to the front only if an instance is already
            /// running.
            /// </summary>
            public static void focus()
            {
                object application = Word.getWordApplication(false);
                if (application != null)
                {
                    Com.invokeMethod(application, "Activate", null);
                }
            }
        }
    }
}
