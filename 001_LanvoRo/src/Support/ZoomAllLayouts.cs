/*
 * Sets drawing layouts to plot their extents, centered and scaled to fit, and rebuilds their
 * floating viewports. The constructor that takes a document runs ExtentsLayouts. That method walks
 * every layout from GetSortedLayoutNames under a document lock, one transaction per layout, while
 * a progress window shows the current one. ZoomLayoutsCheck handles only the named layouts in one
 * transaction, then switches to each and awaits a ZOOM All. Both call RecreateViewports inside the
 * open transaction.
 */
using System.Runtime.ExceptionServices;
using System.Security;
using System.Windows.Threading;
using LanvoRo.Windows;

namespace LanvoRo.Support;

/// <summary>
/// Holds the properties read from one viewport before it is erased, so RecreateViewports can build
/// its replacement.
/// </summary>
public class ViewportData
{
    public Point3d CenterPoint { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public Point2d ViewCenter { get; set; }
    public double CustomScale { get; set; }
    public string Layer { get; set; }
    public double TwistAngle { get; set; }
}

public class ZoomAllLayouts
{
    /// <summary>
    /// Does no work; the methods are called directly.
    /// </summary>
    public ZoomAllLayouts()
    {
    }

    /// <summary>
    /// Does all its work at construction, on the given document.
    /// </summary>
    public ZoomAllLayouts(Autodesk.AutoCAD.ApplicationServices.Document mdiActiveDocument)
    {
        ExtentsLayouts(mdiActiveDocument);
    }

    /// <summary>
    /// Every layout is listed highest tab order first, Model included; RecreateViewports skips
    /// Model by name. The transaction only reads, so ending it without Commit loses nothing.
    /// </summary>
    internal List<string> GetSortedLayoutNames(Autodesk.AutoCAD.ApplicationServices.Document doc)
    {
        var db = doc.Database;
        var layoutInfo = new List<(string Name, int TabOrder)>();

        using (var tr = db.TransactionManager.StartTransaction())
        {
            var layoutDict = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
            foreach (DBDictionaryEntry entry in layoutDict)
            {
                var layout = (Layout)tr.GetObject(entry.Value, OpenMode.ForRead);
                layoutInfo.Add((layout.LayoutName, layout.TabOrder));
            }
        }

        return layoutInfo.OrderByDescending(x => x.TabOrder).Select(x => x.Name).ToList();
    }
    
    /// <summary>
    /// Looks the name up through the current document's layout manager, not the transaction's
    /// database.
    /// </summary>
    private Layout? GetLayoutByName(Transaction tr, string name)
    {
        LayoutManager layoutMgr = LayoutManager.Current;
        ObjectId layoutId = layoutMgr.GetLayoutId(name);
        // Opened for write: the plot settings validator changes the layout.
        return tr.GetObject(layoutId, OpenMode.ForWrite) as Layout;
    }

    public void ExtentsLayouts(Autodesk.AutoCAD.ApplicationServices.Document mdiActiveDocument)
    {
        // The window closes in the finally block whether the loop ends or throws. Any exception is
        // swallowed, so a failure ends the run at that layout without a message.
        var handlerWindow = new ProgressWindow();
        try
        {
            Editor ed = mdiActiveDocument.Editor;
            handlerWindow.Show();
            List<string> layoutNames = GetSortedLayoutNames(mdiActiveDocument);
            using (mdiActiveDocument.LockDocument())
            {
                int count = 0;
                foreach (string? layoutName in layoutNames)
                {
                    LayoutManager.Current.CurrentLayout = layoutName;

                    using (Transaction tr = mdiActiveDocument.Database.TransactionManager.StartTransaction())
                    {
                        BlockTable bt =
                            (BlockTable)tr.GetObject(mdiActiveDocument.Database.BlockTableId, OpenMode.ForRead);
                        Layout? layout = GetLayoutByName(tr, layoutName);
                        if (layout != null)
                        {
                            // The maximum is the layout count and the value is the count before
                            // incrementing, so four layouts show 0, 1, 2 and 3 of 4.
                            handlerWindow.Dispatcher.Invoke(() =>
                            {
                                handlerWindow.TbProgress.Text = "Generating layout... -> " + layout.LayoutName;
                                handlerWindow.ProgressBar.Maximum = layoutNames.Count;
                                handlerWindow.ProgressBar.Value = count++;
                            }, DispatcherPriority.Background);
                            LayoutManager.Current.CurrentLayout = layout.LayoutName;
                            PlotSettingsValidator psv = PlotSettingsValidator.Current;
                            // Plot type, centering and scale are set through the validator, and
                            // RefreshLists follows before the viewports are rebuilt.
                            psv.SetPlotType(layout, PlotType.Extents);
                            psv.SetPlotCentered(layout, true);
                            psv.SetStdScaleType(layout, StdScaleType.ScaleToFit);
                            psv.RefreshLists(layout);
                            RecreateViewports(tr, mdiActiveDocument, layout.LayoutName);
                            ed.UpdateScreen();
                            ed.Regen();
                        }

                        // Each layout commits in its own transaction, so layouts done before an
                        // error keep their changes.
                        tr.Commit();
                    }
                }
            }
        }
        catch
        {
        }
        finally
        {
            handlerWindow.Close();
        }
    }

