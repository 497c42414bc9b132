/*
 * Runs a dialog that appears after processing and steps through the active drawing's layouts so
 * the user can check each one. The constructor captures the active document in _doc and fills the
 * labels with translated text. On the button click, the handler reads a delay and closes the
 * dialog. It then shows a progress window and gets the layout names ordered by tab position. With
 * the document locked, it makes each layout current, resets paper-space layouts to a top-down view
 * around their contents, runs a zoom extents and waits the delay.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Localization;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using Microsoft.CSharp.RuntimeBinder;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace LanvoRo.SettingWindow
{
    public partial class SuccessDialog : Window
    {
        /// <summary>
        /// Captured once in the constructor, so every later step works on that document even if
        /// another drawing becomes active.
        /// </summary>
        private Document _doc;

        public SuccessDialog()
        {
            InitializeComponent();
            _doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            SetupLanguage();
        }

        private void SetupLanguage()
        {
            // Each Translate call pairs a resource key with the English text given next to it.
            this.Title = TranslationManager.Translate("Success_WinTitle", "Processing Finished");

            lblMainMsg.Text = TranslationManager.Translate("Success_MainMsg", "Processing finished successfully!");
            lblSubMsg.Text = TranslationManager.Translate("Success_SubMsg", "Please verify the layouts to ensure correct display.");

            lblDelay.Text = TranslationManager.Translate("Success_LblDelay", "Delay per layout:");
            lblMinLimit.Text = TranslationManager.Translate("Success_MinLimit", "(Min: 0.5s)");

            btnAutoCheck.Content = TranslationManager.Translate("Success_BtnCheck", "Check Layouts and Finish");
        }

        private async void BtnAutoCheck_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Read delay
                double delaySeconds = 0.5;
                // Text that fails to parse, or anything under 0.5, becomes 0.5; for example, "3"
                // gives a 3000 ms wait per layout.
                if (!double.TryParse(txtDelay.Text, out delaySeconds) || delaySeconds < 0.5)
                {
                    delaySeconds = 0.5;
                }

                // The handler keeps running after the dialog closes, so the progress window takes
                // over as the visible feedback.
                this.Close();

                ProgressWindow progressWindow = new ProgressWindow();
                // Show rather than ShowDialog is used so the loop below can continue while the
                // window is open.
                progressWindow.Show(); // Non-blocking

                try
                {
                    // Get sorted layouts
                    List<string> layoutNames = GetSortedLayoutNames();
                    int count = 0;

                    // The lock stays held across every await in the loop, because the loop
                    // switches layouts and opens transactions on the document.
                    using (_doc.LockDocument())
                    {
                        // Loop through layouts
                        foreach (string layoutName in layoutNames)
                        {
                            // count is incremented inside the delegate, so with 5 layouts the bar
                            // moves 1, 2, … 5 against a Maximum of 5.
                            progressWindow.Dispatcher.Invoke(() =>
                            {
                                progressWindow.TbProgress.Text = string.Format(TranslationManager.Translate("Msg_Checking", "Checking: {0}"), layoutName);
                                progressWindow.ProgressBar.Maximum = layoutNames.Count;
                                progressWindow.ProgressBar.Value = ++count;
                            }, DispatcherPriority.Background);

                            // Model is made current here too, even though ResetLayoutViewTo2D
                            // later skips it.
                            LayoutManager.Current.CurrentLayout = layoutName;
                            using (Transaction tr = _doc.Database.TransactionManager.StartTransaction())
                            {
                                BlockTable bt = (BlockTable)tr.GetObject(_doc.Database.BlockTableId, OpenMode.ForRead);
                                Layout layout = GetLayoutByName(tr, layoutName);

                                if (layout != null)
                                {
                                    // Only a non-null Layout reaches the view reset;
                                    // GetLayoutByName returns null when the id does not open as a
                                    // Layout.
                                    ResetLayoutViewTo2D(tr, layout);
                                }

                                // The commit runs even when nothing was reset.
                                tr.Commit();
                            }

                            // The zoom runs after the transaction is closed and applies to
                            // whatever view SetCurrentView left.
                            ZoomExtents();

                            // Wait delay
                            await Task.Delay((int)(delaySeconds * 1000));
                        }
                    }

                    MyMsgBox.Show(TranslationManager.Translate("Msg_AutoCheckDone", "Auto check completed!"), TranslationManager.Translate("Common_Info", "Info"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (System.Exception ex)
                {
                    // The first exception stops the remaining layouts; finally still closes the
                    // progress window.
                    MyMsgBox.Show("Error: " + ex.Message, "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                }
                finally
                {
                    progressWindow.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Pairs each layout's name with its TabOrder from the layout dictionary and returns the
        /// names in ascending tab order.
        /// </summary>
        private List<string> GetSortedLayoutNames()
        {
            Database db = _doc.Database;
            List<(string Tab, int Order)> layoutInfo = new List<(string, int)>();

            // The transaction only reads and is disposed without a commit.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary dict = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
                foreach (DBDictionaryEntry entry in dict)
                {
                    Layout layout = (Layout)tr.GetObject(entry.Value, OpenMode.ForRead);
                    layoutInfo.Add((layout.LayoutName, layout.TabOrder));
                }
            }
            // Sắp xếp theo thứ tự Tab (TabOrder) giống AutoCAD
            return layoutInfo.OrderBy(x => x.Order).Select(x => x.Tab).ToList();
        }

        private Layout GetLayoutByName(Transaction tr, string name)
        {
            LayoutManager lm = LayoutManager.Current;
            // The name is resolved through LayoutManager, so it must match an existing layout
            // name.
            ObjectId layoutId = lm.GetLayoutId(name);
            return tr.GetObject(layoutId, OpenMode.ForRead) as Layout;
        }

        public void ZoomExtents()
        {
            try
            {
                // This is a late-bound COM call through dynamic; any failure, including binder
                // errors, is ignored and leaves the view as it was.
                dynamic acadApp = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                acadApp.ZoomExtents();
            }
            catch { }
        }

        private void TxtDelay_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The regex matches any non-digit, so typed characters such as '.' or '-' are rejected
            // and only whole seconds can be typed.
            Regex regex = new Regex("[^0-9]+"); //regex that matches off chars
            e.Handled = regex.IsMatch(e.Text);
        }

        private void TxtDelay_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Fits the editor view of one paper-space layout around its non-viewport entities, falling
        /// back to the paper size or a fixed 420 x 297 box.
        /// </summary>
        private void ResetLayoutViewTo2D(Transaction tr, Layout layout)
        {
            string layoutName = layout.LayoutName;

            // Bỏ qua Model, chỉ xử lý Layout
            if (layoutName.Equals("Model", StringComparison.OrdinalIgnoreCase)) return;

            LayoutManager.Current.CurrentLayout = layoutName;
            Editor ed = _doc.Editor;

            // Lấy kích thước giấy
            Point2d paperSize = layout.PlotPaperSize;

            // --- BƯỚC 1: TÍNH BOUNDING BOX THỦ CÔNG ---
            // (Giải pháp thay thế cho ZoomExtents trong Transaction)

            Point3d minPt = new Point3d(0, 0, 0);
            // The starting box is the sheet from PlotPaperSize and is used when no entity reports
            // bounds.
            Point3d maxPt = new Point3d(paperSize.X, paperSize.Y, 0);

            try
            {
                // Viewports are skipped below, so the box covers only the drawing objects placed
                // directly on the sheet.
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(layout.BlockTableRecordId, OpenMode.ForRead);
                Extents3d combinedExtents = new Extents3d();
                bool hasExtents = false;

                foreach (ObjectId id in btr)
                {
                    // Bỏ qua viewport trong layout (vì chúng ta muốn tính theo nội dung vẽ thật)
                    if (id.ObjectClass.DxfName == "VIEWPORT") continue;

                    Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);

                    // Lấy Bounds (Bao biên)
                    // Lưu ý: Một số entity có thể không lấy được Bounds ngay lập tức nếu file chưa load đủ (dùng Regen hoặc Try-Catch)
                    try
                    {
                        // Entities whose Bounds throws or is empty do not count toward the box.
                        if (ent.Bounds.HasValue)
                        {
                            if (!hasExtents)
                            {
                                // The first box replaces the empty starting extents instead of
                                // being merged into them.
                                combinedExtents = ent.Bounds.Value;
                                hasExtents = true;
                            }
                            else
                                combinedExtents.AddExtents(ent.Bounds.Value);
                        }
                    }
                    catch { }
                }

                // Nếu tìm thấy vật thể, cập nhật MinPt/MaxPt từ vật thể
                if (hasExtents)
                {
                    minPt = combinedExtents.MinPoint;
                    maxPt = combinedExtents.MaxPoint;
                }
            }
            catch { }

            // --- BƯỚC 2: THIẾT LẬP VIEW ---
            using (var view = new ViewTableRecord())
            {
                // Only width is checked below, so a height of 0 with a valid width passes through
                // unchanged.
                double width = Math.Abs(maxPt.X - minPt.X);
                double height = Math.Abs(maxPt.Y - minPt.Y);

                // Xử lý trường hợp Layout trống hoặc quá lớn
                if (width > 1000000 || width < 1 || double.IsNaN(width))
                {
                    // Fallback: Nếu không thấy vật thể, dùng khung giấy A3 hoặc kích thước mặc định
                    width = 420;  // A3 Landscape default
                    // For example, a layout whose objects form one vertical line has width 0 and
                    // gets a 420 x 297 box at the origin.
                    height = 297;
                    minPt = new Point3d(0, 0, 0);
                }

                // Tính tâm
                Point2d center = new Point2d(minPt.X + width * 0.5, minPt.Y + height * 0.5);

                // With min (10, 20), width 400 and height 280, the center is (210, 160) and the
                // view is 440 wide by 308 high.
                view.CenterPoint = center;
                view.Height = height * 1.1; // Zoom out nhẹ 10% cho thoáng
                view.Width = width * 1.1;
                view.ViewDirection = new Vector3d(0, 0, 1); // Nhìn từ trên xuống
                view.Target = new Point3d(center.X, center.Y, 0);
                view.ViewTwist = 0;

                try
                {
                    // Regen redraws with the new view; AutoCAD runtime errors are ignored, leaving
                    // the layout's previous view.
                    ed.SetCurrentView(view);
                    ed.Regen();
                }
                catch (Autodesk.AutoCAD.Runtime.Exception) { }
            }
        }
    }
}
