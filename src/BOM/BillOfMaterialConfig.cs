/*
 * Holds a list of Config entries read from and written to XML under a Palette root, and expands
 * template expressions against one part. Resolve first replaces {Key} or {Key:Arg} tokens with
 * values from the global data part, the given piece part's attributes or info, the current date, a
 * running number or the part's file name. It then applies an optional replaceFormat to the
 * expanded text, which either rebuilds each regex match from a template or swaps captured text.
 * FromFile and Save pass loading and saving to the inherited ConfigBase helpers.
 */
using System.Text.RegularExpressions;
using NXOpen;
using NXOpen.Assemblies;
using NXOpen.Drawings;
using NXOpen.Features;
using NXOpen.UF;
using System;
using OBRELIN.BOM.Common;

namespace OBRELIN.BOM.BOM
{
    [System.Xml.Serialization.XmlRoot("Palette")]
    public class BillOfMaterialConfig : ConfigBase
    {
        /// <summary>
        /// Serialized as a Configs element holding one unqualified Config element per entry.
        /// </summary>
        [OBRELINConfig(true, false)]
        [System.Xml.Serialization.XmlArray("Configs", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItem("Config", typeof(Config), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public Config[] Configs { get; set; }

        /// <summary>
        /// piecePart must be an UpDataPart or a PartInfoBase for the attribute and name tokens,
        /// because other types reach a hard cast. id is passed by reference so each {ID} token uses
        /// up one number, and the caller sees the advanced counter. For example,
        /// "{ID:D3}-{PartInfo:Name}" with id 7 gives "007-" followed by the part's name, and id
        /// comes back as 8.
        /// </summary>
        protected static string Resolve(string expression, object piecePart, ref int id, string replaceFormat = "")
        {
            string result = "";
            // An empty expression or a null piecePart leaves result empty, but replaceFormat below
            // still runs on that empty text.
            if (!string.IsNullOrEmpty(expression) && piecePart != null)
            {
                result = expression;
                // Both the key and the argument must be word characters, so a token such as
                // {Date:yyyy-MM-dd} does not match and stays in the output as literal text.
                var tokenRegex = new Regex(@"{(?<s1>\w+):?(?<s2>\w+)?}");
                // Matches come from the untouched expression while replacements act on result, and
                // Replace swaps every copy of the token text at once. So "{ID}{ID}" with id 1
                // becomes "11", because the second match finds nothing left to replace but still
                // advances id to 3.
                foreach (Match match in tokenRegex.Matches(expression))
                {
                    string key = match.Groups["s1"].Value;
                    string argument = match.Groups["s2"].Value;
                    string value = "";
                    if (key.Equals("DataAttr", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(argument))
                        {
                            // DataAttr ignores piecePart and reads the session's data part. A
                            // missing data part gives a null value, which the Replace below treats
                            // as empty, so the token is removed.
                            var dataPart = UpDataPart.GetDataPart();
                            value = dataPart?.GetStringAttribute(dataPart.AttributeObject, argument, false);
                        }
                    }
                    else if (key.Equals("PartAttr", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(argument))
                        {
                            var upDataPart = piecePart as UpDataPart;
                            if (upDataPart != null)
                            {
                                value = upDataPart.GetStringAttribute(upDataPart.AttributeObject, argument, false);
                            }
                            else
                            {
                                // Anything that is not an UpDataPart is read through an
                                // ObjAttribute wrapper around the part info's attribute object.
                                NXOpen.PartInfoBase partInfo = (NXOpen.PartInfoBase) piecePart;
                                value = new ObjAttribute(partInfo).GetStringAttribute(partInfo.GetAttributeObject(), argument, false);
                            }
                        }
                    }
                    else if (key.Equals("PartInfo", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(argument) && piecePart is NXOpen.PartInfoBase)
                        {
                            NXOpen.PartInfoBase info = (NXOpen.PartInfoBase) piecePart;
                            if (argument.Equals("Specification", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Parts in the 板材 category report their blank size instead of
                                // their specification. Any other argument leaves the value empty,
                                // so the token is removed.
                                value = info.Category == NXOpen.PartInfoBase.Categorys.板材 ? info.BlankSize : info.Specification;
                            }
                            else if (argument.Equals("Name", StringComparison.CurrentCultureIgnoreCase))
                            {
                                value = info.Name;
                            }
                        }
                    }
                    else if (key.Equals("PartAttrInteger", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(argument))
                        {
                            var dataPartOfPiece = piecePart as UpDataPart;
                            if (dataPartOfPiece != null)
                            {
                                value = dataPartOfPiece.GetIntegerAttribute(dataPartOfPiece.AttributeObject, argument, false);
                            }
                            else
                            {
                                NXOpen.PartInfoBase part = (NXOpen.PartInfoBase) piecePart;
                                value = new ObjAttribute(part).GetIntegerAttribute(part.GetAttributeObject(), argument, false);
                            }
                        }
                    }
                    else if (key.Equals("Date", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (string.IsNullOrEmpty(argument))
                        {
                            // "d" is the current culture's short date pattern. Any other argument
                            // is used as a DateTime format string.
                            argument = "d";
                        }
                        value = DateTime.Now.ToString(argument);
                    }
                    else if (key.Equals("ID", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The argument is a numeric format: "D3" turns 7 into "007". The counter
                        // advances only after it has been formatted.
                        value = !string.IsNullOrEmpty(argument) ? id.ToString(argument) : id.ToString();
                        id++;
                    }
                    else if (key.Equals("PartName", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var namedDataPart = piecePart as UpDataPart;
                        // Uses the file name without its extension: from the data part's own path,
                        // or from the path of the part that owns the part info.
                        value = System.IO.Path.GetFileNameWithoutExtension(namedDataPart != null ? namedDataPart.AttributeObject.FullPath : ((NXOpen.PartInfoBase) piecePart).OwningPart.FullPath);
                    }
                    result = result.Replace(match.Value, value);
                }
            }
            if (!string.IsNullOrEmpty(replaceFormat))
            {
                // Each entry has the form {pattern:Mode=template}. The pattern cannot contain
                // braces, colons or equals signs, and the template cannot contain braces or equals
                // signs.
                var formatRegex =
                    new Regex(@"{(?<s1>[^{}:=]+):?(?<s2>[^{}:=]+)?=?(?<s3>[^{}=]+)?}");
                foreach (Match formatMatch in formatRegex.Matches(replaceFormat))
                {
                    // The pattern is used as a .NET regex, and its named groups are what the
                    // template placeholders refer to.
                    var pattern = new Regex(formatMatch.Groups["s1"].Value);
                    if (pattern.IsMatch(result))
                    {
                        MatchCollection matchs = pattern.Matches(result);
                        string template = formatMatch.Groups["s3"].Value;
                        // Compose rebuilds each match from the template's <group> or
                        // <group:format> placeholders. Example: pattern "(?<w>\d+)x(?<h>\d+)" with
                        // template "<h:D3>x<w>" turns "20x30" into "030x20".
                        if (formatMatch.Groups["s2"].Value.Equals("Compose", StringComparison.CurrentCultureIgnoreCase))
                        {
                            var placeholderRegex = new Regex(@"<(?<s1>[^<>:]+):?(?<s2>[^<>:]+)?>");
                            foreach (Match valueMatch in matchs)
                            {
                                string composed = template;
                                foreach (Match placeholder in placeholderRegex.Matches(template))
                                {
                                    // A placeholder naming a group that is absent from the pattern
                                    // reads as an empty string.
                                    string groupValue = valueMatch.Groups[placeholder.Groups["s1"].Value].Value;
                                    string format = placeholder.Groups["s2"].Value;
                                    if (!string.IsNullOrEmpty(format))
                                    {
                                        int intValue;
                                        // Integer parsing is tried first, so a whole number takes
                                        // integer-only formats such as D3 as well; other numbers
                                        // are parsed as doubles. Both use the current culture.
                                        if (int.TryParse(groupValue, out intValue))
                                        {
                                            groupValue = intValue.ToString(format);
                                        }
                                        else
                                        {
                                            double doubleValue;
                                            if (double.TryParse(groupValue, out doubleValue))
                                            {
                                                groupValue = doubleValue.ToString(format);
                                            }
                                        }
                                    }
                                    composed = composed.Replace(string.Format("{0}", placeholder.Value), string.Format("{0}", groupValue));
                                }
                                // Every copy of the matched text in result is replaced, not only
                                // the copy at the match's position.
                                result = result.Replace(valueMatch.Value, composed);
                            }
                            // Skips the Replace check, because an entry has only one mode.
                            continue;
                        }
                        // Replace reads the template as <group:newText> pairs. The text captured
                        // by each group is replaced by newText everywhere in result, for example
                        // pattern "(?<u>mm)" with template "<u:MM>".
                        if (formatMatch.Groups["s2"].Value.Equals("Replace", StringComparison.CurrentCultureIgnoreCase))
                        {
                            var replaceRegex = new Regex(@"<(?<s1>[^<>:]+):?(?<s2>[^<>:]+)?>");
                            foreach (Match valueMatch in matchs)
                            {
                                foreach (Match placeholder in replaceRegex.Matches(template))
                                {
                                    string oldValue = valueMatch.Groups[placeholder.Groups["s1"].Value].Value;
                                    string newValue = placeholder.Groups["s2"].Value;
                                    result = result.Replace(string.Format("{0}", oldValue), string.Format("{0}", newValue));
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the whole configuration through the inherited generic loader.
        /// </summary>
        public static BillOfMaterialConfig FromFile(string filePath)
        {
            return FromFile<BillOfMaterialConfig>(filePath);
        }

        /// <summary>
        /// Passes this instance and the target path to the inherited OnSave.
        /// </summary>
        protected void Save(string filePath)
        {
            OnSave(this, filePath, false);
        }
    }
}
