using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using System.Reflection;
using System.Xml.Serialization;

namespace OBRELIN.BOM.BOM
{
    /// <summary>
    /// Table of metric-to-inch rows loaded from a workbook sheet; lookups scan in list order, so
    /// the first match wins when rows repeat.
    /// </summary>
    public class InchConversionCollection : List<InchConversion> , IFromRecordset
    {
        public void FromRecordset(IWorkbook workbook)
        {
            Type type = typeof(InchConversion);
            // The plural sheet name is tried first and the singular name second; when neither
            // sheet exists the collection is left unchanged.
            ISheet sheet = workbook.GetSheet(string.Format("{0}s", type.Name));
            if (sheet == null)
            {
                sheet = workbook.GetSheet(type.Name);
            }
            if (sheet == null)
            {
                return;
            }
            // LastRowNum is a zero-based index, so a sheet that holds only the header row gives 0
            // and nothing is loaded.
            int row_count = sheet.LastRowNum;
            if (row_count < 1)
            {
                return;
            }

            // Row 0 is the header and fixes the column count for every data row. LastCellNum is
            // one past the last cell index, so it equals the number of columns.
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
                // Blank header cells become empty names, and their columns are skipped for every
                // data row.
                fields[j] = fieldName;
            }

            // The bound is inclusive because row_count is the index of the last row, not a count.
            for (int i = 1; i <= row_count; i++)
            {
                InchConversion row = new InchConversion();

                bool valued = false;
                try
                {
                    type = row.GetType();

                    for (int j = 0; j < cell_count; j++)
                    {
                        if (string.IsNullOrWhiteSpace(fields[j])) continue;

                        // A header matches a property name first; when no property has that name,
                        // the XmlAttribute name is tried instead, so a sheet may use either
                        // spelling.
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

                        // Read-only properties and unknown headers are ignored without error, so
                        // extra columns in the sheet do no harm.
                        if (property == null || property.CanWrite == false) continue;

                        string value = "";
                        object temp = GetValueType(sheet.GetRow(i).GetCell(j));
                        if (temp != null)
                        {
                            value = temp.ToString();
                        }
                        // A row is added only when at least one mapped cell holds text. Fully
                        // blank rows are dropped, while rows with unparseable numbers are still
                        // kept.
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
                            // A failed parse leaves the property at its default rather than
                            // zero-filling it. Numeric cells come through as double text, so an
                            // int column holding 3 reads "3" and parses, but 3.5 does not.
                            int intValue = 0;
                            if (int.TryParse(value, out intValue))
                            {
                                property.SetValue(row, intValue, null);
                            }
                        }
                        else if (property.PropertyType == typeof(double))
                        {
                            double doubleValue = 0;
                            if (double.TryParse(value, out doubleValue))
                            {
                                property.SetValue(row, doubleValue, null);
                            }
                        }
                        else if (property.PropertyType == typeof(bool))
                        {
                            bool boolValue = false;
                            // bool.TryParse accepts only "True" or "False", ignoring case. A
                            // Boolean cell gives "True" or "False" through ToString, but text such
                            // as "1" or "yes" leaves the property at its default.
                            if (bool.TryParse(value, out boolValue))
                            {
                                property.SetValue(row, boolValue, null);
                            }
                        }
                    }

                    if (valued)
                        this.Add(row);
                }
                catch (Exception ex)
                {
                    // Any exception skips only the current row, including a missing physical row,
                    // which makes GetRow return null. Loading then carries on with the next row.
                    ex.Data.Clear();
                }
            }
        }

        /// <summary>
        /// Converts a cell to a plain object. Missing cells, blank cells and unreadable cells all
        /// give null, so the caller treats them the same as empty text.
        /// </summary>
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
                            // This changes the cell's type in the workbook itself, so the
                            // in-memory workbook no longer holds the formula after it is read.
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

        [XmlIgnore]
        public InchConversion this[string id]
        {
            get
            {
                foreach (InchConversion item in this)
                {
                    if (item.ID == id)
                    {
                        return item;
                    }
                }
                return null;
            }
            set
            {
                // Replaces the first item with a matching ID, or appends when none matches. The
                // count is taken once, since the loop never adds items.
                for (int i = this.Count, j = 0; j < i; j++)
                {
                    if (this[j].ID == id)
                    {
                        this[j] = value;
                        return;
                    }
                }
                this.Add(value);
            }
        }

        public InchConversion Find(string type, double length)
        {
            foreach (InchConversion item in this)
            {
                // Type must match exactly, including case. Metric must match within 0.001, so
                // 12.0005 finds a row stored as 12.
                if (type == item.Type && Math.Abs(length - item.Metric) < 0.001)
                {
                    return item;
                }
            }
            return null;
        }

        public bool Contains(string type, double length)
        {
            foreach (InchConversion item in this)
            {
                if (type == item.Type && Math.Abs(length - item.Metric) < 0.001)
                {
                    return true;
                }
            }
            return false;
        }

        public string[] GetLocalNameList()
        {
            // Gives entries shaped as ID.Type.Metric, for example "3.M.12".
            return this.Select(obj => string.Format("{0}.{1}.{2}", obj.ID, obj.Type, obj.Metric)).ToArray();
        }

        public string[] ToToolLips()
        {
            List<string> list = new List<string>();
            foreach (InchConversion item in this)
            {
                // The output order matches the collection, so index i in this array belongs to
                // item i, and the same holds for GetLocalNameList.
                list.Add(string.Format("{0}.{1}\"", item.Type, item.Inch));
            }
            return list.ToArray();
        }
    }
}
