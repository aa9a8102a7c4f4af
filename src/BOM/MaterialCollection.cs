using System;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using System.Reflection;
using System.Xml.Serialization;

namespace OBRELIN.BOM.BOM
{
    /// <summary>
    /// Table of materials loaded from the "Materials" or "Material" sheet. Lookups are by
    /// LocalName, and the first match wins.
    /// </summary>
    public class MaterialCollection : List<Material> , IFromRecordset
    {
        public void FromRecordset(IWorkbook workbook)
        {
            Type type = typeof(Material);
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

            // The width of the header row fixes how many columns are read from every data row, so
            // cells beyond it are ignored.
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

            // The loop includes LastRowNum because it is an index, not a count.
            for (int i = 1; i <= row_count; i++)
            {
                Material row = new Material();

                bool valued = false;
                try
                {
                    type = row.GetType();

                    for (int j = 0; j < cell_count; j++)
                    {
                        if (string.IsNullOrWhiteSpace(fields[j])) continue;

                        // Property names take precedence, and the XmlAttribute name is used only
                        // when no property has the header's name.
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
                        // A row with no non-blank mapped cell is skipped. A row with any filled
                        // cell is kept, even if its parses fail.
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
                            // When a parse fails, the property keeps whatever the Material
                            // constructor set.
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
                    // An exception discards only the current row, and loading continues with the
                    // next one.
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
                            // Formula cells are converted to string cells in the workbook as they
                            // are read.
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
        public Material this[string id]
        {
            get
            {
                foreach (Material item in this)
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
                // Sets the first item with a matching ID in place, otherwise appends the value.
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

        public Material Find(string localName)
        {
            foreach (Material item in this)
            {
                // Comparison ignores case, so "abc" and "ABC" match the same entry.
                if (string.Compare(item.LocalName, localName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return item;
                }
            }
            return null;
        }

        public string[] GetLocalNameList()
        {
            // Gives LocalName values in list order. Duplicate names are kept here, but Find
            // returns only the first of them.
            return this.Select(obj => obj.LocalName).ToArray();
        }

        public string[] ToToolLips()
        {
            List<string> list = new List<string>();
            foreach (Material item in this)
            {
                // Shows hardness in HRC and density on two lines, in the same order as
                // GetLocalNameList.
                list.Add(string.Format("硬度范围:{0}HRC \n密     度:{1}", item.Hardness, item.Density));
            }
            return list.ToArray();
        }

    }
}
