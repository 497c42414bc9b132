/*
 * Chooses paper for a layout through the plot settings validator. The command asks for a plot
 * device and a page height and width in millimeters. Then, in a transaction on the current layout,
 * it tries each media of that device and keeps the one whose printable area holds the page,
 * upright or turned 90 degrees, with the least area difference. It applies that media and reports
 * it. The two public overloads work on a caller's layout: one finds the device by partial name and
 * takes the media closest in area, the other sets device and media by name. Both pick rotation
 * from orientation alone.
 */
using System;
using System.Collections.Specialized;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace LanvoRo.Lib
{
    public class SetLayoutPaper
    {
        public void SetClosestMediaNameCmd()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor editor = doc.Editor;
            PlotSettingsValidator psv = PlotSettingsValidator.Current;

            // Get all device name
            System.Collections.Specialized.StringCollection devs = psv.GetPlotDeviceList();

            editor.WriteMessage("\n--- Plotting Devices ---");
            for (int i = 0; i < devs.Count; i++)
            {
                // Devices are numbered from 1 to match the prompt limits below, so the chosen
                // value minus one indexes the list.
                editor.WriteMessage("\n{0} - {1}", i + 1, devs[i]);
            }
            PromptIntegerOptions pio = new PromptIntegerOptions("\nEnter device number: ")
            {
                // Min & max:
                LowerLimit = 1,
                UpperLimit = devs.Count
            };
            PromptIntegerResult pir = editor.GetInteger(pio);
            // A cancel or any other non-OK status at any of the three prompts ends the command
            // with no change to the layout.
            if (pir.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                return;

            // Get select device name.
            string device = devs[pir.Value - 1];

            // Ask for Height (mm).
            PromptDoubleOptions opts = new PromptDoubleOptions("\nEnter Media Height(mm): ");
            PromptDoubleResult result = editor.GetDouble(opts);
            if (result.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                return;

            double pageHeight = result.Value;

            // Ask for Width (mm).
            var widthOpts = new PromptDoubleOptions("\nEnter Media Width(mm): ");
            var widthResult = editor.GetDouble(widthOpts);
            if (widthResult.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                return;
            double pageWidth = widthResult.Value;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayoutManager lm = LayoutManager.Current;
                // The layout is opened for write because the validator calls below change its plot
                // settings. Only the Commit keeps those changes; leaving the using block without
                // it discards them.
                Layout layout = tr.GetObject(lm.GetLayoutId(lm.CurrentLayout), OpenMode.ForWrite) as Layout;

                setClosestMediaName(psv, device, layout, pageWidth, pageHeight, PlotPaperUnit.Millimeters, true);

                tr.Commit();
            }
        }

        /// <summary>
        /// Writing a response to the command-line editor.
        /// </summary>
        private void setClosestMediaName(PlotSettingsValidator psv, string device, Layout layout, double pageWidth, double pageHeight, PlotPaperUnit units, bool matchPrintableArea)
        {
            psv.SetPlotType(layout, Autodesk.AutoCAD.DatabaseServices.PlotType.Extents);

            psv.SetPlotPaperUnits(layout, units);


            psv.SetUseStandardScale(layout, false);
            psv.SetStdScaleType(layout, StdScaleType.ScaleToFit);

            // The device must be set, and the lists refreshed, before its media names are fetched.
            // The list then holds that device's canonical names.
            psv.SetPlotConfigurationName(layout, device, null);
            psv.RefreshLists(layout);
            StringCollection mediaNameList = psv.GetCanonicalMediaNameList(layout);

            double bestOffset = 0;
            string bestMatch = string.Empty;
            PlotRotation bestRotation = PlotRotation.Degrees000;
            foreach (var mediaName in mediaNameList)
            {
                // Each candidate is made the layout's media so its size and margins can be read
                // back from the layout. The units are set again right after, before that read.
                psv.SetCanonicalMediaName(layout, mediaName);
                psv.SetPlotPaperUnits(layout, units);

                double mWidth = layout.PlotPaperSize.X;
                double mHeight = layout.PlotPaperSize.Y;
                if (matchPrintableArea)
                {
                    // With matchPrintableArea, the margins on both sides are taken off. For
                    // example, a 297 x 420 sheet with 5 on every side leaves 287 x 410.
                    mWidth -= layout.PlotPaperMargins.MinPoint.X +
                                layout.PlotPaperMargins.MaxPoint.X;
                    mHeight -= layout.PlotPaperMargins.MinPoint.Y +
                                layout.PlotPaperMargins.MaxPoint.Y;
                }

                PlotRotation mRotation = PlotRotation.Degrees000;
                // Media too small upright are tried turned. For a 420 x 297 page, a 410 x 287
                // printable area fails upright (410 < 420) and also turned (287 < 420), so it is
                // skipped.
                if ((mWidth < pageWidth) || (mHeight < pageHeight))
                {
                    if ((mWidth < pageHeight) || (mHeight < pageWidth))
                        continue;

                    mRotation = PlotRotation.Degrees090;
                }

                // Closeness is the difference in area only, not in shape. A 594 x 420 area against
                // a 420 x 297 page gives 249480 - 124740 = 124740.
                double curOffset = Math.Abs((mWidth * mHeight) - (pageWidth * pageHeight));
                if ((bestMatch == string.Empty) || (curOffset < bestOffset))
                {
                    bestMatch = mediaName;
                    bestOffset = curOffset;
                    bestRotation = mRotation;

                    if (bestOffset == 0)
                        break;
                }
            }

            var eEd = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // No media of the device holds the page, either way round.
            if (bestMatch == string.Empty)
            {
                // In this case the layout keeps whatever media the loop set last, and its rotation
                // is not changed.
                eEd.WriteMessage("\n - No media of " + device + " fits the page.");
                return;
            }

            // The loop left the layout on the last media it tried, so the best one is set again
            // before the rotation is applied and its display name is read.
            psv.SetCanonicalMediaName(layout, bestMatch);
            psv.SetPlotRotation(layout, bestRotation);
            string localName = psv.GetLocaleMediaName(layout, bestMatch);
            eEd.WriteMessage("\n - Closest Media: " + localName);
            eEd.WriteMessage("\n - Offset: " + bestOffset.ToString());
            eEd.WriteMessage("\n - Rotation: " + bestRotation.ToString());
        }

        public void SetPaperSize(PlotSettingsValidator psv, string printerName, Layout layout, double pageWidth, double pageHeight, bool matchPrintableArea)
        {
            System.Collections.Specialized.StringCollection PlotDeviceList = psv.GetPlotDeviceList();
            string devName = null;

            // We want to find if our printer name match any of the entries.
            foreach (string deviceName in PlotDeviceList)
            {
                // This is a case-sensitive substring match. The first device in list order that
                // contains printerName is used; if none does, the method returns without changes.
                if (deviceName.Contains(printerName))
                {
                    devName = deviceName;
                    break;
                }
            }

            if (string.IsNullOrEmpty(devName))
                return;

            // We now select the Device.
            psv.SetPlotConfigurationName(layout, devName, null);

            // We compare all the media available in the PlotSetting.
            System.Collections.Specialized.StringCollection mediaList = psv.GetCanonicalMediaNameList(layout);

            double curOffset = 0;
            string curMatch = string.Empty;
            double mWidth = 0;
            double mHeight = 0;
            PlotRotation curRotation = PlotRotation.Degrees000;
            foreach (string mediaName in mediaList)
            {
                // Unlike the command path, sizes are read in the layout's current paper units,
                // since this method sets none, and media smaller than the page are not excluded.
                psv.SetCanonicalMediaName(layout, mediaName);

                mWidth = layout.PlotPaperSize.X;
                mHeight = layout.PlotPaperSize.Y;
                if (matchPrintableArea)
                {
                    mWidth -= layout.PlotPaperMargins.MinPoint.X +
                                layout.PlotPaperMargins.MaxPoint.X;
                    mHeight -= layout.PlotPaperMargins.MinPoint.Y +
                                layout.PlotPaperMargins.MaxPoint.Y;
                }

                double offset = Math.Abs((mWidth * mHeight) - (pageWidth * pageHeight));
                if ((curMatch == string.Empty) || (offset < curOffset))
                {
                    curMatch = mediaName;
                    curOffset = offset;
                    curRotation = PlotRotation.Degrees000;
                    // Rotation depends only on orientation. A portrait page (width < height) on
                    // landscape media, or a landscape or square page on portrait media, is turned
                    // 90 degrees; for example, a 210 x 297 page on 297 x 210 media.
                    if (pageWidth < pageHeight)
                    {
                        if (mWidth > mHeight)
                        {
                            curRotation = PlotRotation.Degrees090;
                        }
                    }
                    else
                    {
                        if (mWidth < mHeight)
                        {
                            curRotation = PlotRotation.Degrees090;
                        }
                    }

                    // Stops at the first exact area match, since nothing can beat it. Otherwise
                    // every media is tried, and the best is set again after the loop.
                    if (curOffset == 0)
                        break;
                }
            }

            psv.SetCanonicalMediaName(layout, curMatch);
            psv.SetPlotRotation(layout, curRotation);
        }

        public void SetPaperSize(PlotSettingsValidator psv, string printerName, Layout layout, double pageWidth, double pageHeight, string mediaName)
        {
            // Device and media are set together by name, with no search. The size read next is the
            // media's full size, with margins not removed.
            psv.SetPlotConfigurationName(layout, printerName, mediaName);

            PlotRotation curRotation = PlotRotation.Degrees000;
            double mWidth = layout.PlotPaperSize.X;
            double mHeight = layout.PlotPaperSize.Y;

            // Same orientation rule as the other overload: a page and media of mismatched
            // orientation give 90 degrees, otherwise 0.
            if (pageWidth < pageHeight)
            {
                if (mWidth > mHeight)
                {
                    curRotation = PlotRotation.Degrees090;
                }
            }
            else
            {
                if (mWidth < mHeight)
                {
                    curRotation = PlotRotation.Degrees090;
                }
            }

            psv.SetPlotRotation(layout, curRotation);
        }
    }
}
