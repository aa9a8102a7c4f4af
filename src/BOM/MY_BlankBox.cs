/*
 * Edits the blank box of one part info through a dialog derived from MY_BlankSize. When shown, it
 * places the orientation at the part info's frame, or at the component's position when the part
 * info selects a single component. It then loads the first PartBlankBox user object that selects
 * this part info, or calls DoShowDown if there is none or lookup fails. On apply it writes the
 * box's blank size and frame back to the part info. It then copies the box's settings onto the
 * boxes of other part infos named in its part-code list, with each copied frame carried into that
 * part info's own frame. EditPartInfo shows the dialog and disposes it.
 */
using System.Linq;
using MyNX;
using MyNX.Numerics;
using NXOpen;
using NXOpen.Assemblies;
using NXOpen.BlockStyler;
using NXOpen.Drawings;
using NXOpen.Services;
using NXOpen.Tools;
using NXOpen.UserDefinedObjects;
using NXOpen.Utilities;
using System;
using System.Collections.Generic;
using System.Reflection;
using OBRELIN.BOM.Common;

namespace OBRELIN.BOM.BOM
{
	internal class MY_BlankBox : MY_BlankSize
	{
		/// <summary>
		/// The part info being edited. It is fixed at construction and is the part every box lookup
		/// and write-back refers to.
		/// </summary>
		private PartInfoBase thePartInfo;
		protected internal MY_BlankBox(PartInfoBase partInfo)
		{
			thePartInfo = partInfo;
			theSession = SessionEx.GetSession();
			theUfSession = SessionEx.GetUFSession();
			theUI = UIEx.GetUI();
		}
		protected override void OnInitialize()
		{
			base.OnInitialize();
			// The selection mode is taken from the part info's own type before any stored box is
			// applied.
			SelectMode = thePartInfo.AskType();
			// Hides the first type option and preselects the block type, so the dialog opens as a
			// block unless a stored box overrides it.
			enum2.EnumVisibility = new int[] { 0, 1, 1 };
			enum2.Value = (int)PartBlankBox.Types.Block;
			string0.Show = true;
			group.Show = true;
			toggle0.Show = false;
			toggle0.Value = false;
			// Body selection accepts several objects anywhere in the assembly.
			selection0.SelectMode = SelectObject.SelectModeType.Multiple;
			selection0.MaximumScopeAsString = "Entire Assembly";
		}

		/// <summary>
		/// Flattens a selection recursively: each part info is replaced by the objects it selects,
		/// and other objects are kept as they are. Duplicates reached through several part infos
		/// appear once.
		/// </summary>
		DisplayableObject[] AskBodies(DisplayableObject[] objs)
		{
			var list = new List<DisplayableObject>();
			foreach (var obj in objs)
			{
				if (obj is PartInfoBase)
				{
					var info = (PartInfoBase)obj;
					list.AddRange(AskBodies(info.GetSelectObject()));
				}
				else
				{
					list.Add(obj);
				}
			}
			return list.Distinct().ToArray();
		}

		protected override void OnShown()
		{
			var work = theSession.Parts.Work;
			mY_SpecifyOrientation0.Origin = (Point3d)thePartInfo.Origin;
			mY_SpecifyOrientation0.Matrix = (Matrix3x3)thePartInfo.Matrix;
			var selectObject = thePartInfo.GetSelectObject();
			// A selection of exactly one component overrides the part info's frame with the
			// component's position and marks the origin as not user-specified.
			if (selectObject.Length == 1 && selectObject[0] is Component)
			{
				IsOriginSpecified = false;
				var componentPosition = ComponentEx.GetComponentPosition((Component)selectObject[0]);
				mY_SpecifyOrientation0.Origin = (Point3d)componentPosition.Origin;
				mY_SpecifyOrientation0.Matrix = (Matrix3x3)componentPosition.Orientation;
			}
			try
			{
				// If several boxes select this part info, only the first one returned is edited.
				PartBlankBox = (from obj in UserObjectManager.AskAllUserObjects<PartBlankBox>(work)
				                where obj.SelectBody.Contains(thePartInfo)
				                select obj).FirstOrDefault();
				if (PartBlankBox != null)
				{
					// The box is displayed only while the dialog is open. Apply and Cancel both
					// turn display off again.
					PartBlankBox.AllowDisplay = true;
					SelectedObjects = AskBodies(PartBlankBox.SelectBody);
					enum2.Value = (int)PartBlankBox.Type;
					integer0.Value = PartBlankBox.SizePrecision;
					OffsetPositive = PartBlankBox.OffsetPositive;
					OffsetNegative = PartBlankBox.OffsetNegative;
					BlankPrecision = PartBlankBox.BlankPrecision;
					string02.Value = PartBlankBox.ConnectionString;
					RefreshDisplay(true);

				}
				else
				{
					DoShowDown();
				}
			}
			catch (Exception ex)
			{
				ex.Data.Clear();
				DoShowDown();
			}
			// Recorded after all orientation changes above, so the last frame matches what the
			// dialog shows.
			theLastCSys = Oriention;
		}

