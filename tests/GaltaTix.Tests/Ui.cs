using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GaltaTix.Tests
{
    /// <summary>
    /// One UI thread for every test, running a message loop as Program.Main does; tests hand work
    /// to it and poll it for results. Each test class starts from no settings file and closes
    /// every window it opened.
    /// </summary>
    public abstract class UiTest : IDisposable
    {
        private static readonly Control Marshal = StartUiThread();

        private static Control StartUiThread()
        {
            Control marshal = null;
            Exception failure = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                try { marshal = new Control(); _ = marshal.Handle; }
                catch (Exception e) { failure = e; }
                ready.Set();
                if (failure == null) Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            if (failure != null) throw failure;
            return marshal;
        }

        protected UiTest()
        {
            File.Delete(Settings.FilePath);
        }

        public virtual void Dispose()
        {
            // Closed as a user closes them, so that the main window closes its port.
            Run(() => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) { f.Close(); f.Dispose(); } });
        }

        protected static void Run(Action action) => Marshal.Invoke(action);
        protected static T Get<T>(Func<T> func) => (T)Marshal.Invoke(func);
        /// <summary>For a click that opens a modal box: the box is then handled by later calls.</summary>
        protected static IAsyncResult Post(Action action) => Marshal.BeginInvoke(action);

        /// <summary>Waits until a posted click, with everything it does after its box, is done.</summary>
        protected static void Finish(IAsyncResult click)
        {
            Assert.True(click.AsyncWaitHandle.WaitOne(8000), "timed out waiting for the click to finish");
            Marshal.EndInvoke(click);
        }

        protected static void WaitFor(Func<bool> condition, string what, int ms = 8000)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(25))
                if (Get(condition)) return;
            Assert.True(Get(condition), "timed out waiting for " + what);
        }

        /// <summary>A private member of the program, as the window holds it.</summary>
        protected static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        protected static void Call(object owner, string method, params object[] args) =>
            Run(() => owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args));

        protected static MainForm ShowMainForm() => Get(() => { var f = new MainForm(); f.Show(); return f; });

        protected static void Click(object owner, string name) =>
            Run(() => { object c = Field<object>(owner, name); if (c is Button b) b.PerformClick(); else ((ToolStripItem)c).PerformClick(); });

        protected static string Text(object owner, string name) => Get(() => Field<Control>(owner, name).Text);

        /// <summary>Waits for an open modal box of the given type name and returns it.</summary>
        protected static Form Modal(string typeName)
        {
            WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == typeName), typeName);
            return Get(() => Application.OpenForms.Cast<Form>().Last(f => f.GetType().Name == typeName));
        }

        /// <summary>Closes the message box that the program put up and returns its caption.</summary>
        protected static string CloseMessageBox()
        {
            Form box = Modal("MessageBoxForm");
            string caption = Get(() => box.Text);
            Run(() => box.Close());
            WaitFor(() => !Application.OpenForms.Cast<Form>().Contains(box), "message box to close");
            return caption;
        }

        protected static void SaveSettings(Action<Settings> change)
        {
            var s = new Settings();
            change(s);
            s.Save();
        }
    }
}
