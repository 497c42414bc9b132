// Stand-in for the AutoCAD host program, written for this project's runs and tests; it is not
// Autodesk's. See stubs/README.md.
// Usage: AcadHost <drawing file> <command> [<command> ...]
// Loads LanvoRo.dll from its own folder, starts the add-in, opens the drawing (the stand-in's JSON
// drawing file) as the active document, runs each command by its [CommandMethod] name and then the
// command lines it queued, saves the drawing and ends the add-in. Prompts read standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadHost
{
    public static class Program
    {
        /// <summary>Single-threaded apartment, as the program's main thread: the clipboard and windows need it.</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: AcadHost <drawing file> <command> [<command> ...]");
                return 2;
            }

            Assembly addIn = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LanvoRo.dll"));
            Type[] types;
            try
            {
                types = addIn.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            var applications = new List<IExtensionApplication>();
            foreach (Type type in types)
            {
                foreach (MethodInfo method in Loadable(type.GetMethods))
                {
                    foreach (CommandMethodAttribute command in Loadable(() => method.GetCustomAttributes<CommandMethodAttribute>().ToArray()))
                    {
                        commands[command.GlobalName] = method;
                    }
                }

                if (!type.IsAbstract && Loadable(type.GetInterfaces).Contains(typeof(IExtensionApplication)))
                {
                    applications.Add((IExtensionApplication)Activator.CreateInstance(type));
                }
            }

            foreach (IExtensionApplication application in applications)
            {
                try
                {
                    application.Initialize();
                }
                catch (System.Exception e)
                {
                    Console.WriteLine($"Initialize of {application.GetType().FullName} failed: {e.Message}");
                }
            }

            Document document = Application.DocumentManager.Open(args[0], false);
            Application.DocumentManager.MdiActiveDocument = document;
            bool failed = false;
            foreach (string commandLine in args.Skip(1))
            {
                failed |= !Run(commandLine, commands);
                Document active = Application.DocumentManager.MdiActiveDocument;
                while (active.Queued.Count > 0)
                {
                    failed |= !Run(active.Queued.Dequeue(), commands);
                }
            }

            document.Database.SaveAs(document.Name, false, DwgVersion.Current, null);
            applications.ForEach(a => a.Terminate());
            return failed ? 1 : 0;
        }

        /// <summary>Types and methods built on WPF do not load where WPF is missing; the others still serve.</summary>
        private static T[] Loadable<T>(Func<T[]> read)
        {
            try
            {
                return read();
            }
            catch (System.Exception e) when (e is TypeLoadException or FileNotFoundException)
            {
                return new T[0];
            }
        }

        /// <summary>
        /// Runs one command line: an add-in command by its name (a leading '.' or '_' may precede
        /// it), else a command of the host's own with the rest of the line as its input.
        /// </summary>
        private static bool Run(string commandLine, Dictionary<string, MethodInfo> commands)
        {
            string[] words = commandLine.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;

            Console.WriteLine($"\nCommand: {words[0]}");
            try
            {
                if (commands.TryGetValue(words[0].TrimStart('.'), out MethodInfo method)
                    || commands.TryGetValue(words[0].TrimStart('.', '_'), out method))
                {
                    object target = method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType);
                    method.Invoke(target, null);
                }
                else
                {
                    Application.DocumentManager.MdiActiveDocument.Editor.Command(words);
                }

                return true;
            }
            catch (System.Exception e)
            {
                System.Exception cause = e is TargetInvocationException { InnerException: not null } ? e.InnerException : e;
                Console.WriteLine($"{words[0]} failed: {cause.Message}");
                Application.DocumentManager.MdiActiveDocument?.OnCommandEnded(words[0], cause is OperationCanceledException);
                return false;
            }
        }
    }
}
