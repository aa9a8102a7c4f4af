using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using System.Reflection;
using System.Xml.Serialization;

namespace OBRELIN.BOM.BOM
{
    /// <summary>
    /// The part types of the library, loaded from the "PieceParts" or "PiecePart" sheet. A group of
    /// them (SteelParts, FactoryParts, StandardParts) shows as the category of its first part.
    /// </summary>
    public class PiecePartCollection : List<PiecePart>, IFromRecordset
    {
        public void FromRecordset(IWorkbook workbook)
        {
            Type type = typeof(PiecePart);
            ISheet sheet = workbook.GetSheet(string.Format("{0}s", type.Name));
            if (sheet == null)
            {
                sheet = workbook.GetSheet(type.Name);
            }
            if (sheet == null)
            {
                return;
            }
            int row_count = sheet.LastRowNum;
            if (row_count < 1)
            {
                return;
            }

            // Row 0 holds the headers: property names or their XmlAttribute names.
            int cell_count = sheet.GetRow(0).LastCellNum;

            string[] fields = new string[cell_count];
            for (int j = 0; j < cell_count; j++)
            {
                string fieldName = "";
                object temp = GetValueType(sheet.GetRow(0).GetCell(j));
                if (temp != null)
                {
                    fieldName = temp.ToString();
                }
                fields[j] = fieldName;
            }

            for (int i = 1; i <= row_count; i++)
            {
                PiecePart row = new PiecePart();

                bool valued = false;
                try
                {
                    type = row.GetType();

                    for (int j = 0; j < cell_count; j++)
                    {
                        if (string.IsNullOrWhiteSpace(fields[j])) continue;

                        PropertyInfo property = type.GetProperty(fields[j]);
                        if (property == null)
                        {
                            foreach (PropertyInfo it in type.GetProperties())
                            {
                                XmlAttributeAttribute xmlAttribute = it.GetCustomAttributes(true).FirstOrDefault(obj => obj is XmlAttributeAttribute) as XmlAttributeAttribute;
                                if (xmlAttribute != null && xmlAttribute.AttributeName == fields[j])
                                {
                                    property = it;
                                    break;
                                }
                            }
                        }

                        if (property == null || property.CanWrite == false) continue;

                        string value = "";
                        object temp = GetValueType(sheet.GetRow(i).GetCell(j));
                        if (temp != null)
                        {
                            value = temp.ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            valued = true;
                        }

                        if (property.PropertyType == typeof(string))
                        {
                            property.SetValue(row, value, null);
                        }
                        else if (property.PropertyType == typeof(int))
                        {
                            int intValue = 0;
                            if (int.TryParse(value, out intValue))
                            {
                                property.SetValue(row, intValue, null);
                            }
                        }
                    }

                    if (valued)
                        this.Add(row);
                }
                catch (Exception ex)
                {
                    // A row that throws, for example a missing physical row, is skipped.
                    ex.Data.Clear();
                }
            }
        }

        static object GetValueType(ICell cell)
        {
            if (cell == null)
                return null;

            try
            {
                switch (cell.CellType)
                {
                    case CellType.Blank:
                        return null;
                    case CellType.Boolean:
                        return cell.BooleanCellValue;
                    case CellType.Numeric:
                        return cell.NumericCellValue;
                    case CellType.String:
                        return cell.StringCellValue;
                    case CellType.Formula:
                        {
                            cell.SetCellType(CellType.String);
                            return cell.StringCellValue;
                        }
                    case CellType.Error:
                        return cell.ErrorCellValue;
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                ex.Data.Clear();
            }
            return null;
        }

        /// <summary>
        /// The part with this code, ignoring case; one of the given category is preferred.
        /// </summary>
        public PiecePart Find(string partCode, string category)
        {
            Func<PiecePart, bool> sameCode = obj => string.Compare(obj.PartCode, partCode, StringComparison.OrdinalIgnoreCase) == 0;
            return this.FirstOrDefault(obj => sameCode(obj) && !string.IsNullOrWhiteSpace(category) && string.Compare(obj.Category, category, StringComparison.OrdinalIgnoreCase) == 0)
                ?? this.FirstOrDefault(sameCode);
        }

        public override string ToString()
        {
            return this.Count > 0 ? this[0].Category : "";
        }
    }
}
