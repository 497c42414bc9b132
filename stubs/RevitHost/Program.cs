// Stand-in for the Revit host program, written for this project's runs and tests; it is not
// Autodesk's. See stubs/README.md.
// Usage: RevitHost <project file> [<button text or name>]
// Loads ExportSheetsToDwg.dll from its own folder, starts the add-in (LanvoRo.Ribbon.RibbonApp) and
// prints its ribbon buttons, opens the project (the stand-in's JSON project file) as the active
// document, runs the command class that the named button holds and prints its result, then the
// commands it posted, each ending before Revit is idle again, then ends the add-in.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: RevitHost <project file> [<button text or name>]");
                return 2;
            }

            Assembly addIn = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportSheetsToDwg.dll"));
            var application = (IExternalApplication)Activator.CreateInstance(addIn.GetType("LanvoRo.Ribbon.RibbonApp", true));
            var ribbon = new UIControlledApplication();
            bool failed = !Call("OnStartup", () => application.OnStartup(ribbon));

            var buttons = ribbon.Panels
                .SelectMany(panel => panel.Items.Select(item => (Panel: panel.Name, Data: item.Data as PushButtonData)))
                .Where(button => button.Data != null).ToList();
            foreach ((string panel, PushButtonData data) in buttons)
            {
                Console.WriteLine($"{panel}: {data.Text} ({data.Name}) -> {data.ClassName}");
            }

            var uiApplication = new UIApplication(new Application());
            uiApplication.ActiveUIDocument = new UIDocument(uiApplication, uiApplication.Application.OpenDocumentFile(args[0]));
            if (args.Length > 1)
            {
                PushButtonData button = buttons.Select(b => b.Data).FirstOrDefault(b =>
                    string.Equals(b.Text, args[1], StringComparison.OrdinalIgnoreCase) || string.Equals(b.Name, args[1], StringComparison.OrdinalIgnoreCase));
                if (button == null)
                {
                    Console.WriteLine($"No ribbon button '{args[1]}'.");
                    failed = true;
                }
                else
                {
                    failed |= !Call(button.Text, () => Run(button, uiApplication));
                    RunPosted(uiApplication);
                }
            }

            failed |= !Call("OnShutdown", () => application.OnShutdown(ribbon));
            return failed ? 1 : 0;
        }

        /// <summary>Creates the button's command from its assembly file and runs it on the active document.</summary>
        private static Result Run(PushButtonData button, UIApplication uiApplication)
        {
            Type type = Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName, true);
            var command = (IExternalCommand)Activator.CreateInstance(type);
            string message = "";
            Result result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
            if (message.Length > 0) Console.WriteLine(message);
            return result;
        }

        /// <summary>
        /// Runs what the command posted, in order, as Revit does once the command has returned: each
        /// posted command is printed and ends at once (Revit's own dialogs have no body here, and a
        /// posted ribbon button is only listed), then Revit is idle again. What is posted meanwhile
        /// comes after it.
        /// </summary>
        private static void RunPosted(UIApplication uiApplication)
        {
            for (int i = 0; i < uiApplication.Posted.Count; i++)
            {
                Console.WriteLine($"Posted: {uiApplication.Posted[i].Name}");
                uiApplication.RaiseIdling();
            }
        }

        /// <summary>Prints what the call returns, or why it failed.</summary>
        private static bool Call(string name, Func<Result> call)
        {
            try
            {
                Console.WriteLine($"{name}: {call()}");
                return true;
            }
            catch (Exception e)
            {
                Exception cause = e is TargetInvocationException { InnerException: not null } ? e.InnerException : e;
                Console.WriteLine($"{name} failed: {cause.Message}");
                return false;
            }
        }
    }
}
