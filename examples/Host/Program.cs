using System;
using System.Windows.Forms;

namespace DraroVik.Example
{
    /// <summary>
    /// Does the ERP host's part: a form holding a PreviewControl, whose methods are invoked late-bound, by name, with
    /// their two strings; each result is printed. The form stays open until it is closed.
    /// Usage: Host.exe Method Argument1 Argument2 [Method Argument1 Argument2 ...]
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form host = new Form { Text = "DraroVik example host", Width = 900, Height = 650 };
            Control control = (Control)Activator.CreateInstance(Type.GetType("DraroVik.PreviewControl, DraroVik", true));
            control.Dock = DockStyle.Fill;
            host.Controls.Add(control);
            host.Shown += (sender, e) =>
            {
                for (int i = 0; i + 2 < args.Length; i += 3)
                {
                    object result = control.GetType().GetMethod(args[i]).Invoke(control, new object[] { args[i + 1], args[i + 2] });
                    Console.WriteLine(args[i] + ": " + result);
                    Console.Out.Flush();
                }
            };
            Application.Run(host);
        }
    }
}
