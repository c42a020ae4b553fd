/*
 * Tests the program's InfoBox question dialogs. Answer registers a handler that sets the dialog's
 * one checkbox and clicks a button by its text. One test shows that an answer given with the box
 * checked comes back without asking until Ctrl forces the question again. The other shows that
 * declining the quit question stops the quit and is remembered.
 */
using System.Linq;
using System.Windows.Forms;
using InfoBox;
using Xunit;

namespace PeldeRen.Tests
{
    public class MessageBoxTests
    {
        /// <summary>
        /// The main window with a page that answers "confirm" to quitApplication while asked to.
        /// </summary>
        private class ConfirmingMain : FormMain
        {
            /// <summary>
            /// Starts true so the quit question gets asked; it is cleared before closing so that
            /// App.Close can quit without it.
            /// </summary>
            public bool Confirm = true;

            public ConfirmingMain() : base(new string[0])
            {
            }

            public override string FireEvent(string name, object value)
            {
                // Answers quitApplication with the JSON string "confirm"; every other event, and
                // quitApplication once Confirm is false, goes to the base handler.
                return Confirm && name == "quitApplication" ? "\"confirm\"" : base.FireEvent(name, value);
            }
        }

        /// <summary>
        /// The form is recognized by its type name and not by its type.
        /// </summary>
        private static bool IsInformationBox(Form form) => form.GetType().Name == "InformationBoxForm";

        private static void Answer(string button, bool check)
        {
            Ui.WhenShown(IsInformationBox, box =>
            {
                Ui.Find<CheckBox>(box).Single().Checked = check;
                Ui.Click(box, button);
            });
        }

        [Fact]
        public void AnAnswerWithDoNotShowAgainIsGivenAgainUntilUnchecked()
        {
            App.WithMain(new TestServer(), (main, server) =>
            {
                // The title carries a new Guid on each run, so the question differs from any asked
                // in an earlier run.
                var question = new { Text = "Opslaan?", Title = "Vraag " + System.Guid.NewGuid(), Buttons = "YesNo", Icon = "Question" };
                var yes = ((int)InformationBoxResult.Yes).ToString();
                var no = ((int)InformationBoxResult.No).ToString();
                try
                {
                    Answer("Ja", true);
                    Assert.Equal(yes, App.Execute(main, "MessageBox", question));
                    // No handler is registered for this call: it returns Yes only because the
                    // first answer was given with the box checked.
                    Assert.Equal(yes, App.Execute(main, "MessageBox", question));

                    // Ctrl asks anyway; unchecked, the answer is forgotten.
                    Ui.Hold(Keys.ControlKey);
                    Answer("Nee", false);
                    Assert.Equal(no, App.Execute(main, "MessageBox", question));
                    Ui.Hold(Keys.ControlKey, false);
                    // With Ctrl released the box shows again, since the answer given under Ctrl
                    // was unchecked and so replaced the stored one.
                    Answer("Nee", false);
                    Assert.Equal(no, App.Execute(main, "MessageBox", question));
                }
                finally
                {
                    // Released in finally as well, so that a failed assert does not leave Ctrl
                    // held for later tests.
                    Ui.Hold(Keys.ControlKey, false);
                }
            });
        }

        [Fact]
        public void TheQuitQuestionAnsweredNoKeepsTheProgramRunning()
        {
            // The main window is built here and not by App.Start, because the test needs its
            // subclass with the overridden FireEvent.
            App.DeleteSettings();
            Ui.Run(() =>
            {
                App.Fresh();
                Settings.Global.Environments.Add(new Settings.Environment { Url = "about:blank" });
                var main = new ConfirmingMain();
                App.Show(main);
                try
                {
                    // Answering Nee with the box checked must refuse the quit, keep the window and
                    // store SuppressQuitQuestion.
                    Answer("Nee", true);
                    Assert.False(main.CanQuit());
                    Assert.False(Browsers.GlobalBrowserInfo.Quiting);
                    Assert.False(main.IsDisposed);
                    Assert.True(Settings.Global.SuppressQuitQuestion);
                }
                finally
                {
                    main.Confirm = false;
                    App.Close(main);
                }
            });
        }
    }
}
