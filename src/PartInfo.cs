using System.Collections.Generic;
using System.IO;
using System.Linq;
using NXOpen.Assemblies;
using NXOpen.UF;
using NXOpen.UserDefinedObjects;
using NXOpen.Utilities;

namespace NXOpen
{
	/// <summary>
	/// [自定义对象]零件信息: the bill-of-materials entry of a part, kept in the part.
	/// </summary>
	internal class PartInfo : PartInfoBase
	{
		protected PartInfo() { }

		/// <summary>
		/// A new entry in the same part with this entry's name, fields, objects and orientation.
		/// </summary>
		internal PartInfo CopyPartInfo()
		{
			return CopyPartInfo<PartInfo>();
		}

		/// <summary>
		/// The same as an entry of kind T (e.g. an EjectorPin).
		/// </summary>
		internal T CopyPartInfo<T>() where T : PartInfo
		{
			T copy = UserObjectManager.CreateUserObject<T>((Part)this.OwningPart);
			copy.SetName(this.Name);
			copy.SetSelectObject(this.GetSelectObject());
			copy.SetOrientation(this.ToCSys());
			copy.ID = this.ID;
			copy.CategoryAsString = this.CategoryAsString;
			copy.PartCode = this.PartCode;
			copy.PartName = this.PartName;
			copy.MaterialCode = this.MaterialCode;
			copy.EnglishName = this.EnglishName;
			copy.Material = this.Material;
			copy.Count = this.Count;
			copy.Process = this.Process;
			copy.Specification = this.Specification;
			copy.Comment = this.Comment;
			copy.Supplier = this.Supplier;
			copy.Purchase = this.Purchase;
			copy.BlankSize = this.BlankSize;
			return copy;
		}

		/// <summary>
		/// Makes the file a new component part of the entry's bodies, placed at the entry's frame, under the
		/// display part's component named <paramref name="parent"/> (the display part itself when there is none).
		/// </summary>
		internal Component[] AddComponent2(string fileName, string parent)
		{
			UFSession ufSession = UFSession.GetUFSession();
			Part display = Session.GetSession().Parts.Display;
			Tag parentPart = display.Tag;
			Tag component = Tag.Null;
			ufSession.Obj.CycleObjsInPart(display.Tag, UFConstants.UF_component_type, ref component);
			while (component != Tag.Null && !string.IsNullOrEmpty(parent))
			{
				if (((Component)NXObjectManager.Get(component)).Name == parent)
				{
					parentPart = ((Component)NXObjectManager.Get(component)).Prototype.Tag;
					break;
				}
				ufSession.Obj.CycleObjsInPart(display.Tag, UFConstants.UF_component_type, ref component);
			}
			MyNX.Numerics.CSys csys = this.ToCSys();
			Tag[] objects = this.GetSelectObject().Select(obj => obj.Tag).ToArray();
			ufSession.Assem.CreateComponentPart(parentPart, fileName, "", Path.GetFileNameWithoutExtension(fileName), 1, 1,
				new[] { csys.Origin.X, csys.Origin.Y, csys.Origin.Z },
				new[] { csys.XAxis.X, csys.XAxis.Y, csys.XAxis.Z, csys.YAxis.X, csys.YAxis.Y, csys.YAxis.Z, csys.ZAxis.X, csys.ZAxis.Y, csys.ZAxis.Z },
				objects.Length, objects, out Tag instance);
			return new[] { (Component)NXObjectManager.Get(instance) };
		}

		/// <summary>
		/// Editing the entry edits its blank box.
		/// </summary>
		protected override void OnEdit(UserDefinedEvent eventObject)
		{
			if (this.Equals(eventObject.UserDefinedObject))
			{
				OBRELIN.BOM.BOM.MY_BlankBox.EditPartInfo(this);
			}
		}
	}

	internal static class PartInfoEx
	{
		/// <summary>
		/// Every part entry of the part (PartInfo and its kin), in creation order.
		/// </summary>
		internal static IEnumerable<PartInfoBase> GetModlPartInfos(this Part part)
		{
			return UserObjectManager.AskAllUserObjects<PartInfoBase>(part);
		}
	}
}
