using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

// The message boxes open in the whole process are visible to Run, so the test classes that use it
// run in a collection of their own, one at a time ("Message boxes", or "Console").
[Xunit.CollectionDefinition("Message boxes", DisableParallelization = true)]
public class MessageBoxesCollection { }

// Runs code that may show message boxes (which block under Xvfb) and answers each one with its
// default button, returning their texts. Mono's message box keeps its text in a private field.
static class MessageBoxes
{
    public static List<string> Run(Action job)
    {
        var shown = new List<string>();
        Exception failure = null;
        var worker = new Thread(() => { try { job(); } catch (Exception e) { failure = e; } }) { IsBackground = true };
        worker.SetApartmentState(ApartmentState.STA);
        worker.Start();
        // A job that never ends fails its test instead of holding the run.
        DateTime end = DateTime.UtcNow.AddMinutes(2);
        while (!worker.Join(100))
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("the job did not end");
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                box.Invoke((Action)(() =>
                {
                    shown.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }));
            }
        }
        if (failure != null) throw new TargetInvocationException(failure);
        return shown;
    }
}
