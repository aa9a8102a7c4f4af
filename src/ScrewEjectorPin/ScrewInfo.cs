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
			// Integers: 0 Type. Strings after the part entry's own: 2 PartInfoType.
			base.Init();
			this.Integers.Capacity = 1;
			this.Strings.Capacity = 3;
		}

		internal Types Type
		{
			get { return (Types)this.Integers[0]; }
			set { this.Integers[0] = (int)value; }
		}

		internal string PartInfoType
		{
			get { return this.Strings[2]; }
			set { this.Strings[2] = value; }
		}
	}
}
