using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace OBRELIN.BOM.BOM
{
    /// <summary>
    /// Sheet rows become CustomizedMatch items; columns map to properties by name or by
    /// XmlAttribute name.
    /// </summary>
    public class CustomizedMatchCollection : List<CustomizedMatch>, IFromRecordset
    {
        public void FromRecordset(IWorkbook workbook)
        {
            Type type = typeof(CustomizedMatch);

            // The plural sheet name is tried first, then the bare type name; with neither present
            // the list is left unchanged.
            ISheet sheet = workbook.GetSheet(string.Format("{0}s", type.Name));
            if (sheet == null)
            {
                sheet = workbook.GetSheet(type.Name);
                if (sheet == null) return;
            }

            // LastRowNum is zero-based, so below 1 means only a header row (or none) and nothing
            // is read.
            int rowCount = sheet.LastRowNum;
            if (rowCount < 1) return;

            int cellCount = sheet.GetRow(0).LastCellNum;
            string[] keys = new string[cellCount];
            for (int i = 0; i < cellCount; i++)
            {
                string key = "";
                // Row 0 is the header; an empty header cell leaves its column unmapped.
                var o = GetValueType(sheet.GetRow(0).GetCell(i));
                if (o != null) key = o.ToString();

                keys[i] = key;
            }

            // Inclusive bound, since rowCount is the last row index, not a count.
            for (int i = 1; i <= rowCount; i++)
            {
                var match = new CustomizedMatch();
                bool haveValue = false;

                try
                {
                    type = match.GetType();

                    for (int j = 0; j < cellCount; j++)
                    {
                        if (string.IsNullOrWhiteSpace(keys[j])) continue;

                        // An exact property name wins; the XmlAttribute name is only searched when
                        // no property has the header's name.
                        var prop = type.GetProperty(keys[j]);
                        if (prop == null)
                        {
                            foreach (var p in type.GetProperties())
                            {
                                var attribute = p.GetCustomAttributes(true).FirstOrDefault(obj => obj is XmlAttributeAttribute) as XmlAttributeAttribute;
                                if (attribute != null && attribute.AttributeName == keys[j])
                                {
                                    prop = p;
                                    break;
                                }
                            }
                        }

                        // Unknown or read-only columns are skipped without failing the row.
                        if (prop == null || !prop.CanWrite) continue;

                        string v = "";
                        var o = GetValueType(sheet.GetRow(i).GetCell(j));
                        if (o != null) v = o.ToString();

                        // A row counts as present if any mapped cell is non-blank, even if its
                        // value fails to parse.
                        if (!string.IsNullOrWhiteSpace(v)) haveValue = true;

                        if (prop.PropertyType == typeof(string)) prop.SetValue(match, v, null);
                        else if (prop.PropertyType == typeof(int))
                        {
                            // Unparseable numbers or booleans leave the property at its default
                            // instead of writing zero or false.
                            int iv = 0;
                            if (int.TryParse(v, out iv)) prop.SetValue(match, iv, null);
                        }
                        else if (prop.PropertyType == typeof(double))
                        {
                            double dv = 0;
                            if (double.TryParse(v, out dv)) prop.SetValue(match, dv, null);
                        }
                        else if (prop.PropertyType == typeof(bool))
                        {
                            bool bv = false;
                            if (bool.TryParse(v, out bv)) prop.SetValue(match, bv, null);
                        }
                    }

                    // A row that throws, for example a missing row object giving a null reference,
                    // is dropped and the next row is read.
                    if (haveValue) Add(match);
                }
                catch (Exception e) { e.Data.Clear(); }
            }
        }

        static object GetValueType(ICell cell)
        {
            if (cell == null) return null;

            try
            {
                switch (cell.CellType)
                {
                    case CellType.Unknown:
                    case CellType.Blank:
                        return null;
                    case CellType.Boolean:
                        return cell.BooleanCellValue;
                    case CellType.Error:
                        return cell.ErrorCellValue;
                    case CellType.Formula:
                        // Forcing the formula cell to string type changes the cell in the loaded
                        // workbook, not just the returned value.
                        cell.SetCellType(CellType.String);
                        return cell.StringCellValue;
                    case CellType.Numeric:
                        return cell.NumericCellValue;
                    case CellType.String:
                        return cell.StringCellValue;
                }
            }
            catch (Exception e) { e.Data.Clear(); }

            return null;
        }

        [XmlIgnore]
        public CustomizedMatch this[string id]
        {
            get
            {
                foreach (var item in this)
                {
                    if (item.ID == id) return item;
                }

                return null;
            }

            set
            {
                for (int i = 0, icount = this.Count; i < icount; i++)
                {
                    if (base[i].ID == id)
                    {
                        base[i] = value;

                        return;
                    }
                }

                this.Add(value);
            }
        }
    }
}