    /// <summary>
    /// On .NET Framework this attribute lets the catch blocks here also receive corrupted-state
    /// exceptions such as access violations.
    /// </summary>
    [HandleProcessCorruptedStateExceptions, SecurityCritical]
    void RecreateViewports(Autodesk.AutoCAD.DatabaseServices.Transaction tr,
        Autodesk.AutoCAD.ApplicationServices.Document doc, string layoutName)
    {
        // The model layout is left alone, and a name missing from the layout dictionary also
        // returns at once.
        if (layoutName.Equals("Model", StringComparison.OrdinalIgnoreCase)) return;

        DBDictionary dict = (DBDictionary)tr.GetObject(doc.Database.LayoutDictionaryId, OpenMode.ForRead);
        if (!dict.Contains(layoutName)) return;

        Layout layout = (Layout)tr.GetObject(dict.GetAt(layoutName), OpenMode.ForRead);
        // Opened for write because viewports are erased from this block and appended to it.
        BlockTableRecord btr =
            (BlockTableRecord)tr.GetObject(layout.BlockTableRecordId, OpenMode.ForWrite);

        var viewportsData = new List<ViewportData>();
        var idsToErase = new List<ObjectId>();

        foreach (ObjectId id in btr)
        {
            if (id.ObjectClass.DxfName == "VIEWPORT")
            {
                // A viewport that fails to open is skipped and left in place.
                try
                {
                    Viewport vp = (Viewport)tr.GetObject(id, OpenMode.ForRead);
                    if (vp.Number != 1) // Go bo Viewport Main (thuong la 1, nhung de can than dung num)
                    {
                        var data = new ViewportData
                        {
                            CenterPoint = vp.CenterPoint,
                            Width = vp.Width,
                            Height = vp.Height,
                            ViewCenter = vp.ViewCenter,
                            CustomScale = vp.CustomScale,
                            Layer = vp.Layer,
                            TwistAngle = vp.TwistAngle
                        };
                        viewportsData.Add(data);
                        idsToErase.Add(id);
                    }
                }
                catch
                {
                    /* ignore */
                }
            }
        }

        // Erasing in a second pass keeps the block unchanged while it is enumerated.
        foreach (ObjectId id in idsToErase)
        {
            try
            {
                Viewport vp = (Viewport)tr.GetObject(id, OpenMode.ForWrite);
                vp.Erase();
            }
            catch
            {
                // A viewport that stays is not made again.
                viewportsData[idsToErase.IndexOf(id)] = null;
            }
        }

        foreach (var data in viewportsData)
        {
            if (data == null) continue;
            try
            {
                using Viewport newVp = new Viewport();
                // Size and position are set before the viewport is appended. The layer starts as
                // "0" and the saved layer is applied last, so if that step fails the viewport
                // stays on "0".
                newVp.CenterPoint = data.CenterPoint;
                newVp.Width = data.Width;
                newVp.Height = data.Height;

                newVp.Layer = "0";
                btr.AppendEntity(newVp);
                tr.AddNewlyCreatedDBObject(newVp, true);
                // View settings are applied once the viewport is in the database. A zero, negative
                // or infinite scale is not copied, so the new viewport keeps its own scale.
                try
                {
                    newVp.ViewCenter = data.ViewCenter;
                    newVp.TwistAngle = data.TwistAngle;
                    if (data.CustomScale > 0 && !double.IsInfinity(data.CustomScale))
                    {
                        newVp.CustomScale = data.CustomScale;
                    }
                }
                catch
                {
                    // ignore
                }

                try
                {
                    // The rebuilt viewport is turned on, its grid is turned off, and it is locked.
                    newVp.On = true;
                    newVp.GridOn = false;
                    newVp.Locked = true;
                    newVp.Layer = data.Layer;
                }
                catch (System.Exception)
                {
                    //ignore
                }
            }
            catch (System.Exception)
            {
                //ignore
            }
        }
    }

    /// <summary>
    /// Only layouts whose names appear in layoutNames, compared case-sensitively, get the plot
    /// settings and viewport rebuild. The zooms run after the commit, highest tab order first, each
    /// awaited before the next layout becomes current, and the document lock is held throughout.
    /// Any exception is written to the editor.
    /// </summary>
    public async Task ZoomLayoutsCheck(List<string> layoutNames)
    {
        var acadDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        var database = acadDoc.Database;
        var ed = acadDoc.Editor;
        try
        {
            using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument
                       .LockDocument())
            {
                // Names and tab orders are kept, since the layouts close with the transaction.
                List<(string LayoutName, int TabOrder)> layouts = new List<(string LayoutName, int TabOrder)>();

                using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction =
                       acadDoc.TransactionManager.StartTransaction())
                {
                    // Layouts are opened for write, as the validator changes them.
                    if (transaction.GetObject(database.LayoutDictionaryId, OpenMode.ForWrite) is DBDictionary
                        dbDictionary)
                    {
                        foreach (DBDictionaryEntry dbDictionaryEntry in dbDictionary)
                        {
                            var dbObject = transaction.GetObject(dbDictionaryEntry.Value, OpenMode.ForWrite);

                            if (dbObject is Layout layout)
                            {
                                if (!layoutNames.Contains(layout.LayoutName)) continue;
                                LayoutManager.Current.CurrentLayout = layout.LayoutName;
                                PlotSettingsValidator psv = PlotSettingsValidator.Current;
                                psv.SetPlotType(layout, PlotType.Extents);
                                psv.SetPlotCentered(layout, true);
                                psv.SetStdScaleType(layout, StdScaleType.ScaleToFit);
                                psv.RefreshLists(layout);
                                layouts.Add((layout.LayoutName, layout.TabOrder));

                                RecreateViewports(transaction, acadDoc, layout.LayoutName);
                                ed.UpdateScreen();
                                ed.Regen();
                            }
                        }
                    }

                    transaction.Commit();
                }

                foreach (var layout in layouts.OrderByDescending(layout => layout.TabOrder))
                {
                    LayoutManager.Current.CurrentLayout = layout.LayoutName;
                    await ed.CommandAsync("_.ZOOM", "_all");
                }
            }
        }
        catch (System.Exception e)
        {
            ed.WriteMessage(e.ToString());
        }
    }
}
