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

    public enum ViewDuplicateOption
    {
        WithDetailing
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

        public static ElementId InvalidElementId => new ElementId(-1);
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

        /// <summary>Where the element sits on its sheet (feet): a title block's origin, a viewport's centre.</summary>
        [JsonProperty]
        internal XYZ Position = new XYZ(0, 0, 0);

        public ElementId Id => new ElementId(IdValue);

        [JsonProperty]
        public string Name { get; internal set; } = "";

        public ParameterSet Parameters => new ParameterSet(AllParameters());

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            parameterId == BuiltInParameter.INVALID ? null : AllParameters().FirstOrDefault(p => p.Bip == parameterId);

        public Parameter LookupParameter(string name) => AllParameters().FirstOrDefault(p => p.Name == name);

        internal virtual IEnumerable<Parameter> AllParameters() => OwnParameters;

        /// <summary>A copy of the element as the project file holds it, not yet in a document.</summary>
        internal Element Copy()
        {
            var copy = (Element)JObject.FromObject(this, Document.Serializer).ToObject(GetType(), Document.Serializer);
            for (int i = 0; i < OwnParameters.Count; i++)
            {
                copy.OwnParameters[i].Owner = copy;
                copy.OwnParameters[i].IdValue = OwnParameters[i].IdValue;
            }

            return copy;
        }
    }

    public class View : Element
    {
        [JsonProperty]
        public bool IsTemplate { get; internal set; }

        [JsonProperty]
        public ViewType ViewType { get; internal set; }

        [JsonProperty]
        public bool CanBePrinted { get; internal set; } = true;

        /// <summary>A new view like this one, named "&lt;name&gt; Copy &lt;n&gt;", with copies of the elements it owns.</summary>
        public ElementId Duplicate(ViewDuplicateOption duplicateOption)
        {
            var copy = (View)Copy();
            int n = 1;
            while (Document.Elements.Any(e => e is View && e.Name == $"{Name} Copy {n}")) n++;
            copy.Name = $"{Name} Copy {n}";
            Document.Add(copy);
            foreach (Element owned in new FilteredElementCollector(Document, Id).ToElements())
            {
                Element ownedCopy = owned.Copy();
                ownedCopy.OwnerViewIdValue = copy.IdValue;
                Document.Add(ownedCopy);
            }

            return copy.Id;
        }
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

        /// <summary>
        /// A new sheet, "Unnamed", numbered by its id. The project file holds no title block types,
        /// so only a sheet without a title block (InvalidElementId) can be made.
        /// </summary>
        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            if (titleBlockTypeId != ElementId.InvalidElementId)
            {
                throw new Exceptions.ArgumentException($"No title block type {titleBlockTypeId} in this project.");
            }

            var sheet = new ViewSheet { Name = "Unnamed", ViewType = ViewType.DrawingSheet };
            document.Add(sheet);
            sheet.SheetNumber = sheet.IdValue.ToString(CultureInfo.InvariantCulture);
            return sheet;
        }
    }

    /// <summary>A view placed on a sheet (its owner); a view is placed on one sheet at most.</summary>
    public class Viewport : Element
    {
        [JsonProperty("ViewId")]
        internal long ViewIdValue;

        internal Viewport()
        {
            Category = BuiltInCategory.OST_Viewports;
        }

        public ElementId ViewId => new ElementId(ViewIdValue);

        public XYZ GetBoxCenter() => Position;

        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            if (!(document.GetElement(viewSheetId) is ViewSheet) || !(document.GetElement(viewId) is View) ||
                document.Elements.OfType<Viewport>().Any(v => v.ViewIdValue == viewId.Value))
            {
                throw new Exceptions.ArgumentException($"View {viewId} cannot be placed on sheet {viewSheetId}.");
            }

            var viewport = new Viewport { ViewIdValue = viewId.Value, OwnerViewIdValue = viewSheetId.Value, Position = point };
            document.Add(viewport);
            return viewport;
        }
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
