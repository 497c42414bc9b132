using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanvoRo.Lib
{
    /// <summary>
    /// Groups paper space block references by the number in their block name. It renames the first
    /// reference's definition and points the whole group at it.
    /// </summary>
    public class ChangeMTextInBlock
    {
        /// <summary>
        /// Khởi chạy tính năng đồng bộ hóa TitleBlock theo Sheet Number
        /// </summary>
        public static void ChangeTextBlockLayout()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database mainDatabase = doc.Database;
            Editor ed = doc.Editor;

            // Lọc chỉ quét các block dạng INSERT (nằm trên Paper Space)
            TypedValue[] tvs = { new TypedValue((int)DxfCode.Start, "INSERT"),
                                 new TypedValue((int)DxfCode.ViewportVisibility, 1) };

            // Group code 67 equal to 1 limits the selection to paper space. The lock spans the
            // whole transaction because references and definitions are modified.
            using (doc.LockDocument())
            {
                using (Transaction trans = mainDatabase.TransactionManager.StartTransaction())
                {
                    // 1. Quét toàn bộ các block trên Paper Space
                    PromptSelectionResult psr = ed.SelectAll(new SelectionFilter(tvs));
                    // With no selection, the transaction ends uncommitted before anything has
                    // changed.
                    if (psr.Status != PromptStatus.OK) return;

                    // Lấy ra danh sách tất cả Block Reference đang có trên Paper Space
                    var allBlockReferences = psr.Value.GetObjectIds()
                                                      .Select(id => (BlockReference)trans.GetObject(id, OpenMode.ForWrite))
                                                      .ToList();

                    // 2. Gom nhóm (Group) các Block nếu Name của chúng có cùng một con "Số" tạo thành Cặp
                    // Ví dụ: "TitleBlock - 43424245" và "M2042-43424245" sẽ ngồi chung 1 nhóm
                    var brNestedList = allBlockReferences
                        .GroupBy(re => GetNumberId(re.Name))
                        .Select(grp => grp.ToList())
                        .ToList();

                    // 3. Quét và Xử lý từng Nhóm (Block Cha + Block Con / TitleBlock + Main Block)
                    foreach (var brList in brNestedList)
                    {
                        // Groups are never empty, so the first reference always exists and names
                        // the group.
                        BlockReference br = brList.FirstOrDefault(); // Lấy block đại diện trong nhóm
                        string numberId = GetNumberId(br.Name);

                        // References whose name has no number share a null key. That group is
                        // neither renamed nor replaced.
                        if (string.IsNullOrEmpty(numberId)) continue;

                        // Trích xuất Tên cấu trúc như gốc (M20-5012...) hoặc (TitleBlock_...)
                        string tbName = GetTbName(br.Name, numberId);

                        // RENAME: Đổi tên Block Cha (Nếu là TitleBlock)
                        RenameBlock(br.Name, tbName);

                        // REPLACE: Đồng bộ Block Bên trong map vào Block Cha chính
                        foreach (var re in brList)
                        {
                            // Each reference is retargeted to the first reference's definition.
                            // For the first reference itself, both names are equal.
                            ReplaceBlock(mainDatabase, re.Name, br.Name);
                        }
                    }

                    // 4. Làm Trắng Background nền sau khi gom nhóm xong
                    // The first reference of every group is used, including the group without a
                    // number that is skipped above.
                    ChangeMtextBg(trans, brNestedList.Select(brList => brList.FirstOrDefault().BlockTableRecord));

                    // The rename and replace transactions are nested in this one, so their changes
                    // persist only when this commit runs.
                    trans.Commit();
                }
            }
        }

        // Quét lấy Regex dãy số Numbers > 5 chữ số nằm kẹp giữa 2 dấu gạch ngang
        private static string? GetNumberId(string input)
        {
            // The lookarounds keep the hyphens out of the value, and the first run wins.
            // "A-123-45678-B" gives "45678", and four digits never match.
            string pattern = @"(?<=-)\d{5,}(?=-)";
            Match match = Regex.Match(input, pattern);
            if (match.Success)
            {
                return match.Value;
            }
            return null; // Nếu không tìm thấy dãy số (Ví dụ tên Titleblock mẫu)
        }

        private static string GetTbName(string input, string numberId)
        {
            // The first three characters are dropped before searching for the hyphen. For example,
            // "XY_Frame-12345-A" with 12345 gives "Frame-12345".
            string sta = input.Substring(3);
            int index = sta.IndexOf('-');
            if (index != -1)
            {
                return sta.Substring(0, index) + "-" + numberId;
            }
            return $"TitleBlock_{numberId}";
        }

        /// <summary>
        /// The MText background rule: each MText of the blocks loses its background fill.
        /// </summary>
        internal static void ChangeMtextBg(Transaction transaction, IEnumerable<ObjectId> blockIds)
        {
            foreach (var blockId in blockIds)
            {
                BlockTableRecord btr = (BlockTableRecord)transaction.GetObject(blockId, OpenMode.ForRead);
                foreach (var id in btr)
                {
                    // Erased entities are not opened, but entities on locked layers are, for read
                    // and for write.
                    Entity entity = (Entity)id.GetObject(OpenMode.ForRead, false, true);
                    // This is an exact type match, so classes derived from MText are left
                    // unchanged.
                    if (entity.GetType() == typeof(MText))
                    {
                        // Mở ForWrite để có thể sửa đổi, Autodesk bắt buộc cấp Write hoặc Upgrade
                        MText mtext = (MText)transaction.GetObject(id, OpenMode.ForWrite, false, true);
                        mtext.BackgroundFill = false;
                    }
                }
            }
        }

        // Hàm Swap logic tương đương y hệt của PyRevit nhưng code lại theo ngôn ngữ của AutoCAD Database
        private static void ReplaceBlock(Database db, string oldName, string newName)
        {
            // Bắt buộc mở Transaction đẻ thao tác tĩnh cho Update Insert Block
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                //1. Check the block exists
                BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                // Returning here leaves this transaction uncommitted, so this call changes
                // nothing.
                if (!bt.Has(oldName))
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog(oldName + " not found");
                    return;
                }

                //2. Get the blockrecord
                ObjectId oldId = bt[oldName];

                // Nếu tên mới chưa có trên bản vẽ thì chèn từ file dwg ngoài vào

                ObjectId newId;
                if (!bt.Has(newName))
                {
                    // Fallback an toàn nếu Block Mẫu Đích Không tồn tại trên Database
                    try
                    {
                        // A failed lookup, read or insert is reported by the catch below, and the
                        // call returns without retargeting anything.
                        string path = HostApplicationServices.Current.FindFile(newName + ".dwg", db, FindFileHint.Default);
                        using (Database filedb = new(false, true))
                        {
                            filedb.ReadDwgFile(path, FileOpenMode.OpenForReadAndAllShare, true, null);
                            // Chép màng block ngoài vào Database chính
                            newId = db.Insert(newName, filedb, true);
                        }
                    }
                    catch (Exception)
                    {
                        Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog(newName + " not found");
                        return;
                    }
                }
                else
                {
                    newId = bt[newName];
                }

                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(oldId, OpenMode.ForRead);

                // Tương đương FilteredElementCollector of ElementIds (gồm cả nested = true)
                foreach (ObjectId refId in btr.GetBlockReferenceIds(true, true))
                {
                    // With directOnly true, only references placed directly on this definition are
                    // found, not ones reached through other blocks.
                    BlockReference br = (BlockReference)trans.GetObject(refId, OpenMode.ForWrite);
                    // Nhanh chóng swap
                    br.BlockTableRecord = newId;
                }
                trans.Commit();
            }
        }

        // Đổi tên BlockTableRecord trong Database đang làm việc
        private static void RenameBlock(string oldName, string newName)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                if (bt.Has(oldName))
                {
                    // If newName already exists, the rename is skipped without notice.
                    if (!bt.Has(newName))
                    {
                        BlockTableRecord btr = (BlockTableRecord)trans.GetObject(bt[oldName], OpenMode.ForWrite);
                        btr.Name = newName;
                    }
                }
                else
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog($"Block '{oldName}' not found");
                }
                trans.Commit();
            }
        }
    }
}
