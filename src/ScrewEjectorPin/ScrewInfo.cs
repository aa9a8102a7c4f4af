using NXOpen;

namespace OBRELIN.BOM.ScrewEjectorPin
{
	/// <summary>
	/// The bill-of-materials entry of a socket screw that "Tag screws" recognised: a part entry beside PartInfo
	/// that keeps the screw's type.
	/// </summary>
	internal class ScrewInfo : PartInfoBase
	{
		internal enum Types
		{
			None,
			CupHead,
			PlaneHead,
			NoHead
		}

		protected ScrewInfo() { }

		protected override void Init()
		{
			// Integers: 1 Type, after the part entry's own. Strings after the part entry's own: 2 PartInfoType.
			base.Init();
			this.Integers.Capacity = 2;
			this.Strings.Capacity = 3;
		}

		internal Types Type
		{
			get { return (Types)this.Integers[1]; }
			set { this.Integers[1] = (int)value; }
		}

		internal string PartInfoType
		{
			get { return this.Strings[2]; }
			set { this.Strings[2] = value; }
		}
	}
}
