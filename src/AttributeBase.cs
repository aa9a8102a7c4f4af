/*
 * Reads and writes named string user attributes on one wrapped NX object and exposes each as a
 * typed property. Almost every property passes a fixed title to GetStringAttribute or
 * SetStringAttribute. The numeric, enum and size properties parse that text and treat an empty
 * value or "-" as unset. Size properties fall back to parsing the stock-size text and store what
 * they derive, so a first read can write to the object. Placement is kept as a twelve-element
 * string array per title: elements 0–2 hold the origin and 3–11 the orientation. FillAttribute
 * writes "-" into blank string properties, and that is the placeholder the parsing getters skip.
 */
using MyNX;
using MyNX.Numerics;
using NXOpen;
using System;
using System.Text.RegularExpressions;

namespace OBRELIN.BOM
{
	/// <summary>
	/// T is the NX object type whose user attributes are used; all writes go into category OBRELIN
	/// with Update.Option.Later, so no model update runs per write.
	/// </summary>
	internal abstract class AttributeBase<T> where T : NXObject
	{
		private readonly string _attributesTitle = "OBRELIN_ASSEMBIY_ENTITY";

		private readonly string _attributesTitleAsm = "OBRELIN_ASSEMBIY_ENTITY_ASM";

		/// <summary>
		/// Only stores the object; nothing is read until a property is used.
		/// </summary>
		protected AttributeBase(T @object)
		{
			this.AttributeObject = @object;
		}

		/// <summary>
		/// Can be replaced after construction, and every property then reads and writes whichever
		/// object it holds at that moment.
		/// </summary>
		internal T AttributeObject
		{
			get;
			set;
		}

