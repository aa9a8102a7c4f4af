using System.Collections.Generic;
using NXOpen.UserDefinedObjects;

namespace NXOpen
{
	/// <summary>
	/// [自定义对象]零件信息: the bill-of-materials entry of a part, kept in the part.
	/// </summary>
	internal class PartInfo : PartInfoBase
	{
		protected PartInfo() { }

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
