using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Lib;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Localization;
using LanvoRo.Windows;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Autodesk.AutoCAD.Windows.OpenFileDialog;

namespace LanvoRo.MergeToModel
{
    public class MergeAndScale
    {
        private readonly CopyScaleModelSpaceService _copyModelSpaceService;
        private List<double> _resultScales;
        private string _exportedDirectory;
        private string _templatePath;
        private string _projectDir;
        private string _fileName;

        public MergeAndScale()
        {
            _copyModelSpaceService = new CopyScaleModelSpaceService();
            _resultScales = new List<double>();
        }

        [CommandMethod(
            "MsScaleMergeModels",
            CommandFlags.Session
        )]
        public void MergeAndScaleDrawings()
        {
            try
            {
                // Đọc dữ liệu từ Json
                ReadLayoutScaleInfo();

                // Tạo dữ liệu để merge
                var selectedFiles = SelectMergingFiles();
                if (!selectedFiles.Any()) return;

                // Nếu user chọn thủ công Tất cả hoặc 1 file 
                // thì thì không có thông tin scale
                if (selectedFiles.Count != _resultScales.Count)
                {
                    _resultScales = Enumerable.Repeat(0.0, selectedFiles.Count).ToList();
                }

                // Tạo file mới từ Template và active nó
                var mainDoc = Application.DocumentManager.MdiActiveDocument;
                if (!mainDoc.IsNamedDrawing)
                {
                    // Fix tạm THỜI (chưa hiểu lắm)
                    mainDoc.CloseAndDiscard();
                }
                var docMng = Application.DocumentManager;
                var mergedDrawingDoc = docMng.Add(_templatePath);
                docMng.MdiActiveDocument = mergedDrawingDoc;

                var progressWindow = new ProgressWindow();
                Application.ShowModelessWindow(progressWindow);

                try
                {
                    using (mergedDrawingDoc.LockDocument())
                    {
                        Point2d insertionPoint = new(0, 0);
                        for (int i = 0; i < selectedFiles.Count; i++)
                        {
                            string filePath = selectedFiles[i];
                            var fileName = Path.GetFileName(filePath);
                            var factor = _resultScales[i];
                            double percent = (double)(i + 1) / selectedFiles.Count * 100d;
                            progressWindow.UpdateProgress(percent,
                                string.Format(TranslationManager.Translate("Msg_MergingFile", "Merging: {0}..."), fileName));
                            using (Database sourceDb = new(false, true))
                            {
                                sourceDb.CloseInput(true);
                                sourceDb.ReadDwgFile(
                                    filePath,
                                    FileShare.ReadWrite,
                                    true,
                                    string.Empty);
                                _copyModelSpaceService.Copy(
                                    sourceDb,
                                    factor,
                                    ref insertionPoint);
                            }
                        }
                        mergedDrawingDoc.Editor.WriteMessage(
                            $"\nSuccessfully merged: {selectedFiles.Count} drawings!");
                    }

                    // Post processing
                    MergeLayers(mergedDrawingDoc, progressWindow);
                    mergedDrawingDoc.SendStringToExecute("._ZOOM _E ", true, false, false);

                    // Có thể nó đc save theo file gốc
                    if (!string.IsNullOrEmpty(_fileName))
                    {
                        var mergedDrawingPath =
                            Path.Combine(Directory.GetParent(_projectDir).FullName, _fileName + "_LTM.dwg");
                        mergedDrawingDoc.Database.SaveAs(mergedDrawingPath, true, DwgVersion.AC1032, null);
                    }

                    // The exported drawings go only once the merged one is saved.
                    DeleteOldFiles();
                }
                catch (System.Exception ex)
                {
                    Debug.WriteLine(ex);
                    MyMsgBox.Show(ex.Message, "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                }
                finally
                {
                    WriteLayoutScaleInfo();
                    progressWindow.Close();
                }
            }
            catch (OperationCanceledException)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nĐã hủy lệnh chọn file.");
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine("\nLỗi: " + ex.Message);
                MyMsgBox.Show(ex.Message, "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
            }
        }

        private void DeleteOldFiles()
        {
            try
            {
                if (_exportedDirectory != null && Directory.Exists(_exportedDirectory))
                    Directory.Delete(_exportedDirectory, true);
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        private List<string> SelectMergingFiles()
        {
            if (_exportedDirectory != null)
            {
                return GetDwgFiles(_exportedDirectory).ToList();
            }

            // Nếu ko có thì dùng command thủ công
            var openFileDialog = new OpenFileDialog(
                "Select DWG files",
                string.Empty,
                "dwg",
                string.Empty,
                OpenFileDialog.OpenFileDialogFlags.AllowMultiple
            );
            var dialogResult = openFileDialog.ShowModal();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                // Sort lại file list
                return openFileDialog.GetFilenames()
                    .OrderBy(s => Regex.Replace(s, @"(\d+)", match => match.Value.PadLeft(10, '0'))).ToList();
            }
            else throw new OperationCanceledException();
        }

        private List<string> GetDwgFiles(string folderPath)
        {
            return Directory.GetFiles(folderPath, "*.dwg", SearchOption.TopDirectoryOnly)
                .Select(f => new FileInfo(f))
                .OrderBy(fi => fi.LastWriteTime)
                .Select(fi => fi.FullName) // Lấy lại đường dẫn file
                .ToList();
        }

        #region Merge Functions (filter - xuất)

        private void MergeLayers(Document doc, ProgressWindow progressWindow)
        {
            var db = doc.Database;
            var ed = doc.Editor;

            var layerMapping = new Dictionary<ObjectId, ObjectId>();
            var layersToDelete = new List<ObjectId>();
            var layersToRename = new Dictionary<ObjectId, string>();

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        var importedLayers = new List<LayerInfo>();
                        var existingLayers = new Dictionary<string, ObjectId>();
                        CollectLayers(db, importedLayers, existingLayers, tr);
                        if (importedLayers.Count == 0) return;

                        BuildMergeMapping(importedLayers, existingLayers, layerMapping, layersToDelete, layersToRename,
                            progressWindow);

                        if (layerMapping.Count > 0)
                        {
                            ApplyLayerMappingToEntities(db, layerMapping, tr, progressWindow);
                        }

                        UpdateProgress(progressWindow, "CLEANUP LAYERS... ", 0, 0);
                        ProcessLayerCleanup(tr, layersToDelete, layersToRename);
                        tr.Commit();
                        ed.WriteMessage($"\nMerged {layerMapping.Count} layers successfully.");
                    }
                    catch (System.Exception ex)
                    {
                        ed.WriteMessage("\nLỗi Merge Layers: " + ex.Message);
                        tr.Abort();
                    }
                }
            }
        }

