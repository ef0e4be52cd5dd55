using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The dialogs and controls share Windows Forms state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrideDex.Tests
{
    /// <summary>
    /// A fresh folder for one test's files, and the clicks the tests give the dialogs.
    /// </summary>
    public sealed class TestFiles : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pridedex-" + Guid.NewGuid().ToString("N"));

        public TestFiles()
        {
            Directory.CreateDirectory(Folder);
        }

        public string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        public string Write(string name, string text)
        {
            File.WriteAllText(PathOf(name), text);
            return PathOf(name);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Runs the window messages until done holds or the time is up, and tells whether it holds.
        /// </summary>
        public static bool WaitUntil(Func<bool> done, int milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return done();
        }

        /// <summary>
        /// Answers the modal dialog of type T once it is open (for a dialog that a call shows).
        /// </summary>
        public static IDisposable Answer<T>(Action<T> answer) where T : Form
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dialog == null)
                    return;
                timer.Stop();
                answer(dialog);
            };
            timer.Start();
            return timer;
        }

        public static void Press(Form dialog, string text)
        {
            dialog.Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>
        /// Raises a control's Click as a tap on it does.
        /// </summary>
        public static void Click(Control owner, string fieldName)
        {
            Control control = Field<Control>(owner, fieldName);
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }
    }
}
