namespace NXOpen
{
	/// <summary>
	/// [自定义对象]顶针: the bill-of-materials entry of an ejector or shot pin. The standard BOM prints
	/// shot pins one row each, numbered in pairs.
	/// </summary>
	internal class EjectorPin : PartInfo
	{
		/// <summary>
		/// None (0) is what the BOM takes for an entry that is no ejector pin; the names are those
		/// of GarviVioTagEjector.xml's Item Type.
		/// </summary>
		internal enum Types
		{
			None,
			Normal,
			ShotPin,
			ShotPin90
		}

		protected EjectorPin() { }

		protected override void Init()
		{
			// Integers: 1 Type, after PartInfoBase's slots.
			base.Init();
			this.Integers.Capacity = 2;
		}

		internal Types Type
		{
			get { return (Types)this.Integers[1]; }
			set { this.Integers[1] = (int)value; }
		}
	}
}
