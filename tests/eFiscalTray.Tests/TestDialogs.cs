// Test helper: a modal message box waits for a click; while this runs, each one the code shows (Mono's
// MessageBoxForm) is read and closed, and anything else a test wants done on the same tick is done after it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace eFiscalTray.Tests
{
    public sealed class MessageBoxCloser : IDisposable
    {
        readonly Timer timer;
        public readonly List<string> Texts = new List<string>();

        public MessageBoxCloser(int interval = 50, Action alsoOnTick = null)
        {
            timer = new Timer { Interval = interval };
            timer.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    Texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    box.Close();
                }
                alsoOnTick?.Invoke();
            };
            timer.Start();
        }

        public void Dispose() => timer.Dispose();
    }
}
