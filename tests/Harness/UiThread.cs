using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace Evdenia.Tests.Harness
{
    /// <summary>
    /// The one Windows Forms thread of the test process: every window is created and driven on
    /// it, as in the program, while the tests wait on their own threads.
    /// </summary>
    internal static class UiThread
    {
        private static readonly Control Marshal;
        private static readonly List<Exception> Errors = new List<Exception>();

        static UiThread()
        {
            var ready = new ManualResetEventSlim();
            Control marshal = null;
            var thread = new Thread(() =>
            {
                Application.ThreadException += (s, e) => { lock (Errors) Errors.Add(e.Exception); };
                marshal = new Control();
                marshal.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            Marshal = marshal;
        }

        /// <summary>
        /// Runs the function on the window thread and returns its result or throws its exception;
        /// a window thread still busy after a minute (say, in a message box that the function
        /// opened) fails the test instead of stopping the run.
        /// </summary>
        public static T Run<T>(Func<T> func)
        {
            if (!Marshal.InvokeRequired)
            {
                return func();
            }
            var result = default(T);
            Exception error = null;
            // Not disposed: after a timeout the function still sets it when it ends.
            var done = new ManualResetEventSlim();
            Marshal.BeginInvoke((Action)(() =>
            {
                try
                {
                    result = func();
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            }));
            if (!done.Wait(TimeSpan.FromMinutes(1)))
            {
                throw new TimeoutException("The window thread is still busy");
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        public static void Run(Action action) => Run(() =>
        {
            action();
            return true;
        });

        /// <summary>
        /// For actions that open a modal dialog: the call returns at once.
        /// </summary>
        public static void Post(Action action) => Marshal.BeginInvoke(action);

        /// <summary>
        /// Exceptions that reached the message loop since the last call.
        /// </summary>
        public static List<Exception> TakeErrors()
        {
            lock (Errors)
            {
                var errors = new List<Exception>(Errors);
                Errors.Clear();
                return errors;
            }
        }

        public static void WaitUntil(Func<bool> condition, string what, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!Run(condition))
            {
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("Timed out waiting for " + what);
                }
                Thread.Sleep(20);
            }
        }

        public static T WaitForForm<T>(int timeoutMs = 10000) where T : Form
        {
            T found = null;
            WaitUntil(() =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is T t && t.Visible)
                    {
                        found = t;
                    }
                }
                return found != null;
            }, typeof(T).Name, timeoutMs);
            return found;
        }

        /// <summary>
        /// Presses the button with the given text on the first open form of the given type name
        /// (MessageBox forms are internal to Windows Forms).
        /// </summary>
        public static void PressButtonOn(string formTypeName, string buttonText)
        {
            Button button = null;
            WaitUntil(() =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name == formTypeName && form.Visible)
                    {
                        button = FindButton(form, buttonText);
                    }
                }
                return button != null;
            }, formTypeName);
            Run(() => button.PerformClick());
        }

        private static Button FindButton(Control parent, string text)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is Button button && button.Text.Replace("&", "") == text)
                {
                    return button;
                }
                var inner = FindButton(control, text);
                if (inner != null)
                {
                    return inner;
                }
            }
            return null;
        }
    }
}
