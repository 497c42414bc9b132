// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Runtime), written for this project's build and
// tests; it is not Autodesk's library. See stubs/README.md.
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>How a command runs in the real host; the stand-in host runs every command the same way.</summary>
    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        Session = 1,
        NoHistory = 2
    }

    /// <summary>Marks a method as a command; the host runs it by this global name.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(globalName)
        {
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

    /// <summary>The base of the drawing objects; it hands out their runtime class.</summary>
    public abstract class RXObject
    {
        public static RXClass GetClass(Type type) => new RXClass(type);
    }

    /// <summary>
    /// The runtime class of a drawing object type: its class name ("AcDb" and the type's name, DB
    /// left out) and the DXF name that selection filters compare with.
    /// </summary>
    public sealed class RXClass
    {
        private readonly Type _type;

        internal RXClass(Type type)
        {
            _type = type;
        }

        public string Name => "AcDb" + (_type.Name.StartsWith("DB") ? _type.Name.Substring(2) : _type.Name);

        public string DxfName =>
            _type == typeof(BlockReference) ? "INSERT"
            : _type == typeof(DBText) ? "TEXT"
            : _type == typeof(RasterImage) ? "IMAGE"
            : _type == typeof(ProxyEntity) ? "ACAD_PROXY_ENTITY"
            : _type.Name.ToUpperInvariant();

        public bool IsDerivedFrom(RXClass other) => other._type.IsAssignableFrom(_type);
    }
}
