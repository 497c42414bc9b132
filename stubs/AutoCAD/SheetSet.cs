// Stand-in for the host's sheet set COM interop (the add-in reaches it through the AcadInterop
// alias), written for this project's build and tests; it is not Autodesk's library. See
// stubs/README.md.
// A sheet set is kept in memory and saved as the stand-in's own JSON sheet set file (not DST) to
// the file it was created for, when it is created and when it is closed.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace AcSmComponents
{
    public interface IAcSmComponent
    {
        string GetTypeName();

        AcSmDatabase GetDatabase();
    }

    public interface IAcSmFileReference
    {
        void SetFileName(string fileName);
    }

    public interface IAcSmSubset
    {
        IAcSmFileReference GetNewSheetLocation();

        void SetNewSheetLocation(IAcSmFileReference fileRef);

        AcSmAcDbLayoutReference GetDefDwtLayout();

        void SetDefDwtLayout(AcSmAcDbLayoutReference layoutRef);

        void SetPromptForDwt(bool askForDwt);
    }

    public class AcSmSheetSetMgr
    {
        /// <summary>A new sheet set database for the file, saved there at once; an existing file is kept unless overwrite is set.</summary>
        public AcSmDatabase CreateDatabase(string filename, string template, bool bAlwaysCreate)
        {
            if (File.Exists(filename) && !bAlwaysCreate) throw new IOException("The sheet set file exists: " + filename);

            var database = new AcSmDatabase { FileName = filename };
            database.SheetSet = new AcSmSheetSet(database);
            database.Save();
            return database;
        }

        public void Close(AcSmDatabase database) => database.Save();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AcSmDatabase
    {
        internal string FileName;

        [JsonProperty]
        internal AcSmSheetSet SheetSet;

        public AcSmSheetSet GetSheetSet() => SheetSet;

        public string GetFileName() => FileName;

        /// <summary>Nothing else edits the sheet set here, so locking has no one to keep out.</summary>
        public void LockDb(object pObject)
        {
        }

        public void UnlockDb(object pObject, bool bCommit)
        {
        }

        internal void Save() => File.WriteAllText(FileName, JsonConvert.SerializeObject(this, Formatting.Indented));
    }

    /// <summary>What sheets and subsets hold: a name, a description and the components put in it.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class AcSmComponent : IAcSmComponent
    {
        private readonly AcSmDatabase _database;

        internal AcSmComponent(AcSmDatabase database)
        {
            _database = database;
        }

        [JsonProperty]
        internal string Name;

        [JsonProperty]
        internal string Description;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal List<AcSmComponent> Components;

        public string GetTypeName() => GetType().Name;

        public AcSmDatabase GetDatabase() => _database;

        public void SetName(string name) => Name = name;

        public void SetDesc(string desc) => Description = desc;

        public AcSmSheet AddNewSheet(string name, string desc) => new AcSmSheet(_database) { Name = name, Description = desc };

        public AcSmSheet ImportSheet(AcSmAcDbLayoutReference layoutRef) => new AcSmSheet(_database) { Layout = layoutRef };

        /// <summary>Puts the component in before the other one, or first when there is none.</summary>
        public void InsertComponent(IAcSmComponent newComp, IAcSmComponent beforeComp)
        {
            Components = Components ?? new List<AcSmComponent>();
            int index = Components.IndexOf(beforeComp as AcSmComponent);
            Components.Insert(Math.Max(index, 0), (AcSmComponent)newComp);
        }
    }

    public class AcSmSheetSet : AcSmComponent
    {
        internal AcSmSheetSet(AcSmDatabase database) : base(database)
        {
        }

        public IAcSmSubset CreateSubset(string name, string desc)
        {
            var subset = new AcSmSubset(GetDatabase()) { Name = name, Description = desc };
            InsertComponent(subset, null);
            return subset;
        }
    }

    public class AcSmSubset : AcSmComponent, IAcSmSubset
    {
        internal AcSmSubset(AcSmDatabase database) : base(database)
        {
        }

        [JsonProperty]
        internal AcSmFileReference NewSheetLocation = new AcSmFileReference();

        [JsonProperty]
        internal AcSmAcDbLayoutReference DefaultTemplateLayout = new AcSmAcDbLayoutReference();

        [JsonProperty]
        internal bool PromptForTemplate;

        public IAcSmFileReference GetNewSheetLocation() => NewSheetLocation;

        public void SetNewSheetLocation(IAcSmFileReference fileRef) => NewSheetLocation = (AcSmFileReference)fileRef;

        public AcSmAcDbLayoutReference GetDefDwtLayout() => DefaultTemplateLayout;

        public void SetDefDwtLayout(AcSmAcDbLayoutReference layoutRef) => DefaultTemplateLayout = layoutRef;

        public void SetPromptForDwt(bool askForDwt) => PromptForTemplate = askForDwt;
    }

    public class AcSmSheet : AcSmComponent
    {
        internal AcSmSheet(AcSmDatabase database) : base(database)
        {
        }

        [JsonProperty]
        internal string Number;

        [JsonProperty]
        internal string Title;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal AcSmAcDbLayoutReference Layout;

        public void SetNumber(string number) => Number = number;

        public void SetTitle(string title) => Title = title;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AcSmFileReference : IAcSmFileReference
    {
        [JsonProperty]
        internal string FileName;

        public void SetFileName(string fileName) => FileName = fileName;
    }

    /// <summary>Names a layout of a drawing file.</summary>
    public class AcSmAcDbLayoutReference : AcSmFileReference
    {
        [JsonProperty]
        internal string Name;

        /// <summary>Starts the reference for the component it belongs to; it keeps nothing of it.</summary>
        public void InitNew(IAcSmComponent pOwner)
        {
        }

        public void SetName(string name) => Name = name;
    }
}