		/// <summary>
		/// Resolves the comma-separated part codes to work-part PartInfo objects by exact name
		/// match. With no codes it returns just the given part info. With codes, that part info is
		/// included only if its own name is among them, and codes that match nothing are dropped.
		/// </summary>
		internal PartInfoBase[] GetSelectedPartInfos(PartInfoBase partInfo)
		{
			var list = new List<PartInfoBase>();
			PartInfo[] allPartInfos = UserObjectManager.AskAllUserObjects<PartInfo>(theSession.Parts.Work);
			if (!string.IsNullOrEmpty(partInfo.PartCodesCongregation))
			{
				var partCodes = partInfo.PartCodesCongregation.Split(new[] { ',' });
				// Past 8 codes, both lists are sorted and scanned together, and each search
				// resumes just after the previous hit. For codes "B,A" the order becomes A then B,
				// and a repeated code picks the next part info with the same name rather than the
				// same one again.
				if (partCodes.Length > 8)
				{
					PartInfo[] sortedPartInfos = allPartInfos.OrderBy(obj => obj.Name).ToArray();
					List<string> sortedCodes = partCodes.ToList();
					sortedCodes.Sort();
					int count = sortedPartInfos.Length;
					int startIndex = 0;
					foreach (string code in sortedCodes)
					{
						for (int i = startIndex; i < count; i++)
						{
							if (sortedPartInfos[i].Name == code)
							{
								startIndex = i + 1;
								list.Add(sortedPartInfos[i]);
								break;
							}
						}
					}
				}
				else
				{
					foreach (var partCode in partCodes)
					{
						// Each code takes the first part info with that name, so a repeated code
						// adds that part info twice.
						PartInfo found = allPartInfos.FirstOrDefault(obj => obj.Name == partCode);
						if (found != null)
						{
							list.Add(found);
						}
					}
				}
			}
			else
			{
				list.Add(partInfo);
			}
			return list.ToArray();
		}

		protected override int OnApply()
		{
			// Captured before SetOrientation changes the part info, so it still holds the frame
			// from before the edit, which the transform below needs.
			var cSys = thePartInfo.ToCSys();
			thePartInfo.BlankSize = PartBlankBox.BlankSize;
			thePartInfo.SetOrientation(PartBlankBox.CSys.ToCSys());
			// The edited box is re-pointed at this part info alone, even if it was loaded with a
			// wider selection.
			PartBlankBox.SelectBody = new DisplayableObject[] { thePartInfo };
			PartBlankBox.AllowDisplay = false;
			PartBlankBox.AddItemToDisplay();
			PartBlankBox[] blankBoxes = UserObjectManager.AskAllUserObjects<PartBlankBox>(theSession.Parts.Work);
			PartInfoBase[] selectedPartInfos = GetSelectedPartInfos(thePartInfo);
			for (int i = 0; i < selectedPartInfos.Length; i++)
			{
				var partInfoBase = selectedPartInfos[i];
				// The edited part info is skipped because it was updated above. Part infos without
				// a box of their own are left unchanged.
				if (partInfoBase != thePartInfo)
				{
					var boxMachining = (from obj in blankBoxes
					                    where obj.SelectBody.Contains(partInfoBase)
					                    select obj).FirstOrDefault();
					if (PartBlankBox != null && boxMachining != null)
					{
						// Every writable property, public or not (the blank data is internal), is
						// copied, including SelectBody and CSys. Both are overwritten just below,
						// and properties that throw on set are skipped.
						foreach (var propertyInfo in boxMachining.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
						{
							try
							{
								if (propertyInfo.CanWrite)
								{
									propertyInfo.SetValue(boxMachining, propertyInfo.GetValue(PartBlankBox, null), null);
								}
							}
							catch (Exception ex)
							{
								ex.Data.Clear();
							}
						}
						boxMachining.SelectBody = new DisplayableObject[] { partInfoBase };
						// Builds the target frame from the box frame with Transform, given this
						// part info's pre-edit frame and the other part info's frame.
						CSys targetCSys = PartBlankBox.CSys.ToCSys().Transform(cSys, partInfoBase.ToCSys());
						boxMachining.CSys.SetOrientation(targetCSys);
						partInfoBase.BlankSize = PartBlankBox.BlankSize;
						partInfoBase.SetOrientation(targetCSys);
					}
				}
			}
			// toggle0 is hidden and cleared in OnInitialize, so this delete runs only if something
			// else sets it.
			if (toggle0.Value)
			{
				theSession.UpdateManager.ClearErrorList();
				// Deletion goes through an invisible undo mark and an explicit update pass.
				var markId = theSession.SetUndoMark(Session.MarkVisibility.Invisible, "Delete");
				theSession.UpdateManager.AddToDeleteList(PartBlankBox);
				theSession.UpdateManager.DoUpdate(markId);
			}
			theUfSession.Disp.Refresh();
			return 0;
		}
      
		protected override int OnCancel()
		{
			PartBlankBox.AllowDisplay = false;
			return base.OnCancel();
		}
      
		internal static Selection.Response EditPartInfo(PartInfoBase partInfo)
		{
			// A null part info returns Cancel without opening any dialog.
			var result = Selection.Response.Cancel;
			if (partInfo != null)
			{
				var mY_BlankBox = new MY_BlankBox(partInfo);
				result = mY_BlankBox.ShowAsEdit();
				mY_BlankBox.Dispose();
			}
			return result;
		}
	}
}