		internal string ProjectTemplate
		{
			get
			{
				// Like the other plain string properties below, a missing attribute or a swallowed
				// read error gives "", and a null value is written as "".
				return this.GetStringAttribute(this.AttributeObject, "DB_PROJECT_TEMPLATE", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PROJECT_TEMPLATE", value, false);
			}
		}

		internal int SpecifySameBodyOrder
		{
			get
			{
				string stringAttribute = this.GetStringAttribute(this.AttributeObject, "DB_SPECIFYBODYORDER", false);
				int result;
				// "-" is the placeholder FillAttribute writes, so it counts as unset like empty
				// text, and both give -1; any other non-numeric text makes int.Parse throw out of
				// the getter.
				if (!string.IsNullOrEmpty(stringAttribute) && stringAttribute != "-")
				{
					result = int.Parse(stringAttribute);
				}
				else
				{
					result = -1;
				}
				return result;
			}
			set
			{
				// Stored as text, so -1 is written as "-1" and parsed back as -1.
				this.SetStringAttribute(this.AttributeObject, "DB_SPECIFYBODYORDER", string.Format("{0}", value), false);
			}
		}

		internal int SameBodyOrder
		{
			get
			{
				// Same parsing rules as SpecifySameBodyOrder, under its own title.
				string stringAttribute = this.GetStringAttribute(this.AttributeObject, "DB_BODYORDER", false);
				int result;
				if (!string.IsNullOrEmpty(stringAttribute) && stringAttribute != "-")
				{
					result = int.Parse(stringAttribute);
				}
				else
				{
					result = -1;
				}
				return result;
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_BODYORDER", string.Format("{0}", value), false);
			}
		}

		internal string Customer
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_CUSTOMER", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_CUSTOMER", value, false);
			}
		}

		internal string Designer
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DBP_DESIGNER", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DBP_DESIGNER", value, false);
			}
		}

		internal string ProjectPath
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_PART_PATH", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PART_PATH", value, false);
			}
		}

		internal string ModelName
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_MODEL", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_MODEL", value, false);
			}
		}

		internal string ProductName
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_PRODUCT_NAME", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PRODUCT_NAME", value, false);
			}
		}

		internal string ProductNumber
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_PRODUCT_NO", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PRODUCT_NO", value, false);
			}
		}

		internal string ModlNumber
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_PART_FILE", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PART_FILE", value, false);
			}
		}

		internal string Checker
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DBP_CHECKER", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DBP_CHECKER", value, false);
			}
		}

		internal string Approver
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DBP_APPROVER", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DBP_APPROVER", value, false);
			}
		}

		internal string Auditor
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DBP_AUDITOR", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DBP_AUDITOR", value, false);
			}
		}

		internal string ParentBlank
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "CPM_PAGE_NUMBER_BAK", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "CPM_PAGE_NUMBER_BAK", value, false);
			}
		}

		internal string FileName
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_FILE_NAME", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_FILE_NAME", value, false);
			}
		}

		internal string MainView
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "MainView", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "MainView", value, false);
			}
		}

		internal string ViewType
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "ViewType", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "ViewType", value, false);
			}
		}

		internal string PartName
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_PART_NAME", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PART_NAME", value, false);
			}
		}

		internal string PartClassify
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_PART_CLASSIFY", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PART_CLASSIFY", value, false);
			}
		}

		internal string PartNo
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_PART_NO", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PART_NO", value, false);
			}
		}

		internal string Parent
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "UP_PARENT_COMPONENT", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "UP_PARENT_COMPONENT", value, false);
			}
		}

		internal string PartNumbe
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_PART_NUMBER", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PART_NUMBER", value, false);
			}
		}

		internal string Materical
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_PART_MATERICAL", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PART_MATERICAL", value, false);
			}
		}

		internal string Process
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_PART_PROCESS", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PART_PROCESS", value, false);
			}
		}

		internal string SurfaceProcess
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_PART_SURFACE_PROCESS", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PART_SURFACE_PROCESS", value, false);
			}
		}

		internal string Purchase
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_PURCHASE_TYPE", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PURCHASE_TYPE", value, false);
			}
		}

		internal string AssembiyEntity
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "OBRELIN_ASSEMBIY_ENTITY", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "OBRELIN_ASSEMBIY_ENTITY", value, false);
			}
		}

		internal string AssembiyEntityAsm
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "OBRELIN_ASSEMBIY_ENTITY_ASM", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "OBRELIN_ASSEMBIY_ENTITY_ASM", value, false);
			}
		}

		internal string Date
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_DATE", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_DATE", value, false);
			}
		}

		internal string ModifiedDate
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_MODIFIED_DATE", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_MODIFIED_DATE", value, false);
			}
		}

		internal string Remarks
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_REMARKS", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_REMARKS", value, false);
			}
		}

		internal string BarcodeNumber
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_BARCODE_NUMBER", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_BARCODE_NUMBER", value, false);
			}
		}

		internal string MachiningType
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_MACHINING_TYPE", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_MACHINING_TYPE", value, false);
			}
		}

		internal string Scale
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "DB_SCALE", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_SCALE", value, false);
			}
		}

		internal double CustomGap
		{
			get
			{
				string stringAttribute = this.GetStringAttribute(this.AttributeObject, "DB_CUSTOM_GAP", false);
				double result;
				// Empty text or "-" gives NaN instead of a number, so callers have to test with
				// double.IsNaN, because any == comparison with NaN is false.
				if (!string.IsNullOrEmpty(stringAttribute) && stringAttribute != "-")
				{
					result = double.Parse(stringAttribute);
				}
				else
				{
					result = double.NaN;
				}
				return result;
			}
			set
			{
				// The text comes from string.Format under the current culture, which is also the
				// culture double.Parse reads with.
				this.SetStringAttribute(this.AttributeObject, "DB_CUSTOM_GAP", string.Format("{0}", value), false);
			}
		}

		internal double CustomGapX
		{
			get
			{
				// Same empty or "-" to NaN rule as CustomGap, one title per axis; CustomGapY and
				// CustomGapZ follow it as well.
				string stringAttribute = this.GetStringAttribute(this.AttributeObject, "DB_CUSTOM_GAP_X", false);
				double result;
				if (!string.IsNullOrEmpty(stringAttribute) && stringAttribute != "-")
				{
					result = double.Parse(stringAttribute);
				}
				else
				{
					result = double.NaN;
				}
				return result;
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_CUSTOM_GAP_X", string.Format("{0}", value), false);
			}
		}

		internal double CustomGapY
		{
			get
			{
				string stringAttribute = this.GetStringAttribute(this.AttributeObject, "DB_CUSTOM_GAP_Y", false);
				double result;
				if (!string.IsNullOrEmpty(stringAttribute) && stringAttribute != "-")
				{
					result = double.Parse(stringAttribute);
				}
				else
				{
					result = double.NaN;
				}
				return result;
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_CUSTOM_GAP_Y", string.Format("{0}", value), false);
			}
		}

		internal double CustomGapZ
		{
			get
			{
				string stringAttribute = this.GetStringAttribute(this.AttributeObject, "DB_CUSTOM_GAP_Z", false);
				double result;
				if (!string.IsNullOrEmpty(stringAttribute) && stringAttribute != "-")
				{
					result = double.Parse(stringAttribute);
				}
				else
				{
					result = double.NaN;
				}
				return result;
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_CUSTOM_GAP_Z", string.Format("{0}", value), false);
			}
		}

		internal string OnlySize
		{
			get
			{
				return this.GetStringAttribute(this.AttributeObject, "MW_ONLY_SIZE", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "MW_ONLY_SIZE", value, false);
			}
		}

		internal string BlankSize
		{
			get
			{
				// This is the stock-size text that BlankType and every GetSize method parse,
				// looking at its first character and at numbers next to the letters D, L, W and T.
				return this.GetStringAttribute(this.AttributeObject, "MW_STOCK_SIZE", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "MW_STOCK_SIZE", value, false);
			}
		}

		internal string Count
		{
			get
			{
				// Kept as text and never parsed here.
				return this.GetStringAttribute(this.AttributeObject, "DB_PART_QTY", false);
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "DB_PART_QTY", value, false);
			}
		}

		internal AttributeBase<T>.BlankTypes BlankType
		{
			get
			{
				string blankType = this.GetStringAttribute(this.AttributeObject, "DB_BLANK_TYPE", false);
				// Only when no type is stored is it guessed from BlankSize, and the guess is not
				// written back.
				if (string.IsNullOrEmpty(blankType))
				{
					string blankSize = this.BlankSize;
					if (!string.IsNullOrEmpty(blankSize))
					{
						// A leading D or Φ gives "2" (Cylinder), and any other first character
						// gives "1" (Box). For example, "Φ40L90" gives Cylinder and "120L60W30T"
						// gives Box; a BlankSize of "-" left by FillAttribute also gives Box.
						blankType = ((blankSize[0] == 'D' || blankSize[0] == 'Φ') ? "2" : "1");
					}
				}
				AttributeBase<T>.BlankTypes result;
				// A stored "-", or no stored type and an empty BlankSize, gives Unknown. A stored
				// number is cast as is, so values other than 0–2 give a BlankTypes value with no
				// named member.
				if (!string.IsNullOrEmpty(blankType) && blankType != "-")
				{
					result = (AttributeBase<T>.BlankTypes)int.Parse(blankType);
				}
				else
				{
					result = AttributeBase<T>.BlankTypes.Unknown;
				}
				return result;
			}
			set
			{
				// Writes the enum's integer, which is 0–2 for the named members.
				this.SetStringAttribute(this.AttributeObject, "DB_BLANK_TYPE", string.Format("{0}", (int)value), false);
			}
		}

		/// <summary>
		/// Derives X from BlankSize and also stores it under CPM_SIZE_X through the SizeX setter,
		/// so calling it directly overwrites any stored value.
		/// </summary>
		internal string GetSizeX()
		{
			string blankSize = this.BlankSize;
			string sizeX = "";
			// The first alternative needs at least two digits with an optional dot, and the second
			// catches a single digit: "12.5D" gives "12.5" and "8D" gives "8". Only the first
			// match in the text is used.
			Regex regex = new Regex("(?<x>\\d+\\.?\\d+)D|(?<x>\\d+)D");
			// Used only when no number stands before a D; in "120L60W30T" the number before L,
			// "120", becomes X.
			Regex fallbackRegex = new Regex("(?<x>\\d+\\.?\\d+)L|(?<x>\\d+)L");
			if (regex.IsMatch(blankSize))
			{
				sizeX = regex.Match(blankSize).Groups["x"].Value;
			}
			else
			{
				if (fallbackRegex.IsMatch(blankSize))
				{
					sizeX = fallbackRegex.Match(blankSize).Groups["x"].Value;
				}
			}
			// An empty result is stored as empty, so SizeX derives it again on every read until
			// something non-empty is stored.
			this.SizeX = sizeX;
			return sizeX;
		}

		internal string SizeX
		{
			get
			{
				// A stored value wins. Only an empty one triggers GetSizeX, whose result is saved,
				// so the first read of an unset size writes to the object; a stored "-" is
				// returned as is and not derived.
				string stringAttribute = this.GetStringAttribute(this.AttributeObject, "CPM_SIZE_X", false);
				if (string.IsNullOrEmpty(stringAttribute))
				{
					stringAttribute = this.GetSizeX();
				}
				return stringAttribute ?? "";
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "CPM_SIZE_X", value, false);
			}
		}

		internal string GetSizeD()
		{
			string sizeD = "";
			string blankSize = this.BlankSize;
			// Here the number follows the D, so "D30L80" gives "30". With no D the number before L
			// is used, so for "120L60W30T" D comes out as "120", the same as X.
			Regex regex = new Regex("D(?<x>\\d+\\.?\\d+)|D(?<x>\\d+)");
			Regex fallbackRegex = new Regex("(?<x>\\d+\\.?\\d+)L|(?<x>\\d+)L");
			if (regex.IsMatch(blankSize))
			{
				sizeD = regex.Match(blankSize).Groups["x"].Value;
			}
			else
			{
				if (fallbackRegex.IsMatch(blankSize))
				{
					sizeD = fallbackRegex.Match(blankSize).Groups["x"].Value;
				}
			}
			this.SizeD = sizeD;
			return sizeD;
		}

		internal string SizeD
		{
			get
			{
				string stringAttribute = this.GetStringAttribute(this.AttributeObject, "CPM_SIZE_D", false);
				if (string.IsNullOrEmpty(stringAttribute))
				{
					stringAttribute = this.GetSizeD();
				}
				return stringAttribute ?? "";
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "CPM_SIZE_D", value, false);
			}
		}

		internal string GetSizeY()
		{
			string sizeY = "";
			string blankSize = this.BlankSize;
			// The first regex is the same as X's, so a text with a number before D gives that
			// number for both X and Y. Otherwise the number before W is used, "60" for
			// "120L60W30T".
			Regex regex = new Regex("(?<y>\\d+\\.?\\d+)D|(?<y>\\d+)D");
			Regex fallbackRegex = new Regex("(?<y>\\d+\\.?\\d+)W|(?<y>\\d+)W");
			if (regex.IsMatch(blankSize))
			{
				sizeY = regex.Match(blankSize).Groups["y"].Value;
			}
			else
			{
				if (fallbackRegex.IsMatch(blankSize))
				{
					sizeY = fallbackRegex.Match(blankSize).Groups["y"].Value;
				}
			}
			this.SizeY = sizeY;
			return sizeY;
		}

		internal string SizeY
		{
			get
			{
				// Same stored-first, derive-and-save rule as SizeX.
				string stringAttribute = this.GetStringAttribute(this.AttributeObject, "CPM_SIZE_Y", false);
				if (string.IsNullOrEmpty(stringAttribute))
				{
					stringAttribute = this.GetSizeY();
				}
				return stringAttribute ?? "";
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "CPM_SIZE_Y", value, false);
			}
		}

		internal string GetSizeZ()
		{
			string sizeZ = "";
			string blankSize = this.BlankSize;
			// Only the number before T is searched, with no fallback, so "D30L80" yields an empty
			// Z and "120L60W30T" yields "20".
			Regex regex = new Regex("(?<z>\\d+\\.?\\d+)T|(?<z>\\d+)T");
			if (regex.IsMatch(blankSize))
			{
				sizeZ = regex.Match(blankSize).Groups["z"].Value;
			}
			this.SizeZ = sizeZ;
			return sizeZ;
		}

		internal string SizeZ
		{
			get
			{
				string stringAttribute = this.GetStringAttribute(this.AttributeObject, "CPM_SIZE_Z", false);
				if (string.IsNullOrEmpty(stringAttribute))
				{
					stringAttribute = this.GetSizeZ();
				}
				return stringAttribute ?? "";
			}
			set
			{
				this.SetStringAttribute(this.AttributeObject, "CPM_SIZE_Z", value, false);
			}
		}

		internal Point3 Origin
		{
			get
			{
				// Elements 0, 1 and 2 of the Position string array hold X, Y and Z. Reading with
				// isThrowError true sends any element that fails to read or convert into the
				// catch, so the result is the whole origin (0,0,0) rather than a partial point.
				Point3 result;
				try
				{
					result = (Point3)new Point3d
					{
						X = Convert.ToDouble(this.GetStringAttribute("Position", 0, true)),
						Y = Convert.ToDouble(this.GetStringAttribute("Position", 1, true)),
						Z = Convert.ToDouble(this.GetStringAttribute("Position", 2, true))
					};
				}
				catch (Exception)
				{
					result = (Point3)new Point3d(0.0, 0.0, 0.0);
				}
				return result;
			}
			set
			{
				int index = 0;
				foreach (double element in value.GetData())
				{
					// Each value from GetData goes to the next element, starting at 0. Matrix
					// writes from element 3 on, so the two share one array without overlap when
					// GetData gives three values.
					this.SetStringAttribute("Position", string.Format("{0:F12}", element), index++, false);
				}
			}
		}

		internal Point3 Origin2
		{
			get
			{
				// Same layout and fallback as Origin, on the Position2 array.
				Point3 result;
				try
				{
					result = (Point3)new Point3d
					{
						X = Convert.ToDouble(this.GetStringAttribute("Position2", 0, true)),
						Y = Convert.ToDouble(this.GetStringAttribute("Position2", 1, true)),
						Z = Convert.ToDouble(this.GetStringAttribute("Position2", 2, true))
					};
				}
				catch (Exception)
				{
					result = (Point3)new Point3d(0.0, 0.0, 0.0);
				}
				return result;
			}
			set
			{
				int index = 0;
				foreach (double element in value.GetData())
				{
					this.SetStringAttribute("Position2", string.Format("{0:F12}", element), index++, false);
				}
			}
		}

		internal Matrix3 Matrix
		{
			get
			{
				Matrix3 result;
				try
				{
					// Elements 3–11 of Position are passed in that order to the Matrix3
					// constructor.
					int count = 9;
					double[] elements = new double[count];
					for (int i = 0; i < count; i++)
					{
						elements[i] = Convert.ToDouble(this.GetStringAttribute("Position", i + 3, true));
					}
					Matrix3 matrix = new Matrix3(elements);
					// A zero X or Y axis gives no usable frame, so identity is returned. When both
					// are present but Z is zero, Z is rebuilt as XAxis * YAxis. Any read or
					// convert failure also lands on identity in the catch.
					if (matrix.XAxis.IsZero() || matrix.YAxis.IsZero())
					{
						matrix = new Matrix3(new double[]
						{
							1.0,
							0.0,
							0.0,
							0.0,
							1.0,
							0.0,
							0.0,
							0.0,
							1.0
						});
					}
					else
					{
						if (matrix.ZAxis.IsZero())
						{
							matrix.ZAxis = matrix.XAxis * matrix.YAxis;
						}
					}
					result = matrix;
				}
				catch (Exception)
				{
					result = new Matrix3(new double[]
					{
						1.0,
						0.0,
						0.0,
						0.0,
						1.0,
						0.0,
						0.0,
						0.0,
						1.0
					});
				}
				return result;
			}
			set
			{
				// Starts at 3 so the orientation follows the three origin elements in the same
				// array.
				int index = 3;
				foreach (double element in value.GetData())
				{
					this.SetStringAttribute("Position", string.Format("{0:F12}", element), index++, false);
				}
			}
		}

		internal Matrix3 Matrix2
		{
			get
			{
				// Same rules as Matrix, on the Position2 array.
				Matrix3 result;
				try
				{
					int count = 9;
					double[] elements = new double[count];
					for (int i = 0; i < count; i++)
					{
						elements[i] = Convert.ToDouble(this.GetStringAttribute("Position2", i + 3, true));
					}
					Matrix3 matrix = new Matrix3(elements);
					if (matrix.XAxis.IsZero() || matrix.YAxis.IsZero())
					{
						matrix = new Matrix3(new double[]
						{
							1.0,
							0.0,
							0.0,
							0.0,
							1.0,
							0.0,
							0.0,
							0.0,
							1.0
						});
					}
					else
					{
						if (matrix.ZAxis.IsZero())
						{
							matrix.ZAxis = matrix.XAxis * matrix.YAxis;
						}
					}
					result = matrix;
				}
				catch (Exception)
				{
					result = new Matrix3(new double[]
					{
						1.0,
						0.0,
						0.0,
						0.0,
						1.0,
						0.0,
						0.0,
						0.0,
						1.0
					});
				}
				return result;
			}
			set
			{
				int index = 3;
				foreach (double element in value.GetData())
				{
					this.SetStringAttribute("Position2", string.Format("{0:F12}", element), index++, false);
				}
			}
		}

		internal bool PositionIsExist
		{
			get
			{
				// True only when all twelve elements 0–11 of the Position string array exist,
				// which is the origin plus the orientation.
				return this.AttributeObject.HasUserAttribute("Position", NXObject.AttributeType.String, 0) && this.AttributeObject.HasUserAttribute("Position", NXObject.AttributeType.String, 1) && this.AttributeObject.HasUserAttribute("Position", NXObject.AttributeType.String, 2) && this.AttributeObject.HasUserAttribute("Position", NXObject.AttributeType.String, 3) && this.AttributeObject.HasUserAttribute("Position", NXObject.AttributeType.String, 4) && this.AttributeObject.HasUserAttribute("Position", NXObject.AttributeType.String, 5) && this.AttributeObject.HasUserAttribute("Position", NXObject.AttributeType.String, 6) && this.AttributeObject.HasUserAttribute("Position", NXObject.AttributeType.String, 7) && this.AttributeObject.HasUserAttribute("Position", NXObject.AttributeType.String, 8) && this.AttributeObject.HasUserAttribute("Position", NXObject.AttributeType.String, 9) && this.AttributeObject.HasUserAttribute("Position", NXObject.AttributeType.String, 10) && this.AttributeObject.HasUserAttribute("Position", NXObject.AttributeType.String, 11);
			}
		}

		internal bool Position2IsExist
		{
			get
			{
				return this.AttributeObject.HasUserAttribute("Position2", NXObject.AttributeType.String, 0) && this.AttributeObject.HasUserAttribute("Position2", NXObject.AttributeType.String, 1) && this.AttributeObject.HasUserAttribute("Position2", NXObject.AttributeType.String, 2) && this.AttributeObject.HasUserAttribute("Position2", NXObject.AttributeType.String, 3) && this.AttributeObject.HasUserAttribute("Position2", NXObject.AttributeType.String, 4) && this.AttributeObject.HasUserAttribute("Position2", NXObject.AttributeType.String, 5) && this.AttributeObject.HasUserAttribute("Position2", NXObject.AttributeType.String, 6) && this.AttributeObject.HasUserAttribute("Position2", NXObject.AttributeType.String, 7) && this.AttributeObject.HasUserAttribute("Position2", NXObject.AttributeType.String, 8) && this.AttributeObject.HasUserAttribute("Position2", NXObject.AttributeType.String, 9) && this.AttributeObject.HasUserAttribute("Position2", NXObject.AttributeType.String, 10) && this.AttributeObject.HasUserAttribute("Position2", NXObject.AttributeType.String, 11);
			}
		}

		internal CSys Position
		{
			get
			{
				CSys result;
				// If any of the twelve elements is missing, the result is new CSys(). Otherwise
				// Origin and Matrix each still apply their own fallback if an element fails to
				// convert.
				if (!this.PositionIsExist)
				{
					result = new CSys();
				}
				else
				{
					result = new CSys(this.Origin, this.Matrix);
				}
				return result;
			}
			set
			{
				// Writes the origin and then the orientation; together they fill elements 0–11, so
				// PositionIsExist then holds when GetData supplies 3 and 9 values.
				this.Origin = value.Origin;
				this.Matrix = value.Orientation;
			}
		}

		internal CSys Position2
		{
			get
			{
				// Same as Position, using the Position2 array and Position2IsExist.
				CSys result;
				if (!this.Position2IsExist)
				{
					result = new CSys();
				}
				else
				{
					result = new CSys(this.Origin2, this.Matrix2);
				}
				return result;
			}
			set
			{
				this.Origin2 = value.Origin;
				this.Matrix2 = value.Orientation;
			}
		}

		internal bool HasAttribute(string title)
		{
			// Index -1 asks for a non-array string attribute, the same form the title-only setters
			// write.
			return this.AttributeObject.HasUserAttribute(title, NXObject.AttributeType.String, -1);
		}

		internal string GetStringAttribute(NXObject obj, string title, bool isThrowError = false)
		{
			NXObject.AttributeType type = NXObject.AttributeType.String;
			string result;
			try
			{
				// The existence test makes a missing title give "" without an exception. Any other
				// NX error is swallowed into "" unless isThrowError is true, and every named
				// string property passes false.
				result = (obj.HasUserAttribute(title, type, -1) ? obj.GetStringUserAttribute(title, -1) : "");
			}
			catch (Exception)
			{
				if (isThrowError)
				{
					throw;
				}
				result = "";
			}
			return result;
		}

		internal string GetIntegerAttribute(NXObject obj, string title, bool isThrowError = false)
		{
			NXObject.AttributeType type = NXObject.AttributeType.Integer;
			string result;
			try
			{
				// Returns the integer as decimal text, or "" when it is absent or an error is
				// swallowed, just like GetStringAttribute.
				result = (obj.HasUserAttribute(title, type, -1) ? obj.GetIntegerUserAttribute(title, -1).ToString() : "");
			}
			catch (Exception)
			{
				if (isThrowError)
				{
					throw;
				}
				result = "";
			}
			return result;
		}

		internal void SetIntegerAttribute(NXObject obj, string title, string value, bool isThrowError = false)
		{
			try
			{
				int integerValue = 0;
				// Text that is not an integer leaves 0, so passing "abc" stores 0 instead of
				// failing.
				int.TryParse(value, out integerValue);
				NXObject.AttributeInformation attributeInformation = new NXObject.AttributeInformation
				{
					Category = "OBRELIN",
					Type = NXObject.AttributeType.Integer,
					Title = title,
					Array = false,
					ArrayElementIndex = -1,
					IntegerValue = integerValue
				};
				// A null obj makes this a no-op.
				obj?.SetUserAttribute(attributeInformation, Update.Option.Later);
			}
			catch (Exception)
			{
				if (isThrowError)
				{
					throw;
				}
			}
		}

		internal void SetStringAttribute(NXObject obj, string title, string value, bool isThrowError = false)
		{
			try
			{
				// A null value is stored as an empty string; the attribute is plain, not an array
				// element.
				NXObject.AttributeInformation attributeInformation = new NXObject.AttributeInformation
				{
					Category = "OBRELIN",
					Type = NXObject.AttributeType.String,
					Title = title,
					Array = false,
					ArrayElementIndex = -1,
					StringValue = (value ?? "")
				};
				obj?.SetUserAttribute(attributeInformation, Update.Option.Later);
			}
			catch (Exception)
			{
				if (isThrowError)
				{
					throw;
				}
			}
		}

		internal void SetStringAttribute(string title, string value, int index, bool isThrowError = false)
		{
			try
			{
				// Writes one element of a string array on AttributeObject. Array is set only for
				// index > -1, so an index of -1 writes a plain attribute instead.
				NXObject.AttributeInformation attributeInformation = new NXObject.AttributeInformation
				{
					Category = "OBRELIN",
					Type = NXObject.AttributeType.String,
					Title = title,
					Array = (index > -1),
					ArrayElementIndex = index,
					StringValue = (value ?? "")
				};
				this.AttributeObject?.SetUserAttribute(attributeInformation, Update.Option.Later);
			}
			catch (Exception)
			{
				if (isThrowError)
				{
					throw;
				}
			}
		}

		internal string GetStringAttribute(string title, int index, bool isThrowError = false)
		{
			string result;
			try
			{
				// Unlike the title-only overload, there is no existence test first, and errors go
				// to the catch. A null AttributeObject yields null rather than "".
				result = this.AttributeObject?.GetUserAttribute(title, NXObject.AttributeType.String, index).StringValue;
			}
			catch (Exception)
			{
				if (isThrowError)
				{
					throw;
				}
				result = "";
			}
			return result;
		}

		internal void FillAttribute()
		{
            // Reflects over the runtime type, so string properties of subclasses are included;
            // NonPublic is needed because the properties here are internal.
            System.Reflection.PropertyInfo[] properties = this.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            foreach (System.Reflection.PropertyInfo propertyInfo in properties)
            {
                if (propertyInfo.PropertyType == typeof(string))
                {
                    try
                    {
                        // Reading a property runs its getter, so a size property may derive and
                        // store a value before this blank check. Only null, empty or whitespace
                        // values become "-".
                        if (string.IsNullOrWhiteSpace((string)propertyInfo.GetValue(this, null)))
                        {
                            propertyInfo.SetValue(this, "-", new object[0]);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A property without a setter, or whose accessors throw, is skipped, and
                        // the error is dropped.
                        ex.Data.Clear();
                    }
                }
            }
        }

		/// <summary>
		/// These are the numbers stored under DB_BLANK_TYPE: 0 Unknown, 1 Box and 2 Cylinder,
		/// matching the "1" and "2" that BlankType guesses.
		/// </summary>
		internal enum BlankTypes
		{
			Unknown,
			Box,
			Cylinder
		}
	}
}
