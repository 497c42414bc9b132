/*
 * Builds a sheet set file beside the saved active drawing, with one sheet for each paper-space
 * layout. The constructor does all the work through CreateSheetSetManager. That method reads the
 * layout names, clears or sidesteps an old sheet set file, and copies the template from the
 * settings folder. It then opens the copy as a sheet set database, locks it, imports each layout
 * with ImportSheet, unlocks and closes it, and queues a command that opens the result.
 */
namespace LanvoRo.Support;

public class SheetSetManager
{
    /// <summary>
    /// Pairs a layout's tab order with its name, so GetLayoutName can sort by the order and return
    /// only the names.
    /// </summary>
    public class LayoutClass
    {
        public LayoutClass(int layoutOrder, string layoutName)
        {
            LayoutOrder = layoutOrder;
            LayoutName = layoutName;
        }

        public int LayoutOrder { get; set; }
        public string LayoutName { get; set; }
    }

    /// <summary>
    /// Name of both the template in the settings folder and the sheet set file written next to the
    /// drawing.
    /// </summary>
    private readonly string _dstFileName = "Lanvoro_ssm.dst";

    /// <summary>
    /// Creating an instance is enough to do the work. An access failure, such as deleting or
    /// copying in a protected folder, gets its own advice to save elsewhere.
    /// </summary>
    public SheetSetManager()
    {
        try
        {
            CreateSheetSetManager();
        }
        catch (UnauthorizedAccessException e)
        {
            LanvoRoMessageBox.MyMsgBox.Show(
                "Please save the drawing in another location!\n---------------------\nError: " + e.Message,
                "LanvoRo Notification!",
                MessageBoxButton.OK,
                MessageBoxImage.None);
        }
        catch (Exception e)
        {
            LanvoRoMessageBox.MyMsgBox.Show(
                "Unable to generate Sheet Set Manager to this drawing!\n---------------------\nError: " + e.Message,
                "LanvoRo Notification!",
                MessageBoxButton.OK,
                MessageBoxImage.None);
        }
    }

    /// <summary>
    /// True only for a rooted path to an existing file or folder. A path that Path.GetFullPath
    /// rejects throws, and the method returns false.
    /// </summary>
    private static bool IsValidFilePath(string path)
    {
        try
        {
            var fullPath = Path.GetFullPath(path);
            return Path.IsPathRooted(path) && (File.Exists(path) || Directory.Exists(path));
        }
        catch
        {
            return false;
        }
    }

