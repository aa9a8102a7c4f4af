namespace NXOpen
{
	/// <summary>
	/// The bill-of-materials part entry. Its category is also what a body's DB_BodyType attribute names.
	/// </summary>
	internal abstract class PartInfoBase
	{
		internal enum Categorys
		{
			None,
			Other,
			BodyNormal,
			BodyAux,
			CostUnit,
			LocateMirror,
			Mirror,
			Splitter,
			StiffenerLpt,
			StiffenerPlt,
			板材,
			型材,
			外购,
			标准件,
			定制件,
			辅助件,
			M_修边类
		}
	}
}