        private void CollectLayers(
            Database db,
            List<LayerInfo> importedLayers,
            Dictionary<string, ObjectId> existingLayers,
            Transaction tr
        )
        {
            var layerTable = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
            foreach (ObjectId layerId in layerTable)
            {
                var layerRecord = (LayerTableRecord)tr.GetObject(layerId, OpenMode.ForRead);
                if (layerRecord.Name == "0")
                    continue;

                bool isImported = !layerRecord.IsLocked
                                  && db.Clayer != layerRecord.Id
                                  && layerRecord.Name.StartsWith("$")
                                  && layerRecord.Name.Count(c => c == '$') >= 2;

                var layer = new LayerInfo(layerRecord);

                if (isImported)
                    importedLayers.Add(layer);
                else
                {
                    if (!existingLayers.ContainsKey(layer.UniqLayerName))
                        existingLayers.Add(layer.UniqLayerName, layerRecord.Id);
                }
            }
        }

        private void BuildMergeMapping(
            List<LayerInfo> importedLayers,
            Dictionary<string, ObjectId> existingLayers,
            Dictionary<ObjectId, ObjectId> layerMapping,
            List<ObjectId> layersToDelete,
            Dictionary<ObjectId, string> layersToRename,
            ProgressWindow progressWindow
        )
        {
            // 1. Group các input layer giống nhau lại (Hỗ trợ Source Layer chứa trùng lặp)
            var groupedInputLayers = importedLayers.GroupBy(l => l.UniqLayerName);

            int total = groupedInputLayers.Count();
            int current = 0;

            foreach (var item in groupedInputLayers)
            {
                string targetName = item.Key;
                current++;
                UpdateProgress(progressWindow, string.Format(TranslationManager.Translate("Msg_Analyzing", "ANALYZING... {0}"), targetName), current, total);

                // Sort thư mục con theo tăng dần theo phương pháp tự nhiên
                // NaturalSort chuỗi số
                var sortedLayers = item
                        .OrderBy(l => Regex.Replace(l.FullName, @"(\d+)",
                            m => m.Value.PadLeft(10, '0')))
                        .ToList();

                ObjectId initialLayerId;

                if (existingLayers.TryGetValue(targetName, out var matchingOldId))
                {
                    // Nếu tồn tại trong Master -> Tất cả các thư mục con trong group này đều map vào nó
                    initialLayerId = matchingOldId;

                    foreach (var layerInfo in sortedLayers)
                    {
                        layerMapping[layerInfo.Layer.Id] = initialLayerId;
                        layersToDelete.Add(layerInfo.Layer.Id);
                    }
                }
                else
                {
                    // Nếu không tồn tại -> Lấy cái đầu tiên (an toàn nhất) để rename sang tên thường
                    var firstLayer = sortedLayers[0];
                    initialLayerId = firstLayer.Layer.Id;

                    if (!layersToRename.ContainsKey(initialLayerId))
                    {
                        layersToRename.Add(initialLayerId, targetName);
                    }

                    // Các thư mục con sau sẽ map vào thư mục đầu tiên và bị xóa
                    for (int i = 1; i < sortedLayers.Count; i++)
                    {
                        layerMapping[sortedLayers[i].Layer.Id] = initialLayerId;
                        layersToDelete.Add(sortedLayers[i].Layer.Id);
                    }
                }
            }
        }

