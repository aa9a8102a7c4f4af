using System;
using System.Collections.Generic;
using System.Linq;
using MyNX.Numerics;
using NXOpen.Assemblies;
using OBRELIN.BOM;

namespace NXOpen
{
	/// <summary>
	/// The bill-of-materials part entry. Its category is also what a body's DB_BodyType attribute names.
	/// </summary>
	internal abstract class PartInfoBase : NXOpen.UserDefinedObjects.UserObject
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

		/// <summary>
		/// What a library part picks (PiecePart.SelectMode).
		/// </summary>
		internal static class BodySelectModes
		{
			internal const int Single = 1;
			internal const int Combination = 2;
		}

		protected override void Init()
		{
			// Strings: 0 Specification, 1 PartCodesCongregation, 2 PartCode, 3 ID, 4 MaterialCode,
			// 5 EnglishName, 6 Supplier; Integers: 0 out of date. The other fields are user attributes
			// of the attribute object, under the titles AttributeBase reads them with, so a BOM
			// template reaches them. The Type1 links hold the selected bodies or components, the
			// Type4 links the entries a combined entry is made of.
			this.Strings.Capacity = 7;
			this.Integers.Capacity = 1;
		}

		/// <summary>
		/// The bodies or components the entry is made of.
		/// </summary>
		internal DisplayableObject[] GetSelectObject()
		{
			return this.Link1.Select(obj => obj.AssociatedObject).OfType<DisplayableObject>().ToArray();
		}

		internal void SetSelectObject(params DisplayableObject[] objects)
		{
			this.Link1.SetTaggedObjects(objects);
		}

		internal void AddSelectObject(DisplayableObject obj)
		{
			this.SetSelectObject(this.GetSelectObject().Concat(new[] { obj }).ToArray());
		}

		/// <summary>
		/// The library's part codes, which the dialog hands each entry.
		/// </summary>
		internal string[] PartCodes { get; set; }

