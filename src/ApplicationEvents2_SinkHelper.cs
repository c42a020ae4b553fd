/*
 * Implements the IApplicationEvents2 event sink by writing each event's name to the trace output,
 * with Quit also calling Word.disposeLater. None of the handlers assigns its ref Cancel or
 * SaveAsUI parameters, so the caller's values come back unchanged and no action is ever cancelled.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PeldeRen
{
    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM callers reach this
    /// object only through the interfaces it implements, here IApplicationEvents2.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class ApplicationEvents2_SinkHelper : IApplicationEvents2
    {
        public void Startup()
        {
            Trace.WriteLine(@"Startup() called.");
        }

        public void Quit()
        {
            Trace.WriteLine(@"Quit() called.");

            // Quit is the only event whose handler does anything besides tracing; it passes
            // cleanup to Word.disposeLater.
            Word.disposeLater();
        }

        public void DocumentChange()
        {
            Trace.WriteLine(@"DocumentChange() called.");
        }

        public void DocumentOpen(object Doc)
        {
            Trace.WriteLine(@"DocumentOpen() called.");
        }

        public void DocumentBeforeClose(object Doc, ref bool Cancel)
        {
            // Cancel is left as passed in, so this handler never blocks the close; setting it to
            // true here would be the way to block it.
            Trace.WriteLine(@"DocumentBeforeClose() called.");
        }

        public void DocumentBeforePrint(object Doc, ref bool Cancel)
        {
            Trace.WriteLine(@"DocumentBeforePrint() called.");
        }

        public void DocumentBeforeSave(object Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            Trace.WriteLine(@"DocumentBeforeSave() called.");
        }

        public void NewDocument(object Doc)
        {
            Trace.WriteLine(@"NewDocument() called.");
        }

        public void WindowActivate(object Doc, object Wn)
        {
            Trace.WriteLine(@"WindowActivate() called.");
        }

        public void WindowDeactivate(object Doc, object Wn)
        {
            Trace.WriteLine(@"WindowDeactivate() called.");
        }

        public void WindowSelectionChange(object Sel)
        {
            Trace.WriteLine(@"WindowSelectionChange() called.");
        }

        public void WindowBeforeRightClick(object Sel, ref bool Cancel)
        {
            Trace.WriteLine(@"WindowBeforeRightClick() called.");
        }

        public void WindowBeforeDoubleClick(object Sel, ref bool Cancel)
        {
            Trace.WriteLine(@"WindowBeforeDoubleClick() called.");
        }
    }
}
