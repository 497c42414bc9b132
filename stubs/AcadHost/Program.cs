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
using System.Text.RegularExpressions;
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
                while (Application.DocumentManager.MdiActiveDocument.Queued.Count > 0)
                {
                    failed |= !Run(Application.DocumentManager.MdiActiveDocument.Queued.Dequeue(), commands);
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

        /// <summary>The host's own commands that a command line or a script may hold among the add-in's.</summary>
        private static readonly HashSet<string> HostCommands = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AUDIT", "ZOOM", "FILEDIA", "DYNMODE", "CTAB", "EXPORTLAYOUT", "SCRIPT", "PASTECLIP", "PAGESETUP", "OPENSHEETSET"
        };

        /// <summary>
        /// Runs a command line as the host reads typed input and scripts: words are separated by
        /// spaces and line ends ("..." keeps its spaces), and each command takes the words up to the
        /// next command; a command of the host's own reads them as its answers, an add-in command
        /// drops them.
        /// </summary>
        private static bool Run(string commandLine, Dictionary<string, MethodInfo> commands)
        {
            string[] words = Regex.Matches(commandLine, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
            bool ok = true;
            for (int i = 0; i < words.Length;)
            {
                int first = i++;
                while (i < words.Length && Find(words[i], commands) == null && !HostCommands.Contains(words[i].TrimStart('_', '.', '-'))) i++;
                ok &= Run(words[first], words.Skip(first + 1).Take(i - first - 1).ToArray(), commands);
            }

            return ok;
        }

        private static MethodInfo Find(string word, Dictionary<string, MethodInfo> commands) =>
            commands.TryGetValue(word.TrimStart('.'), out MethodInfo method) || commands.TryGetValue(word.TrimStart('.', '_'), out method) ? method : null;

        /// <summary>
        /// Runs one command: an add-in command by its name (a leading '.' or '_' may precede it), the
        /// host's SCRIPT (the named script file, read as a command line), else a command of the
        /// host's own with its answers.
        /// </summary>
        private static bool Run(string name, string[] answers, Dictionary<string, MethodInfo> commands)
        {
            Console.WriteLine($"\nCommand: {name}");
            try
            {
                MethodInfo method = Find(name, commands);
                if (method != null)
                {
                    object target = method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType);
                    method.Invoke(target, null);
                }
                else if (string.Equals(name.TrimStart('_', '.', '-'), "SCRIPT", StringComparison.OrdinalIgnoreCase))
                {
                    return Run(File.ReadAllText(answers[0]), commands);
                }
                else
                {
                    Application.DocumentManager.MdiActiveDocument.Editor.Command(new object[] { name }.Concat(answers).ToArray());
                }

                return true;
            }
            catch (System.Exception e)
            {
                System.Exception cause = e is TargetInvocationException { InnerException: not null } ? e.InnerException : e;
                Console.WriteLine($"{name} failed: {cause.Message}");
                Application.DocumentManager.MdiActiveDocument?.OnCommandEnded(cause is OperationCanceledException);
                return false;
            }
        }
    }
}
