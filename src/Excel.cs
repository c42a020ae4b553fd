namespace PeldeRen
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Late-bound access to one shared Excel.Application object, as Word does for Word. Members
    /// other than open act only on an instance already held. Failures of the calls that the
    /// printing code guards (setPrinter, print) are thrown, the others are ignored as in Com.
    /// </summary>
    internal class Excel
    {
        private static object m_Excel;
        private static object missing = Missing.Value;

        public static bool open()
        {
            return (getExcelApplication(true) != null);
        }

        /// <summary>
        /// Returns the cached instance while it still answers, otherwise drops it and, when create
        /// is true, starts a new one.
        /// </summary>
        private static object getExcelApplication(bool create)
        {
            if (m_Excel != null && !(Com.getProperty(m_Excel, "Version") is Exception))
            {
                return m_Excel;
            }

            m_Excel = null;
            if (!create)
            {
                return null;
            }

            try
            {
                Type typeFromProgID = Type.GetTypeFromProgID("Excel.Application");
                if (typeFromProgID == null) return null;
                m_Excel = Activator.CreateInstance(typeFromProgID);
                return m_Excel;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void check(object result)
        {
            if (result is Exception exception)
            {
                throw exception;
            }
        }

        public static void setPrinter(string szPrinter)
        {
            object application = getExcelApplication(false);
            if (application != null)
            {
                check(Com.setProperty(application, "ActivePrinter", szPrinter));
            }
        }

        /// <summary>
        /// Prints the active workbook; PrintOut takes From, To and then Copies.
        /// </summary>
        public static void print(int nCopies)
        {
            object application = getExcelApplication(false);
            if (application != null)
            {
                check(Com.invokeMethod(Com.getProperty(application, "ActiveWorkbook"), "PrintOut", missing, missing, nCopies));
            }
        }

        public static void quit()
        {
            object application = getExcelApplication(false);
            if (application != null)
            {
                Com.invokeMethod(application, "Quit");
                Com.disposeObject(ref m_Excel);
                m_Excel = null;
            }
        }

        public static class document
        {
            /// <summary>
            /// Returns the opened workbook, or null when no instance is held or the file could not
            /// be opened.
            /// </summary>
            public static object open(string szFile)
            {
                object application = getExcelApplication(false);
                if (application == null)
                {
                    return null;
                }

                object book = Com.invokeMethod(Com.getProperty(application, "Workbooks"), "Open", szFile);
                return book is Exception ? null : book;
            }

            public static int count
            {
                get
                {
                    object application = getExcelApplication(false);
                    return application == null ? 0 : (int)Com.getProperty(Com.getProperty(application, "Workbooks"), "Count");
                }
            }

            public static void setSaved(object book, bool bSaved)
            {
                check(Com.setProperty(book, "Saved", bSaved));
            }

            /// <summary>
            /// Closes without saving: SaveChanges is false.
            /// </summary>
            public static void close(object book)
            {
                Com.invokeMethod(book, "Close", false);
            }
        }
    }
}
