/*
 * Drives the plug-in's dialog from inside its own message loop. Run starts a Windows Forms timer
 * and then calls Module84WPlugin.Execute; the timer's ticks play the steps while the dialog is
 * open. Get, Click and Text reach named controls anywhere in the form. A step's exception is
 * captured on the UI thread and rethrown once Execute returns, so the test fails with the step's
 * own stack trace.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using LANNOTRA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UI_84.Tests
{
    // Opens the dialog as the host does and, a tick after it became active, runs one step a timer tick,
    // so that the live monitor runs between steps; then closes it, unless a step did.
    static class Dialog
    {
        public static CIO NewIO(I87084W device)
        {
            CIO io = new CIO(device);
            io.module.ID = "I-87084W";
            io.module.Firmware = "A106";
            io.module.cfCh = I87084W.Channels;
            io.slotLocate = 1;
            // Host debug on; with 0 the dialog has no tbEvent page, as the EventLog test checks.
            io.ifDebug = 1;
            return io;
        }

        public static void Run(CIO io, bool ifOffline, params Action<Form>[] steps)
        {
            ExceptionDispatchInfo failure = null;
            Int32 next = 0;
            bool wasActive = false;
            DateTime deadline = DateTime.Now.AddSeconds(20);
            Timer timer = new Timer { Interval = 250 };
            timer.Tick += (s, e) =>
            {
                // Stopped while a step runs, so a step that pumps messages cannot receive the next
                // tick inside itself.
                timer.Stop();
                Form form = Application.OpenForms["frm84"];
                try
                {
                    if (!wasActive)
                    {
                        wasActive = form != null && Form.ActiveForm == form;
                        if (DateTime.Now > deadline)
                            throw new TimeoutException("the dialog never became active: no window manager?");
                        timer.Start();
                        return;
                    }
                    if (next < steps.Length)
                        steps[next++](form);
                }
                catch (Exception ex)
                {
                    failure = ExceptionDispatchInfo.Capture(ex);
                    // No further steps run after a failure; the form is then closed below.
                    next = steps.Length;
                }
                // A step may close the dialog itself, as the Exit test does, so the form is closed
                // only while it is still visible.
                if (next < steps.Length)
                    timer.Start();
                else if (form != null && form.Visible)
                    form.Close();
            };
            timer.Start();
            new Module84WPlugin().Execute(io, ifOffline);
            timer.Dispose();
            failure?.Throw();
        }

        // The control of that name, with its tab page brought to the front as a user would.
        public static T Get<T>(Form form, String name) where T : Control
        {
            // Takes the first control of that name at any depth; a name that matches none throws.
            Control found = form.Controls.Find(name, true)[0];
            for (Control p = found.Parent; p != null; p = p.Parent)
                if (p is TabPage page)
                    ((TabControl)page.Parent).SelectedTab = page;
            return (T)found;
        }

        public static void Click(Form form, String name)
        {
            Control c = Get<Control>(form, name);
            // Invoking the protected OnClick through reflection runs the control's own override,
            // so a CheckBox toggles as it would on a mouse click. Unlike PerformClick, this does
            // not check that the control is enabled.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(c, new object[] { EventArgs.Empty });
        }

        public static String Text(Form form, String name)
        {
            return Get<Control>(form, name).Text;
        }
    }
}
