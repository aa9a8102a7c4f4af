/*
 * Wraps the session's display part for attribute access and records its file name on creation.
 */
using NXOpen;
using System.IO;

namespace OBRELIN.BOM
{
	internal class UpDataPart : AttributeBase<Part>
	{
		private UpDataPart(Part part) : base(part)
		{
			// Stores the file name, without folder or extension, under DB_FILE_NAME.
			this.FileName = this.Name;
		}

		internal string Name
		{
			get
			{
				return Path.GetFileNameWithoutExtension(this.AttributeObject.FullPath);
			}
		}

		internal static UpDataPart GetDataPart()
		{
			return new UpDataPart(SessionEx.GetSession().Parts.Display);
		}
	}
}