        private void ApplyLayerMappingToEntities(
            Database db,
            Dictionary<ObjectId, ObjectId> layerMapping,
            Transaction tr,
            ProgressWindow progressWindow
        )
        {
            BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);

            foreach (ObjectId btrId in bt)
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
                if (!btr.IsLayout && btr.IsFromExternalReference)
                    continue;

                foreach (ObjectId entId in btr)
                {
                    Entity ent =
                        (Entity)tr.GetObject(entId, OpenMode.ForRead);

                    if (layerMapping.ContainsKey(ent.LayerId))
                    {
                        ent.UpgradeOpen();
                        ent.LayerId = layerMapping[ent.LayerId];
                    }

                    // A block reference's attributes are owned by it, not by the block.
                    if (ent is BlockReference br)
                    {
                        foreach (ObjectId attId in br.AttributeCollection)
                        {
                            var att = (Entity)tr.GetObject(attId, OpenMode.ForRead);
                            if (!layerMapping.ContainsKey(att.LayerId)) continue;
                            att.UpgradeOpen();
                            att.LayerId = layerMapping[att.LayerId];
                        }
                    }
                }
            }
        }

        private void ProcessLayerCleanup(
            Transaction tr,
            List<ObjectId> layersToDelete,
            Dictionary<ObjectId, string> layersToRename
        )
        {
            foreach (var kvp in layersToRename)
            {
                try
                {
                    var layerRec = (LayerTableRecord)tr.GetObject(kvp.Key, OpenMode.ForWrite);
                    layerRec.Name = kvp.Value;
                }
                catch
                {
                }
            }

            foreach (ObjectId id in layersToDelete)
            {
                try
                {
                    var layerRec = (LayerTableRecord)tr.GetObject(id, OpenMode.ForWrite);
                    if (!layerRec.IsErased) layerRec.Erase(true);
                }
                catch
                {
                }
            }
        }

        private void UpdateProgress(ProgressWindow progressWindow, string message, int current, int total)
        {
            if (progressWindow == null) return;

            progressWindow.Dispatcher.Invoke(() =>
            {
                progressWindow.ProgressBar.Value = current;
                progressWindow.ProgressBar.Maximum = total;

                if (total != 0)
                {
                    progressWindow.TbProgress.Text = $"{message} -> {current}/{total}";
                }
                else
                {
                    progressWindow.TbProgress.Text = message ?? "";
                }
            }, DispatcherPriority.Background);
        }

        #endregion

        #region Json scale read

        private void ReadLayoutScaleInfo()
        {
            try
            {
                var jsonString = File.ReadAllText(AcadAppFolder.ScaleList);
                // Deserialize JSON to a LayoutScale object
                var layoutScaleInfo = JsonConvert.DeserializeObject<LayoutScaleInfo>(jsonString);
                _resultScales = layoutScaleInfo.ScaleFactors;
                _exportedDirectory = layoutScaleInfo.ExportedDirectory;
                _templatePath = layoutScaleInfo.TemplatePath;
                _projectDir = layoutScaleInfo.ProjectDir;
                _fileName = layoutScaleInfo.FileName;
            }
            catch (System.Exception)
            {
            }
        }

        private void WriteLayoutScaleInfo()
        {
            var layoutScaleInfo = new LayoutScaleInfo
            {
                ScaleFactors = [],
                ExportedDirectory = null,
                IsAuto = false,
            };
#if DEBUG
            var jsonString = JsonConvert.SerializeObject(layoutScaleInfo, Formatting.Indented);
#else
            var jsonString = JsonConvert.SerializeObject(layoutScaleInfo);
#endif
            File.WriteAllText(AcadAppFolder.ScaleList, jsonString);
        }

        #endregion
    }
}
