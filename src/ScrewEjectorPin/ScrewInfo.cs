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
			// Integers: 1 Type, strings: 7 PartInfoType, after the part entry's own.
			base.Init();
			this.Integers.Capacity = 2;
			this.Strings.Capacity = 8;
		}

		internal Types Type
		{
			get { return (Types)this.Integers[1]; }
			set { this.Integers[1] = (int)value; }
		}

		internal string PartInfoType
		{
			get { return this.Strings[7]; }
			set { this.Strings[7] = value; }
		}
	}
}
