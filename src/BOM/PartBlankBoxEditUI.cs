/*
 * Implements the edit dialog for a PartBlankBox on top of MY_BlankSize. Edit_PartBlankBox creates
 * the dialog, assigns the box, shows it in edit mode and disposes it. OnShown loads the box's
 * links, coordinate system and settings into the controls. OnApply writes the box's blank size and
 * orientation to each linked PartInfo, then copies the box's settings into the boxes of parts
 * whose names appear in that PartInfo's comma-separated code list, mapping the orientation into
 * each target part. It can also delete the edited box.
 */
using NXOpen;
using NXOpen.UserDefinedObjects;
using System;
using System.Linq;
using System.Collections.Generic;

namespace OBRELIN.BOM.BOM
{
    /// <summary>
    /// 坯料编辑界面
    /// </summary>
    class PartBlankBoxEditUI : MY_BlankSize
    {
        /// <summary>
        /// 新建的界面构造方程
        /// </summary>
        protected internal PartBlankBoxEditUI()
        {
            // Session handles are stored in fields that OnApply and GetSelectedPartInfos later use
            // to reach the work part and the update manager.
            theSession = NXOpen.SessionEx.GetSession();
            theUfSession = NXOpen.SessionEx.GetUFSession();
            theUI = NXOpen.UIEx.GetUI();
        }
        /// <summary>
        /// 界面创建后调用方法
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            // 窗口
            this.enum2.EnumVisibility = new int[] { 0, 1, 1 };
            this.enum2.Value = (int)PartBlankBox.Types.Block;
            this.string0.Show = true;
            this.group.Show = true;
            // The delete option is hidden and off, so OnApply's deletion branch does not run with
            // these defaults.
            this.toggle0.Show = false;
            this.toggle0.Value = false;

            this.selection0.SelectMode = NXOpen.BlockStyler.SelectObject.SelectModeType.Multiple;
            // Several objects can be selected, from anywhere in the assembly.
            this.selection0.MaximumScopeAsString = "Entire Assembly";   // EntireAssemblies
        }

        /// <summary>
        /// 获取体
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        private DisplayableObject[] AskBodies(DisplayableObject[] objs)
        {
            // Expands each PartInfo into the objects it selects, recursing in case those include
            // further PartInfo objects. Distinct removes duplicates when several records point at
            // the same body.
            List<DisplayableObject> bodies = new List<DisplayableObject>();
            foreach (var body in objs)
            {
                if (body is PartInfo partInfo)
                {
                    bodies.AddRange(this.AskBodies(partInfo.GetSelectObject()));
                }
                else
                {
                    bodies.Add(body);
                }
            }
            return bodies.Distinct().ToArray();
        }
        /// <summary>
        /// 界面显示后调用方法
        /// </summary>
        protected override void OnShown()
        {
            try
            {
                // Without a box, or if loading throws, the dialog calls DoShowDown instead of
                // being filled.
                if (this.PartBlankBox != null)
                {
                    this.SelectedObjects = this.AskBodies(this.PartBlankBox.SelectBody);
                    this.mY_SpecifyOrientation0.Origin = this.PartBlankBox.CSys.Origin;
                    this.mY_SpecifyOrientation0.Matrix = this.PartBlankBox.CSys.Matrix;
                    this.enum2.Value = (int)this.PartBlankBox.Type;
                    this.integer0.Value = this.PartBlankBox.SizePrecision;
                    this.OffsetPositive = this.PartBlankBox.OffsetPositive;
                    this.OffsetNegative = this.PartBlankBox.OffsetNegative;
                    this.BlankPrecision = this.PartBlankBox.BlankPrecision;
                    this.string02.Value = this.PartBlankBox.ConnectionString;
                    // The display is refreshed only after every control holds the box's values.
                    this.RefreshDisplay(true);
                }
                else
                {
                    this.DoShowDown();
                }
            }
            catch (Exception ex)
            {
                ex.Data.Clear();
                this.DoShowDown();
            }
        }

