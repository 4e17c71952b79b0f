using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
#if MELTERIO
using MelteRio;
#else
using RalvoTix;
#endif

// WinForms, the static active port and the one device path do not bear tests running side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melravel.Tests
{
    /// <summary>Starts the program's MainForm as Program.Main does and pumps its message loop.</summary>
    static class Ui
    {
#if MELTERIO
        public const string Title = "Melravel USB2 COM Test V 8.0a-64";
#else
        public const string Title = "Melravel USB2 COM Test V10";
#endif
        static bool started;

        public static MainForm Start()
        {
            if (!started)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                started = true;
            }
            MainForm form = null;
            string message = MessageBoxText(() => form = new MainForm());
            Assert.True(message == null, "MainForm showed at start: " + message);
            form.Show();
            Pump(100);
            return form;
        }

        public static T Get<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); ; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
        }

        /// <summary>Raises the control's Click event, as a click of the mouse does.</summary>
        public static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
            Pump(100);
        }

        /// <summary>Pumps the message loop until the condition holds or the time is up.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static void Pump(int milliseconds)
        {
            WaitFor(() => false, milliseconds);
        }

        /// <summary>
        /// Runs the action and answers the modal form of Mono's type formType that it shows, from a
        /// timer that runs in the modal loop. Returns whether such a form was shown.
        /// </summary>
        public static bool Answer(string formType, Action<Form> answer, Action action)
        {
            bool shown = false;
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open.GetType().Name == formType)
                    {
                        timer.Stop();
                        shown = true;
                        answer(open);
                        return;
                    }
                }
            };
            timer.Start();
            action();
            timer.Dispose();
            return shown;
        }

        /// <summary>Runs the action, closes the message box that it shows and returns the box's text.</summary>
        public static string MessageBoxText(Action action)
        {
            string text = null;
            Answer("MessageBoxForm", box => { text = Field<string>(box, "msgbox_text"); box.Close(); }, action);
            return text;
        }

        /// <summary>Runs the action and answers the save dialog that it shows with the file name.</summary>
        public static void SaveAs(string fileName, Action action)
        {
            bool shown = Answer("DialogForm", form =>
            {
                FileDialog dialog = Field<FileDialog>(form, "owner");
                Field<ComboBox>(dialog, "fileNameComboBox").Text = fileName;
                Field<Button>(dialog, "openSaveButton").PerformClick();
            }, action);
            Assert.True(shown, "No save dialog was shown");
        }

        /// <summary>Closes the form as the user would, then releases the trace file it opened.</summary>
        public static void Close(Form form)
        {
            if (!form.IsDisposed)
                form.Close();
            Debug.Close();
        }
    }
}
