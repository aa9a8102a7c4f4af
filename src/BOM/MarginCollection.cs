using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using System.Reflection;
using System.Xml.Serialization;

namespace OBRELIN.BOM.BOM
{
    /// <summary>
    /// Table of machining allowances, one row per process and size range. Rows are loaded from the
    /// "Margins" or "Margin" sheet.
    /// </summary>
    public class MarginCollection : List<Margin> , IFromRecordset
    {
        public void FromRecordset(IWorkbook workbook)
        {
            Type type = typeof(Margin);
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

            // Header row 0 defines the columns, and columns with blank headers are ignored for
            // every row.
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

            // The loop runs to LastRowNum inclusive because LastRowNum is the zero-based index of
            // the last row.
            for (int i = 1; i <= row_count; i++)
            {
                Margin row = new Margin();

                bool valued = false;
                try
                {
                    type = row.GetType();

                    for (int j = 0; j < cell_count; j++)
                    {
                        if (string.IsNullOrWhiteSpace(fields[j])) continue;

                        // An exact property name is tried first, then the XmlAttribute alias, so
                        // either form of the header name works.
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
                        // A row whose mapped cells are all blank is not added. One filled cell is
                        // enough for the row to be kept.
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
                            // An unparseable or empty cell leaves the property at its default
                            // instead of failing the row.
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
                    // A row that throws, for example a missing physical row, is skipped while the
                    // remaining rows still load.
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
                            // This rewrites the formula cell as a string cell in the loaded
                            // workbook, as a side effect of reading it.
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
        public Margin this[string id]
        {
            get
            {
                foreach (Margin item in this)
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
                // Updates the first item whose ID matches, or appends the value if none matches.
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

        public Margin Find(string process, double length)
        {
            foreach (Margin item in this)
            {
                // Process is compared without regard to case. Both range bounds are inclusive, so
                // where ranges touch at a boundary, the row listed first wins. For example, 10
                // matches 0–10 before 10–20.
                if (string.Compare(item.Process, process, StringComparison.OrdinalIgnoreCase) == 0
                    && length >= item.Min && length <= item.Max)
                {
                    return item;
                }
            }
            return null;
        }

        public string[] GetLocalNameList()
        {
            return this.Select(obj => string.Format("{0}.{1}", obj.ID, obj.Process)).ToArray();
        }

        public string[] ToToolLips()
        {
            List<string> list = new List<string>();
            foreach (Margin item in this)
            {
                // Each entry lists the minimum range, maximum range and double-sided allowance,
                // with lines split by "\n". Entries are in the same order as GetLocalNameList.
                list.Add(string.Format("最小范围:{0}MM \n最大范围:{1}MM\n双边余量:{2}", item.Min, item.Max, item.Gap));
            }
            return list.ToArray();
        }
    }
}
