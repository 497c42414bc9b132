using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanvoRo.Tests
{
    /// <summary>
    /// A copy of the sample drawing that the stand-in host opens, runs commands on and saves; the
    /// typed input answers the commands' prompts line by line.
    /// </summary>
    internal sealed class AcadDrawing
    {
        public AcadDrawing(string fixture = "Sample.json")
        {
            // A new GUID per instance keeps each test on its own file.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"lanvoro-{Guid.NewGuid():N}.json");
            File.Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fixture), Path);
        }

        public string Path { get; }

        public string Output { get; private set; }

        /// <summary>
        /// The returned object is a fresh parse, so changing it saves nothing; Edit writes changes
        /// back.
        /// </summary>
        public JObject Json => JObject.Parse(File.ReadAllText(Path));

        /// <summary>
        /// Gives null for an unknown handle and throws if two objects share one.
        /// </summary>
        public JObject Object(string handle) => Json["Objects"].Cast<JObject>().SingleOrDefault(o => (string)o["Handle"] == handle);

        public string[] LayerNames => Json["Objects"].Where(o => (string)o["Type"] == "LayerTableRecord").Select(o => (string)o["Name"]).ToArray();

        public void Edit(Action<JObject> edit)
        {
            JObject json = Json;
            edit(json);
            File.WriteAllText(Path, json.ToString());
        }

        public int Run(string typed, params string[] commands)
        {
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(typed));
                Console.SetOut(output);
                // The file path comes first, then the command names in the order they run.
                return AcadHost.Program.Main(new[] { Path }.Concat(commands).ToArray());
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
                // Output is captured and the console restored even when Main throws.
                Output = output.ToString();
            }
        }
    }
}