    private void CreateSheetSetManager()
    {
        var document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        var fDocumentName = document.Name;
        bool isValidFilePath = IsValidFilePath(fDocumentName);
        // A name that is not a rooted, existing path, as for a drawing not yet saved to disk,
        // stops here before any file is touched.
        if (!isValidFilePath)
        {
            LanvoRoMessageBox.MyMsgBox.Show("Please save the project first!", string.Empty, MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }

        var layoutNameList = GetLayoutName(document);

        var ed = document.Editor;

        var desFile = Path.Combine(Path.GetDirectoryName(fDocumentName), _dstFileName);
        int i = 0;
        // If the old file is locked, a suffixed name is tried instead, e.g.
        // "Lanvoro_ssm.dst_dup0" and then "_dup1", until a name is free or deletable.
        while (File.Exists(desFile))
        {
            try
            {
                File.Delete(desFile);
                break;
            }
            catch (Exception)
            {
                desFile = Path.Combine(Path.GetDirectoryName(fDocumentName), _dstFileName + $"_dup{i++}");
            }
        }

        // File.Copy needs the target name to be free, which the loop above ensures. The sheet set
        // then starts from the template's contents.
        var fileName = GetDesFile(desFile);
        var manager = new AcadInterop.AcSmSheetSetMgr();
        AcadInterop.AcSmDatabase database = new AcadInterop.AcSmDatabase();

        database = manager.CreateDatabase(fileName, "", true);
        var sheetSet = database.GetSheetSet();
        try
        {
            database.LockDb(database);
            sheetSet.SetName(Path.GetFileNameWithoutExtension(document.Name));
            sheetSet.SetDesc("Sheet Set Object created by LANVORO");
            // Names arrive highest tab order first, so numbering counts down. Three paper layouts
            // with tab orders 1, 2 and 3 are numbered "3", "2" and "1", matching their tab order;
            // each name also serves as description, title and layout.
            var index = layoutNameList.Count;
            foreach (var layoutName in layoutNameList)
            {
                ImportSheet(sheetSet, layoutName, layoutName, ($"{index--}"), fDocumentName, layoutName);
            }
        }
        catch (Autodesk.AutoCAD.Runtime.Exception exc)
        {
            ed.WriteMessage(exc.ToString());
        }
        finally
        {
            // Unlocking with true keeps the edits made so far, even after a failed import, and
            // Close releases the file before it is reopened.
            database.UnlockDb(database, true);
            manager.Close(database);
        }

        // The command is queued for the editor, so it runs after this method returns.
        document.SendStringToExecute($".-opensheetset \"{desFile}\"\r", true, false, false);
    }

    private string GetDesFile(string desFile)
    {
        var sourcedstFile = Path.Combine(AppConfig.Instance.SettingFolder, _dstFileName);
        File.Copy(sourcedstFile, desFile);
        return desFile;
    }

    private string CreateEmptyFile(string desFile)
    {
        File.WriteAllText(desFile, string.Empty);
        return desFile;
    }

    /// <summary>
    /// Adds a named subset. Its new sheets go to newSheetLocation, or to the sheet set file's own
    /// folder when that is null or empty. A template layout is set only when a template path is
    /// given.
    /// </summary>
    private AcadInterop.AcSmSubset CreateSubSheet(AcadInterop.AcSmDatabase sheetSetDatabase, string name,
        string description, string newSheetLocation = "", string newSheetDWTLocation = "", string newSheetDWTLayout = "",
        bool promptForDWT = false)
    {
        AcadInterop.IAcSmSubset subset = sheetSetDatabase.GetSheetSet().CreateSubset(name, description);

        var prefix = Path.GetDirectoryName(sheetSetDatabase.GetFileName());

        AcadInterop.IAcSmFileReference subsetLocation = subset.GetNewSheetLocation();

        if (!string.IsNullOrEmpty(newSheetLocation))
        {
            subsetLocation.SetFileName(newSheetLocation);
        }
        else
        {
            subsetLocation.SetFileName(prefix);
        }

        subset.SetNewSheetLocation(subsetLocation);

        AcadInterop.AcSmAcDbLayoutReference layoutReference = new AcadInterop.AcSmAcDbLayoutReference();
        layoutReference = subset.GetDefDwtLayout();
        if (newSheetDWTLocation != "")
        {
            layoutReference.SetFileName(newSheetDWTLocation);
            layoutReference.SetName(newSheetDWTLayout);
            subset.SetDefDwtLayout(layoutReference);
        }

        subset.SetPromptForDwt(promptForDWT);

        return subset as AcadInterop.AcSmSubset;
    }

    /// <summary>
    /// Creates a blank sheet. It goes into the component when its type name is AcSmSubset,
    /// otherwise into the database's sheet set, and then gets its number and title.
    /// </summary>
    private AcadInterop.AcSmSheet AddSheet(AcadInterop.IAcSmComponent component, string name, string description,
        string title,
        string number)
    {
        AcadInterop.AcSmSheet sheet;

        if (component.GetTypeName() == "AcSmSubset")
        {
            var subset = component as AcadInterop.AcSmSubset;
            sheet = subset.AddNewSheet(name, description);
            subset.InsertComponent(sheet, null);
        }
        else
        {
            sheet = component.GetDatabase().GetSheetSet().AddNewSheet(name, description);
            component.GetDatabase().GetSheetSet().InsertComponent(sheet, null);
        }

        sheet.SetNumber(number);
        sheet.SetTitle(title);

        return sheet;
    }

    /// <summary>
    /// Turns an existing layout of a drawing file into a sheet. InitNew ties the layout reference
    /// to the component before its file and name are set, and placement follows the same subset
    /// test as AddSheet.
    /// </summary>
    private AcadInterop.AcSmSheet ImportSheet(AcadInterop.IAcSmComponent component, string description, string title,
        string number,
        string fileName, string layout)
    {
        AcadInterop.AcSmAcDbLayoutReference sheetLayout = new AcadInterop.AcSmAcDbLayoutReference();
        sheetLayout.InitNew(component);
        sheetLayout.SetFileName(fileName);
        sheetLayout.SetName(layout);
        AcadInterop.AcSmSheet sheet;
        if (component.GetTypeName() == "AcSmSubset")
        {
            var subset = component as AcadInterop.AcSmSubset;
            sheet = subset.ImportSheet(sheetLayout);
            subset.InsertComponent(sheet, null);
        }
        else
        {
            sheet = component.GetDatabase().GetSheetSet().ImportSheet(sheetLayout);
            component.GetDatabase().GetSheetSet().InsertComponent(sheet, null);
        }

        sheet.SetDesc(description);
        sheet.SetTitle(title);
        sheet.SetNumber(number);
        return sheet;
    }


    /// <summary>
    /// Reads every layout under a document lock, leaves out the model layout, and returns the names
    /// highest tab order first.
    /// </summary>
    private List<string> GetLayoutName(Autodesk.AutoCAD.ApplicationServices.Document document)
    {
        var layoutList = new List<LayoutClass>();

        using (document.LockDocument())
        {
            using (Transaction transaction = document.TransactionManager.StartTransaction())
            {
                var dictionary = transaction.GetObject(document.Database.LayoutDictionaryId, OpenMode.ForRead) as
                    DBDictionary;

                foreach (DBDictionaryEntry entry in dictionary)
                {
                    var id = entry.Value;

                    using (var dbObject = transaction.GetObject(id, OpenMode.ForRead))
                    {
                        var layout = dbObject as Layout;

                        if (layout != null)
                        {
                            if (layout.ModelType) continue;
                            layoutList.Add(new LayoutClass(layout.TabOrder, layout.LayoutName));
                        }
                    }
                }

                transaction.Commit();
            }
        }

        return layoutList.OrderByDescending(l => l.LayoutOrder).Select(layout => layout.LayoutName)
            .ToList();
    }
}
