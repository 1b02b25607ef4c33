// The example host: a form holding one control, standing for the host program. It answers the
// control's settings request with the settings file named by its first argument, prints every
// other callback, and runs the control's public methods typed on standard input as
// "Method|argument|argument" ("quit" closes it).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrateVia;

namespace Host
{
    /// <summary>
    /// Host settings are read once from the file named by args[0] and returned as they are to every
    /// GetSysproInfo callback. With no argument this throws before any form is shown.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string Settings = File.ReadAllText(args[0]);
            var Form = new Form { Text = "Example host", Width = 1000, Height = 700 };
            var Control = new UXBrowserRehosted { Dock = DockStyle.Fill };
            Form.Controls.Add(Control);
            // Command and Data come by reference. For GetSysproInfo the handler overwrites Data,
            // and the control reads the settings back from it. Every other command is only
            // printed.
            Control.BrowserCallback += (ref string Command, ref string Data) =>
            {
                if (Command == "GetSysproInfo")
                    Data = Settings;
                else
                    Console.WriteLine("callback: " + Command + " " + Data);
            };
            // Starting the reader on Shown means the form's handle exists before the thread calls
            // BeginInvoke, which needs a handle. IsBackground lets the process end when the form
            // closes, even while ReadLine is still blocking.
            Form.Shown += (sender, e) => new Thread(() => ReadCommands(Form, Control)) { IsBackground = true }.Start();
            Console.WriteLine("ready");
            Application.Run(Form);
        }

        static void ReadCommands(Form Form, UXBrowserRehosted Control)
        {
            string Line;
            // The loop ends at end of input (ReadLine returns null) or at a line that trims to
            // "quit". Lines whose method part is blank are skipped.
            while ((Line = Console.ReadLine()) != null && Line.Trim() != "quit")
            {
                string[] Parts = Line.Split('|');
                if (Parts[0].Trim().Length > 0)
                    Form.BeginInvoke(new Action(() => Run(Control, Parts)));
            }
            // Closing the form on the UI thread after input ends makes Application.Run return.
            Form.BeginInvoke(new Action(Form.Close));
        }

        static void Run(UXBrowserRehosted Control, string[] Parts)
        {
            try
            {
                // Only methods declared on UXBrowserRehosted itself are searched, not inherited
                // Control members. Names match case-sensitively after trimming. With overloads,
                // whichever comes first from GetMethods is used.
                MethodInfo Method = typeof(UXBrowserRehosted).GetMethods().FirstOrDefault(m => m.Name == Parts[0].Trim() && m.DeclaringType == typeof(UXBrowserRehosted));
                if (Method == null)
                    throw new ArgumentException("No public method " + Parts[0].Trim());
                ParameterInfo[] Parameters = Method.GetParameters();
                object[] Arguments = new object[Parameters.Length];
                for (int i = 0; i < Parameters.Length; i++)
                {
                    // An object[] parameter takes every remaining part from its position on. Any
                    // other parameter takes one part, or "" if the line ran out. So "Open|a" for a
                    // method taking two strings passes ("a", ""). Parts beyond the parameters are
                    // ignored.
                    if (Parameters[i].ParameterType == typeof(object[]))
                        Arguments[i] = Parts.Skip(i + 1).Cast<object>().ToArray();
                    else
                        Arguments[i] = i + 1 < Parts.Length ? Parts[i + 1] : "";
                }
                object Result = Method.Invoke(Control, Arguments);
                Console.WriteLine(Parts[0].Trim() + " => " + (Method.ReturnType == typeof(void) ? "done" : Result));
            }
            catch (Exception Ex)
            {
                // Invoke wraps an exception thrown inside the method in a
                // TargetInvocationException, so the inner message is printed when there is one.
                Console.WriteLine(Parts[0].Trim() + " error: " + (Ex.InnerException ?? Ex).Message);
            }
        }
    }
}
