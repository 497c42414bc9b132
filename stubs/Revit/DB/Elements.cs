// Stand-in for the Revit API (Autodesk.Revit.DB: ids, elements and parameters), written for this
// project's build and tests; it is not Autodesk's library. See stubs/README.md.
// The [JsonProperty] members are what the project file holds for each element.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Built-in parameters have negative ids; INVALID marks a parameter that is none of them.</summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        SHEET_NUMBER = -1001,
        SHEET_NAME = -1002,
        SHEET_WIDTH = -1003,
        SHEET_HEIGHT = -1004
    }

    public enum BuiltInCategory
    {
        OST_Viewports,
        OST_TitleBlocks
    }

    public enum ViewType
    {
        DrawingSheet
    }

    /// <summary>Names an element by its number; two ids with the same number are equal.</summary>
    public class ElementId : IEquatable<ElementId>
    {
        internal ElementId(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public bool Equals(ElementId other) => other is not null && Value == other.Value;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => Value.GetHashCode();

        public static bool operator ==(ElementId a, ElementId b) => Equals(a, b);

        public static bool operator !=(ElementId a, ElementId b) => !Equals(a, b);

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Element
    {
        internal Document Document;

        [JsonProperty("Id")]
        internal long IdValue;

        /// <summary>The view (sheet) that owns the element, as title blocks and viewports are owned.</summary>
        [JsonProperty("OwnerViewId")]
        internal long OwnerViewIdValue;

        [JsonProperty]
        internal BuiltInCategory? Category;

        [JsonProperty("Parameters")]
        internal List<Parameter> OwnParameters = new List<Parameter>();

        public ElementId Id => new ElementId(IdValue);

        [JsonProperty]
        public string Name { get; internal set; } = "";

        public ParameterSet Parameters => new ParameterSet(AllParameters());

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            parameterId == BuiltInParameter.INVALID ? null : AllParameters().FirstOrDefault(p => p.Bip == parameterId);

        public Parameter LookupParameter(string name) => AllParameters().FirstOrDefault(p => p.Name == name);

        internal virtual IEnumerable<Parameter> AllParameters() => OwnParameters;
    }

    public class View : Element
    {
        [JsonProperty]
        public bool IsTemplate { get; internal set; }

        [JsonProperty]
        public ViewType ViewType { get; internal set; }

        [JsonProperty]
        public bool CanBePrinted { get; internal set; } = true;
    }

    public class ViewSheet : View
    {
        [JsonProperty]
        public string SheetNumber { get; internal set; } = "";

        /// <summary>A sheet also carries its number and name as built-in parameters.</summary>
        internal override IEnumerable<Parameter> AllParameters() =>
            new[]
            {
                new Parameter(this, "Sheet Number", BuiltInParameter.SHEET_NUMBER, SheetNumber),
                new Parameter(this, "Sheet Name", BuiltInParameter.SHEET_NAME, Name)
            }.Concat(OwnParameters);
    }

    /// <summary>A named set of views; the project file lists their ids.</summary>
    public class ViewSheetSet : Element
    {
        [JsonProperty("Views")]
        internal List<long> ViewIds = new List<long>();

        public ViewSet Views => new ViewSet(ViewIds.Select(id => Document.GetElement(new ElementId(id))).OfType<View>());
    }

    public class FamilyInstance : Element
    {
    }

    public class BrowserOrganization : Element
    {
    }

    public class ViewSet : IEnumerable<View>
    {
        private readonly List<View> _views;

        internal ViewSet(IEnumerable<View> views)
        {
            _views = views.ToList();
        }

        public IEnumerator<View> GetEnumerator() => _views.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ElementSet
    {
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> _parameters;

        internal ParameterSet(IEnumerable<Parameter> parameters)
        {
            _parameters = parameters.ToList();
        }

        public IEnumerator<Parameter> GetEnumerator() => _parameters.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// One value of an element: a string, or a number, which is a length in feet (the internal
    /// unit) and shows in millimetres in a metric project, in inches otherwise. No value: HasValue false.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Parameter
    {
        internal Element Owner;

        [JsonProperty]
        internal string Name;

        [JsonProperty("BuiltInParameter")]
        internal BuiltInParameter Bip = BuiltInParameter.INVALID;

        [JsonProperty]
        internal JToken Value;

        /// <summary>A built-in parameter's id is its negative number; the others get one when the file is read.</summary>
        internal long IdValue;

        private Parameter()
        {
        }

        internal Parameter(Element owner, string name, BuiltInParameter bip, string value)
        {
            Owner = owner;
            Name = name;
            Bip = bip;
            IdValue = (long)bip;
            Value = value;
        }

        public Definition Definition => new InternalDefinition(Name, Bip);

        public ElementId Id => new ElementId(IdValue);

        public bool HasValue => Value != null && Value.Type != JTokenType.Null;

        private bool IsNumber => Value?.Type is JTokenType.Float or JTokenType.Integer;

        public string AsString() => Value?.Type == JTokenType.String ? (string)Value : null;

        public double AsDouble() => IsNumber ? (double)Value : 0;

        public string AsValueString()
        {
            if (!IsNumber) return AsString();
            return Owner.Document.DisplayUnitSystem == DisplayUnit.METRIC
                ? Math.Round(AsDouble() * 304.8).ToString(CultureInfo.InvariantCulture)
                : Math.Round(AsDouble() * 12, 2).ToString(CultureInfo.InvariantCulture) + "\"";
        }
    }

    public abstract class Definition
    {
        internal Definition(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, BuiltInParameter builtInParameter) : base(name)
        {
            BuiltInParameter = builtInParameter;
        }

        public BuiltInParameter BuiltInParameter { get; }
    }
}
