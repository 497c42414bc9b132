// Stand-in for the Revit API (Autodesk.Revit.Attributes and Autodesk.Revit.Exceptions), written for
// this project's build and tests; it is not Autodesk's library. See stubs/README.md.
using System;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual
    }

    /// <summary>How the host runs a command's transactions; Manual leaves them to the command.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>The error the stand-in raises for an argument it cannot work with.</summary>
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message)
        {
        }
    }
}