        /// <summary>
        /// 返回待计算的零件信息
        /// </summary>
        /// <param name="partInfo"></param>
        /// <returns></returns>
        internal PartInfo[] GetSelectedPartInfos(PartInfo partInfo)
        {
            // An empty code list returns just the given part. Otherwise, only name matches are
            // returned, which include the given part only if its own name is listed. Codes with no
            // matching part are skipped.
            List<PartInfo> resultPartInfos = new List<PartInfo>();
            var partInfos = NXOpen.UserDefinedObjects.UserObjectManager.AskAllUserObjects<PartInfo>(theSession.Parts.Work);
            if (!string.IsNullOrEmpty(partInfo.PartCodesCongregation))
            {
                var partCodes = partInfo.PartCodesCongregation.Split(',');
                // With more than eight codes the codes and the part infos are both sorted by name,
                // and the part infos scanned once with a moving start index.
                if (partCodes.Length > 8)
                {
                    var partInfoArray = partInfos.OrderBy(obj => obj.Name).ToArray();
                    var partCodeList = partCodes.ToList();
                    partCodeList.Sort();
                    int length = partInfoArray.Length, startIndex = 0;
                    foreach (var partCode in partCodeList)
                    {
                        for(int i = startIndex; i < length; i++)
                        {
                            if (partInfoArray[i].Name == partCode)
                            {
                                startIndex = i + 1;
                                resultPartInfos.Add(partInfoArray[i]);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    foreach (var partCode in partCodes)
                    {
                        var findPartInfo = partInfos.FirstOrDefault(obj => obj.Name == partCode);
                        if (findPartInfo != null) resultPartInfos.Add(findPartInfo);
                    }
                }
            }
            else
            {
                resultPartInfos.Add(partInfo);
            }
            return resultPartInfos.ToArray();
        }
        /// <summary>
        /// 确定前的操作
        /// </summary>
        protected override int OnApply()
        {
            // The blank string is read once, before any part is changed, so every linked PartInfo
            // receives the same text.
            string blankString = this.PartBlankBox.BlankSize;
            foreach (var obj in this.PartBlankBox.SelectBody)
            {
                if (obj is PartInfo partInfo1)
                {
                    // 信息
                    MyNX.Numerics.CSys sourceCSys = partInfo1.ToCSys();
                    partInfo1.BlankSize = blankString;
                    partInfo1.SetOrientation(this.PartBlankBox.CSys.ToCSys());
                    // 对象
                    
                    var partBlankBoxes = NXOpen.UserDefinedObjects.UserObjectManager.AskAllUserObjects<PartBlankBox>(theSession.Parts.Work);
                    var partInfos = GetSelectedPartInfos(partInfo1);
                    foreach (var partInfo2 in partInfos)
                    {
                        // The edited part itself was already updated above and is skipped.
                        if (!ReferenceEquals(partInfo2, partInfo1))
                        {
                            // Only the first box linking partInfo2 is updated. Parts without a box
                            // are left unchanged.
                            var findPartBlankBox = partBlankBoxes.FirstOrDefault(blankBox => blankBox.SelectBody.Contains(partInfo2));
                            if (this.PartBlankBox != null && findPartBlankBox != null)
                            {
                                foreach (var property in findPartBlankBox.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                                {
                                    try
                                    {
                                        if (property.CanWrite)
                                        {
                                            // Copying settings (non-public ones too) also copies
                                            // the corners; the link and orientation are reset just
                                            // after so the copy fits its own part.
                                            property.SetValue(findPartBlankBox, property.GetValue(this.PartBlankBox, null), null);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ex.Data.Clear();
                                    }
                                }
                                // The copied settings include the edited box's links, so the link
                                // is replaced to point at this part alone.
                                findPartBlankBox.SelectBody = new NXOpen.PartInfo[] { partInfo2 };
                                // The edited orientation is transformed from the source part's
                                // former coordinate system into partInfo2's. The same result goes
                                // to both the box and the part record.
                                var targetCSys = this.PartBlankBox.CSys.ToCSys().Transform(sourceCSys, partInfo2.ToCSys());
                                findPartBlankBox.CSys.SetOrientation(targetCSys);
                                partInfo2.BlankSize = this.PartBlankBox.BlankSize;
                                partInfo2.SetOrientation(targetCSys);
                            }
                        }                        
                    }
                }
            }
            // 删除对象
            if (this.toggle0.Value)
            {
                // Deletion runs under a visible undo mark named "Delete" and takes effect in
                // DoUpdate.
                theSession.UpdateManager.ClearErrorList();
                var id = theSession.SetUndoMark(NXOpen.Session.MarkVisibility.Visible, "Delete");
                theSession.UpdateManager.AddToDeleteList(new NXObject[] { this.PartBlankBox });
                theSession.UpdateManager.DoUpdate(id);
            }

            // 必须是0
            return 0;
        }
        /// <summary>
        /// 创建编辑UI
        /// </summary>
        internal static Selection.Response Edit_PartBlankBox(PartBlankBox partBlankBox)
        {
            // The using block disposes the dialog after ShowAsEdit returns, and the dialog's
            // response is passed back to the caller.
            using (PartBlankBoxEditUI partBlankBoxEditUI = new PartBlankBoxEditUI())
            {
                partBlankBoxEditUI.PartBlankBox = partBlankBox;
                return partBlankBoxEditUI.ShowAsEdit();
            }
        }
    }
}
