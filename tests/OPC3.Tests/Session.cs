/*
 * Test harness for the main form. Every test body runs through Ui.Run on one STA thread that does
 * all WinForms work. Session opens the form and optionally launches the UsbIssStandIn process for
 * COM7, collecting its output lines. Ui.Pump keeps window messages flowing while a test waits, and
 * Ui.Answer closes modal boxes from timers ticking inside the box's own message loop, so an answer
 * must be registered before the click that opens the box. Reflect reaches private members by name,
 * and xdotool supplies real keys on the X display.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OPC3.Tests
{
    /// <summary>Runs test bodies one after another on a single UI thread.</summary>
    static class Ui
    {
        static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static Ui()
        {
            Thread thread = new Thread(() => { foreach (Action action in Work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            // STA is set before Start because WinForms dialogs need a single-threaded apartment;
            // as a background thread it does not keep the test host alive after the tests end.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The wrapper records any exception and always signals, so the caller's wait ends
            // whether the body passes or throws.
            Work.Add(() => { try { body(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            // A body still running after 2 minutes fails the test with a timeout, while later
            // queued bodies stay stuck behind it on the UI thread.
            if (!done.Wait(TimeSpan.FromMinutes(2))) throw new TimeoutException("the UI thread hangs");
            // Rethrowing through ExceptionDispatchInfo keeps the body's original stack trace on
            // the test thread.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Processes window messages until the condition holds or the time is up.</summary>
        public static bool Pump(Func<bool> until, int milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked before any pumping, so one already true returns at once;
            // otherwise messages are processed about every 10 ms until the condition holds or the
            // time runs out.
            while (!until())
            {
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        static readonly List<System.Windows.Forms.Timer> Answers = new List<System.Windows.Forms.Timer>();
        public static int Answered;

        /// <summary>Answers the next modal box that opens, from inside its own message loop.</summary>
        public static void Answer(Func<Form, bool> isBox, Action<Form> answer)
        {
            // A WinForms timer ticks on the UI thread even while a modal box runs its own message
            // loop. It polls every 50 ms for a matching open form, then stops itself before
            // answering, so it answers one box only.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(isBox);
                if (box == null) return;
                timer.Stop();
                Answers.Remove(timer);
                Answered++;
                answer(box);
            };
            Answers.Add(timer);
            timer.Start();
        }

        /// <summary>Drops the answers that no box came for.</summary>
        public static void ForgetAnswers()
        {
            // Stopping leftover timers keeps an answer that was never used from closing a box in a
            // later test.
            foreach (System.Windows.Forms.Timer timer in Answers) timer.Stop();
            Answers.Clear();
            Answered = 0;
        }

        public static void AnswerMessageBox(DialogResult result)
        {
            // Message boxes are matched by their runtime type name, and setting DialogResult on a
            // modal form closes it with that result.
            Answer(f => f.GetType().Name == "MessageBoxForm", box => box.DialogResult = result);
        }
    }

    static class Reflect
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(this object target, string name)
        {
            FieldInfo field = target.GetType().GetField(name, Members);
            // Fields are tried first, then properties; a name that is neither fails with
            // NullReferenceException. The value is cast to T, so T must match the member's type.
            return (T)(field != null ? field.GetValue(target) : target.GetType().GetProperty(name, Members).GetValue(target));
        }

        public static void Set(this object target, string name, object value)
        {
            // Only fields can be set, and the value must be of the field's type: a boxed int given
            // for a ushort field is rejected.
            target.GetType().GetField(name, Members).SetValue(target, value);
        }

        public static object Call(this object target, string name, params object[] args)
        {
            // Invoke wraps the handler's exception in TargetInvocationException, so it is rethrown
            // unwrapped with its own stack trace; the trailing throw only satisfies the compiler.
            try { return target.GetType().GetMethod(name, Members).Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }
    }

    /// <summary>The program's main form, shown, with the USB-ISS stand-in on COM7 when asked for.</summary>
    sealed class Session : IDisposable
    {
        public const string Port = "COM7";
        public readonly OPCMainForm Form;
        /// <summary>
        /// Filled from a thread-pool callback as the process writes lines, so every read and write
        /// locks the list.
        /// </summary>
        public readonly List<string> DeviceLog = new List<string>();
        readonly Process standIn;

        public Session(string standInOptions = null)
        {
            if (standInOptions != null)
            {
                // The process is given port number 7 plus the test's options; null options start
                // no process, while an empty string starts it with its defaults.
                standIn = Process.Start(new ProcessStartInfo("mono", "UsbIssStandIn.exe 7 " + standInOptions)
                {
                    UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                    WorkingDirectory = Environment.CurrentDirectory
                });
                standIn.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (DeviceLog) DeviceLog.Add(e.Data); };
                standIn.BeginOutputReadLine();
                // The first output line is taken as the sign that the process is running, with up
                // to 10 s allowed, before the form is created.
                Ui.Pump(() => { lock (DeviceLog) return DeviceLog.Count > 0; }, 10000);
            }
            Form = new OPCMainForm();
            Form.Show();
            Ui.Pump(() => Form.IsHandleCreated && Form.Visible);
            Application.DoEvents();
        }

        /// <summary>Runs the body on the UI thread with a new session, closed afterwards.</summary>
        public static void Run(string standInOptions, Action<Session> body)
        {
            // The using block disposes the session even when the body throws, so the form, pending
            // answers and the process do not outlive the test.
            Ui.Run(() => { using (Session session = new Session(standInOptions)) body(session); });
        }

        public TextBox Log { get { return Form.Get<TextBox>("textBox1"); } }
        public string Connection { get { return Form.Get<Label>("label_Connected").Text; } }

        public bool DeviceSaid(string text)
        {
            lock (DeviceLog) return DeviceLog.Any(line => line.Contains(text));
        }

        /// <summary>Opens the port list and chooses a port in it, as a user does.</summary>
        public void Choose(string port)
        {
            ComboBox ports = Form.Get<ComboBox>("comboBox_USBISS");
            // The DropDown handler is called first so that the list is filled.
            // SelectionChangeCommitted is then called by hand, because setting SelectedItem in
            // code does not raise it.
            Form.Call("comboBox_USBISS_DropDown", ports, EventArgs.Empty);
            ports.SelectedItem = port;
            Form.Call("comboBox_USBISS_SelectionChangeCommitted", ports, EventArgs.Empty);
        }

        public int Histograms
        {
            // Each line the process starts with "histogram" counts as one reading; the tests poll
            // this count to wait for readings.
            get { lock (DeviceLog) return DeviceLog.Count(line => line.StartsWith("histogram")); }
        }

        public T Control<T>(string name)
        {
            return Form.Get<T>(name);
        }

        /// <summary>Connects, shortens the settling period, sets the interval box and clicks Start
        /// sampling, answering its question.</summary>
        public void StartSampling(DialogResult answer, string interval = "250")
        {
            Choose(Port);
            // The answer is registered before the click because the click blocks in the modal
            // question until the timer answers it.
            Form.Set("SettlingPeriod", (ushort)100);
            Control<TextBox>("textBox_Repeat").Text = interval;
            Ui.AnswerMessageBox(answer);
            Control<Button>("button_StartSampling").PerformClick();
        }

        public bool Sampling
        {
            get { return Control<System.Windows.Forms.Timer>("timer_PICGetHist").Enabled; }
        }

        /// <summary>Gives the form the X input focus and clicks the chart, as the program asks for keys.</summary>
        void FocusWindow()
        {
            // After xdotool focuses the window, the chart's Click handler runs and the form is
            // given up to 1 s to hold focus, so the keys sent next reach it.
            Process.Start("xdotool", "windowfocus " + Form.Handle).WaitForExit();
            Form.Call("chart1_Click", Control<Control>("chart1"), EventArgs.Empty);
            Ui.Pump(() => Form.ContainsFocus, 1000);
        }

        /// <summary>Holds the keys down on the X display (xdotool) while the action runs.</summary>
        public void WithKeysHeld(string keys, Keys modifiers, Action action)
        {
            FocusWindow();
            Process.Start("xdotool", "keydown " + keys).WaitForExit();
            try
            {
                // Fails after 3 s if the modifiers never show; the keys are released in finally so
                // none stay held for later tests.
                Assert.True(Ui.Pump(() => System.Windows.Forms.Control.ModifierKeys == modifiers, 3000), "keys not held: " + keys);
                action();
            }
            finally
            {
                Process.Start("xdotool", "keyup " + keys).WaitForExit();
                Ui.Pump(() => System.Windows.Forms.Control.ModifierKeys == Keys.None, 3000);
            }
        }

        /// <summary>Types the keys on the X display (xdotool) and waits for what they do.</summary>
        public void Press(string keys, Func<bool> until)
        {
            FocusWindow();
            Process.Start("xdotool", "key " + keys).WaitForExit();
            Assert.True(Ui.Pump(until), "nothing came of " + keys + ": " + Log.Text);
        }

        public void ReadWithCtrlR()
        {
            // Clearing the log first means the wait sees only what Ctrl+R produces.
            Log.Clear();
            Press("ctrl+r", () => Log.Text.Contains("PM values (A, B, C) (um)"));
        }

        public void StopStandIn()
        {
            // Closing standard input signals the process; it gets 5 s to exit, and the test goes
            // on either way.
            standIn.StandardInput.Close();
            standIn.WaitForExit(5000);
        }

        public void Dispose()
        {
            Ui.ForgetAnswers();
            // The histogram timer is stopped before the form is disposed so no tick runs on a
            // disposed form; the process is stopped only if it was started and is still running.
            Control<System.Windows.Forms.Timer>("timer_PICGetHist").Stop();
            Form.Dispose();
            if (standIn != null && !standIn.HasExited)
                StopStandIn();
        }
    }
}
