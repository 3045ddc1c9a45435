// An example host: what the PDM client does with the add-in. It creates PCBA.Application by its
// class name (the client does this through COM), calls the one job the command line names with
// its document uid and flags, prints the result and the message, and releases the licence as the
// client does when it closes. A message box the add-in shows is printed and closed, as a user
// clicking OK would.
//   PCBA.Example.exe <method> [docUid] [true|false ...]   e.g.  UnzipFile 12 false
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace PCBA.Example
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: PCBA.Example.exe <method> [docUid] [true|false ...]");
                return 2;
            }
            global::SharedCode.SharedCode.Initialize("ExampleHost");
            var timer = new System.Threading.Timer(_ => CloseMessageBoxes(), null, 500, 500);

            var app = (ApplicationInterface)Activator.CreateInstance(Type.GetType("PCBA.Application, PCBA", true));
            MethodInfo method = typeof(ApplicationInterface).GetMethod(args[0]);
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                if (!parameters[i].IsOut)
                {
                    values[i] = Convert.ChangeType(args[i + 1], parameters[i].ParameterType);
                }
            }
            int exitCode = 0;
            try
            {
                object result = method.Invoke(app, values);
                Console.WriteLine(args[0] + " returned " + (result ?? "(void)"));
                foreach (ParameterInfo p in parameters.Where(p => p.IsOut))
                {
                    Console.WriteLine(p.Name + ": " + values[p.Position]);
                }
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine(args[0] + " threw " + ex.InnerException.GetType().FullName + ": " + ex.InnerException.Message);
                exitCode = 1;
            }
            ((ApplicationEvents)app).ReleaseLicense();
            timer.Dispose();
            return exitCode;
        }

        private static void CloseMessageBoxes()
        {
            foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
            {
                box.Invoke((Action)(() =>
                {
                    Console.WriteLine("message box: " + box.Text);
                    box.Close();
                }));
            }
        }
    }
}
