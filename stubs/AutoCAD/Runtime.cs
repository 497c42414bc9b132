// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Runtime), written for this project's build and
// tests; it is not Autodesk's library. See stubs/README.md.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Marks a method as a command; the host runs it by this global name.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    /// <summary>The add-in's start: the host calls Initialize after loading and Terminate at the end.</summary>
    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }

    /// <summary>The error the stand-in raises for a failed database operation.</summary>
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }
}