		/// <summary>
		/// The number the name ends with, e.g. 3 for "P03"; 0 when it ends with none.
		/// </summary>
		internal int AskPartNumber()
		{
			var digits = new string(this.Name.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
			return digits.Length == 0 ? 0 : int.Parse(digits);
		}

		/// <summary>
		/// What the entry is made of, in the select modes of PiecePart.SelectMode: bodies (Single),
		/// a sub-assembly (3) or a single component (0).
		/// </summary>
		internal int AskType()
		{
			var first = this.GetSelectObject().FirstOrDefault();
			if (first is Body) return BodySelectModes.Single;
			return first is Component component && component.GetChildren().Any() ? 3 : 0;
		}

		/// <summary>
		/// The entry's bodies and the body occurrences of its components.
		/// </summary>
		internal IEnumerable<Body> GetAllBodies()
		{
			var objects = this.GetSelectObject();
			return objects.OfType<Body>().Concat(objects.OfType<Component>().SelectMany(obj => obj.GetBodyOccurrences("", "FALSE")));
		}

		/// <summary>
		/// The library part's ID, material code, English name and supplier; null while unset.
		/// </summary>
		internal string ID
		{
			get { return this.Strings[3]; }
			set { this.Strings[3] = value; }
		}

		internal string MaterialCode
		{
			get { return this.Strings[4]; }
			set { this.Strings[4] = value; }
		}

		internal string EnglishName
		{
			get { return this.Strings[5]; }
			set { this.Strings[5] = value; }
		}

		internal string Supplier
		{
			get { return this.Strings[6]; }
			set { this.Strings[6] = value; }
		}

		/// <summary>
		/// The names of the entries that share this entry's blank, comma-separated.
		/// </summary>
		internal string PartCodesCongregation
		{
			get { return this.Strings[1]; }
			set { this.Strings[1] = value; }
		}

		/// <summary>
		/// The entry's frame (the blank's orientation), kept as AttributeBase's Position.
		/// </summary>
		internal Point3 Origin
		{
			get { return this.Attribute.Origin; }
			set { this.Attribute.Origin = value; }
		}

		internal Matrix3 Matrix
		{
			get { return this.Attribute.Matrix; }
			set { this.Attribute.Matrix = value; }
		}

		internal CSys ToCSys()
		{
			return this.Attribute.Position;
		}

		internal void SetOrientation(CSys csys)
		{
			this.Attribute.Position = csys;
		}

		/// <summary>
		/// The category named by CategoryAsString; a name that is no category gives None.
		/// </summary>
		internal Categorys Category
		{
			get { return Enum.TryParse(this.CategoryAsString, true, out Categorys category) ? category : Categorys.None; }
			set { this.CategoryAsString = value.ToString(); }
		}

		internal string CategoryAsString
		{
			get { return this.Attribute.PartClassify; }
			set { this.Attribute.PartClassify = value; }
		}

		internal string Specification
		{
			get { return this.Strings[0]; }
			set { this.Strings[0] = value; }
		}

		internal string PartName
		{
			get { return this.Attribute.PartName; }
			set { this.Attribute.PartName = value; }
		}

		internal string Material
		{
			get { return this.Attribute.Materical; }
			set { this.Attribute.Materical = value; }
		}

		internal string Process
		{
			get { return this.Attribute.Process; }
			set { this.Attribute.Process = value; }
		}

		internal string Comment
		{
			get { return this.Attribute.Remarks; }
			set { this.Attribute.Remarks = value; }
		}

		internal string Purchase
		{
			get { return this.Attribute.Purchase; }
			set { this.Attribute.Purchase = value; }
		}

		internal string BlankSize
		{
			get { return this.Attribute.BlankSize; }
			set { this.Attribute.BlankSize = value; }
		}

		internal int Count
		{
			get { return int.TryParse(this.Attribute.Count, out int count) ? count : 0; }
			set { this.Attribute.Count = value.ToString(); }
		}

		/// <summary>
		/// The object that carries the entry's user attributes: the entry itself.
		/// </summary>
		internal NXObject GetAttributeObject()
		{
			return this;
		}

		/// <summary>
		/// The library part code (PiecePart.PartCode); null for an entry booked against no library part.
		/// </summary>
		internal string PartCode
		{
			get { return this.Strings[2]; }
			set { this.Strings[2] = value; }
		}

		internal bool IsOutOfDate
		{
			get { return this.Integers.GetLogical(0); }
			set { this.Integers.SetLogical(0, value); }
		}

		/// <summary>
		/// The entries a combined entry is made of.
		/// </summary>
		internal PartInfoBase[] LinkObjects
		{
			get { return this.GetLinks(LinkType.Type4).Select(obj => obj.AssociatedObject).OfType<PartInfoBase>().ToArray(); }
			set { this.SetLinks(LinkType.Type4, value.Select(obj => new LinkDefinition { AssociatedObject = obj }).ToArray()); }
		}

		// The head of a BOM: attributes of the part the entry is in.
		internal string MoldSheet { get { return this.PartAttribute("DB_MOLD_SHEET"); } }
		internal string MangeNumber { get { return this.PartAttribute("DB_MANAGE_NO"); } }
		internal string ModelName { get { return new ObjAttribute(this.OwningPart).ModelName; } }
		internal string Customer { get { return new ObjAttribute(this.OwningPart).Customer; } }
		internal string ProductName { get { return new ObjAttribute(this.OwningPart).ProductName; } }
		internal string ProductNumber { get { return new ObjAttribute(this.OwningPart).ProductNumber; } }
		internal string OrderDate { get { return this.PartAttribute("DB_ORDER_DATE"); } }
		internal string RequireDate { get { return this.PartAttribute("DB_REQUIRE_DATE"); } }
		internal string Taker { get { return this.PartAttribute("DB_TAKER"); } }

		private string PartAttribute(string title)
		{
			return new ObjAttribute(this.OwningPart).GetStringAttribute(this.OwningPart, title);
		}

		private ObjAttribute Attribute
		{
			get { return new ObjAttribute(this.GetAttributeObject()); }
		}
	}
}
