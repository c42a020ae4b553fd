/*
 * Checks what the page side sees: the event object a key press produces, and how GetRegistryValue
 * returns a multi-string registry value.
 */
using System.Windows.Forms;
using Microsoft.JScript;
using Microsoft.Win32;
using Xunit;

namespace PeldeRen.Tests
{
    /// <summary>
    /// The legacy scripting object and the script values of the Microsoft.JScript stand-in.
    /// </summary>
    public class ScriptTests
    {
        [Fact]
        public void TheEventOfAKeyPressCarriesTheKeyAndItsModifiers()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                Ui.Press(main.controlWebbrowser.webBrowser, Keys.F7 | Keys.Shift);
                // After the press, BrowserScriptInvoker.Event holds the event last passed to the
                // page, readable by field name.
                var keyEvent = (JSObject)main.BrowserScriptInvoker.Event;
                Assert.Equal("beforeKeyPressed", keyEvent["name"]);
                // keyCode holds the key alone, F7, while Shift is reported separately in shiftKey.
                Assert.Equal((int)Keys.F7, keyEvent["keyCode"]);
                Assert.Equal(true, keyEvent["shiftKey"]);
                Assert.Equal(false, keyEvent["ctrlKey"]);
                Assert.Equal(false, keyEvent["altKey"]);
            });
        }

        [Fact]
        public void GetRegistryValueGivesTheStringsOfAMultiStringValue()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                // Writing a string array makes a multi-string value; the call names it by a path
                // starting with HKCU, ending in the value name, and returns its strings as a JSON
                // array.
                Registry.CurrentUser.CreateSubKey(@"Software\PeldeRenTest").SetValue("Lijst", new[] { "een", "twee" });
                Assert.Equal("[\"een\",\"twee\"]", App.Execute(main, "GetRegistryValue", new { Key = @"HKCU\Software\PeldeRenTest\Lijst" }));
            });
        }
    }
}
