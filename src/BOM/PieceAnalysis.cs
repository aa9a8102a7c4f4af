/*
 * Measures one solid, or the larger of two bodies with the smaller kept as Subsidiary, in a
 * reference frame, and turns text templates into size strings by replacing angle-bracket
 * placeholders with measured numbers. CalculateSize runs a fixed pipeline: InferredSize picks a
 * template from conditional rules, the Process stages fill box, diameter, cylinder-face and pin
 * placeholders, and InchConversion rewrites quoted values. Brace expressions go through
 * GetStringValue and StringValue, and GetValue evaluates the result as arithmetic; conditions are
 * parsed by Parentheses, Or, And and Notation, in that nesting. Cylinder-face placeholders and the
 * pin analyses share the lazily built CylindersFaces cache of the instance they run on.
 * ReferenceCSys must be set before sizes are computed. CalculateOrientation returns an inferred
 * frame without storing it, while CalculateOrientation2 stores its result in ReferenceCSys.
 */
using MyNX.Entity.Composition;
using MyNX.Numerics;
using NXOpen;
using NXOpen.Features;
using NXOpen.UF;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace OBRELIN.BOM.BOM
{
    internal class PieceAnalysis
    {
        #region private field

        /// <summary>
        /// UF session for the extreme-point queries in TestCylinder2; every constructor sets it,
        /// either directly or by chaining.
        /// </summary>
        private readonly UFSession theUfSession;
        /// <summary>
        /// Backing cache for CylindersFaces: null until the first read, then reused, which stays
        /// valid because Body is only assigned in constructors.
        /// </summary>
        private List<CylinderFace> cylinderFaces;

        #endregion private field

        #region ctor

        /// <summary>
        /// Single-body form: there is no Subsidiary, so every S-prefixed placeholder stays literal
        /// in the output.
        /// </summary>
        internal PieceAnalysis(Body body, CSys referenceCSys, PiecePart piecePart, Vector3 offsetPositive = null, Vector3 offsetNegative = null)
        {
            // A null offset becomes a zero vector, so the extent sums in ProcessXyz and ProcessDl
            // can always read X, Y and Z.
            OffsetPositive = offsetPositive == null ? new Vector3(new double[3]) : offsetPositive;
            OffsetNegative = offsetNegative == null ? new Vector3(new double[3]) : offsetNegative;
            theUfSession = SessionEx.GetUFSession();
            Body = body;
            ReferenceCSys = referenceCSys;
            PiecePart = piecePart;
        }

        /// <summary>
        /// Only the first two bodies are looked at, and any further ones are ignored. An empty
        /// array makes First throw.
        /// </summary>
        internal PieceAnalysis(Body[] bodys, CSys referenceCSys, PiecePart piecePart, Vector3 offsetPositive = null, Vector3 offsetNegative = null)
        {
            OffsetPositive = offsetPositive == null ? new Vector3(new double[3]) : offsetPositive;
            OffsetNegative = offsetNegative == null ? new Vector3(new double[3]) : offsetNegative;
            theUfSession = SessionEx.GetUFSession();
            PiecePart = piecePart;
            ReferenceCSys = referenceCSys;
            if (bodys.Length > 1)
            {
                // Each body is measured in referenceCSys and scored by the larger of its X and Y
                // extents; Z plays no part. Example: boxes of 120×40×10 and 30×80×200 score 120
                // and 80, so the first becomes Body and the second the Subsidiary.
                var box0 = new BoundingBox(new DisplayableObject[] { bodys[0] }, referenceCSys);
                var box1 = new BoundingBox(new DisplayableObject[] { bodys[1] }, referenceCSys);
                var max0 = box0.Length > box0.Width ? box0.Length : box0.Width;
                var max1 = box1.Length > box1.Width ? box1.Length : box1.Width;
                // On equal scores the second body becomes Body.
                if (max0 > max1)
                {
                    Body = bodys[0];
                    // The subsidiary gets the same frame, part and raw offsets, so a null offset
                    // is defaulted again inside it, and it never has a Subsidiary of its own.
                    Subsidiary = new PieceAnalysis(bodys[1], referenceCSys, piecePart, offsetPositive, offsetNegative);
                }
                else
                {
                    Body = bodys[1];
                    Subsidiary = new PieceAnalysis(bodys[0], referenceCSys, piecePart, offsetPositive, offsetNegative);
                }
            }
            else
            {
                Body = bodys.First();
            }
        }

        /// <summary>
        /// Bodies with no library part: the frame is inferred by the block and cylinder rule, and
        /// measured from the absolute one.
        /// </summary>
        internal PieceAnalysis(Body[] bodys) : this(bodys, new CSys(), new PiecePart())
        {
        }

        /// <summary>
        /// Leaves ReferenceCSys and both offsets unset, so CalculateSize throws until ReferenceCSys
        /// is assigned. The orientation methods read neither the offsets nor, apart from the
        /// null-Body case, ReferenceCSys.
        /// </summary>
        internal PieceAnalysis(Body body, PiecePart piecePart)
        {
            theUfSession = SessionEx.GetUFSession();
            PiecePart = piecePart;
            Body = body;
        }

        #endregion ctor

        #region private property

        /// <summary>
        /// Only its ReferenceCSYS setting is read, in CalculateOrientation, to choose between the
        /// two frame-inference methods.
        /// </summary>
        private PiecePart PiecePart { get; }

        /// <summary>
        /// This offset and OffsetNegative are both added to the same extent, one per side of the
        /// axis; neither is ever subtracted.
        /// </summary>
        private Vector3 OffsetPositive { get; }

        private Vector3 OffsetNegative { get; }

        #endregion private property

        #region public property

        /// <summary>
        /// Smaller body of a two-body analysis, or null. The S-prefixed placeholders read it and
        /// are left untouched when it is null.
        /// </summary>
        internal PieceAnalysis Subsidiary { get; }

        /// <summary>
        /// The measured solid. Only constructors set it, which keeps the CylindersFaces cache in
        /// step with it.
        /// </summary>
        internal Body Body { get; private set; }

        /// <summary>
        /// Frame for every box measurement in the placeholder stages; CalculateSize throws when it
        /// is null. CalculateOrientation2 and its helpers overwrite it.
        /// </summary>
        internal CSys ReferenceCSys { get; set; }

        #endregion public property

        #region Calculate Attrubute

        /// <summary>
        /// Representative cylinders of Body: pieces of one cylinder, split across several faces,
        /// are grouped and at most one face per group is kept. The list is built on the first read
        /// and reused afterwards, including by the pin analyses and the count and diameter
        /// placeholders.
        /// </summary>
        private List<CylinderFace> CylindersFaces
        {
            get
            {
                if (cylinderFaces == null)
                {
                    // Only cylindrical faces enter the cache; faces of any other type never reach
                    // the placeholders that read it.
                    var allFaces = Body.GetFaces().Where(obj => obj.SolidFaceType == Face.FaceType.Cylindrical).Select(obj => new CylinderFace(obj)).ToArray();
                    var representatives = new List<CylinderFace>();
                    // Faces are grouped first by their MajorAxis key, then, in a frame whose Z is
                    // that axis, by their X and Y offsets, their diameter and their height, each
                    // written to three decimals, so values that print the same at that precision
                    // fall into one group.
                    foreach (var group1 in allFaces.GroupBy(obj => obj.MajorAxis))
                    {
                        var csys = Matrix3.UF_MTX3_initialize_z(group1.Key);
                        var point = new Point3();
                        // DistanceToPlane from the origin, with csys.XAxis as normal, gives the
                        // position's coordinate along that axis; together with the Y test below it
                        // locates the cylinder's axis line.
                        foreach (var group2 in group1.GroupBy(obj => obj.Position.DistanceToPlane(point, csys.XAxis).ToString("F3")))
                        {
                            foreach (var group3 in group2.GroupBy(obj => obj.Position.DistanceToPlane(point, csys.YAxis).ToString("F3")))
                            {
                                foreach (var group4 in group3.GroupBy(obj => obj.Diameter.ToString("F3")))
                                {
                                    foreach (var group5 in group4.GroupBy(obj => obj.Height.ToString("F3")))
                                    {
                                        var faces = group5.ToArray();
                                        // Total angular span of the group's pieces, in radians.
                                        var periodic = faces.Sum(obj => obj.PeriodicAngle);

                                        // 3π/4 rad, that is 135°: a single piece wider than this
                                        // stands for the whole group.
                                        var wideFace = faces.FirstOrDefault(obj => obj.PeriodicAngle > 2.3561944901923448);
                                        if (wideFace != null)
                                        {
                                            representatives.Add(wideFace);
                                        }
                                        else if (periodic > Math.PI / 2)
                                        {
                                            // Otherwise the pieces together must span more than a
                                            // quarter turn. Example: two 60° pieces make 120° in
                                            // all, so the first piece is kept.
                                            representatives.Add(faces.First());
                                        }
                                        else
                                        {
                                            // Narrow groups count only when split into three or
                                            // more pieces. Two 40° pieces, 80° in all, are dropped
                                            // and never reach any placeholder.
                                            if (faces.Length >= 3)
                                            {
                                                representatives.Add(faces.First());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Stored so that later reads skip the face scan and grouping.
                    cylinderFaces = representatives.ToList();
                }
                return cylinderFaces;
            }
        }

        /// <summary>
        /// Box size as X*Y*Z of Body in ReferenceCSys, offsets included. Example: a 100×60×20 box
        /// with no offsets gives "100*60*20".
        /// </summary>
        internal string CalculateBlockSize()
        {
            return CalculateSize("<X>*<Y>*<Z>");
        }

        /// <summary>
        /// Round form: D is the larger of the X and Y extents and L the Z extent, both from
        /// ProcessDl.
        /// </summary>
        internal string CalculateCylinderSize()
        {
            return CalculateSize("<D>*<L>");
        }

        /// <summary>
        /// Replaces each brace token in the text with its value and returns the rest unchanged;
        /// null or empty input comes back as it is.
        /// </summary>
        internal string StringValue(string expression)
        {
            var value = expression;
            if (!string.IsNullOrEmpty(expression))
            {
                // Matches {name} or {name:param}, where both parts hold only letters, digits,
                // underscores or dots. A brace with an operator inside, such as {D1+2}, does not
                // match and stays as written.
                var regex = new Regex(@"{(?<s>(?<s1>[\.\w]+):?(?<s2>[\.\w]+)?)}");
                var matches = regex.Matches(expression);
                foreach (Match match in matches)
                {
                    var type = match.Groups["s1"].Value;
                    var par = match.Groups["s2"].Value;
                    var str = "";
                    // {DataAttr:name} reads that string attribute from the data part's attribute
                    // object; with no name after the colon the token becomes empty.
                    if (type.Equals("DataAttr", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(par))
                        {
                            var dataPart = UpDataPart.GetDataPart();
                            // With no data part str is null, and string.Replace with a null
                            // replacement deletes the token.
                            str = dataPart?.GetStringAttribute(dataPart.AttributeObject, par, false);
                        }
                    }
                    else if (type.Equals("Date", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A Date token with no format uses "d", the short date pattern of the
                        // current culture.
                        if (string.IsNullOrEmpty(par))
                        {
                            par = "d";
                        }
                        str = DateTime.Now.ToString(par);
                    }
                    else
                    {
                        // Any other name becomes an angle-bracket placeholder, keeping a ":param"
                        // suffix as the rounding step, and goes through the placeholder stages.
                        // Example: {D1:5} becomes <D1:5>, which Replace rounds up to a multiple of
                        // 5. A name no stage knows stays as <name>. Counts such as DCount are
                        // filled only on this path.
                        str = $"<{match.Groups["s"].Value}>";
                        str = ProcessXyz(str);
                        str = ProcessDl(str);
                        str = ProcessCylinderFace(str);
                        str = ProcessSpecial(str);
                        str = ProcessCylinderFaceCount(str);
                    }
                    // Replace swaps every copy of this token at once, so later matches of the same
                    // text find nothing left to change.
                    value = value.Replace(match.Value, str);
                }
            }

            return value;
        }

        /// <summary>
        /// Expands every innermost brace group with StringValue; the pattern forbids { and } inside
        /// a group, so for nested braces only the inner group is matched.
        /// </summary>
        internal string GetStringValue(string name)
        {
            var stringRegex = new Regex(@"{(?<requirement>[^{}]+)}");
            if (stringRegex.IsMatch(name))
            {
                var matches = stringRegex.Matches(name);
                foreach (Match match in matches)
                {
                    var requirement = match.Groups["requirement"].Value;
                    var result = StringValue($"{{{requirement}}}");
                    name = name.Replace(match.Value, result);
                }
            }
            return name;
        }

        /// <summary>
        /// Expands braces, then evaluates the text as arithmetic: DataTable.Compute first, the
        /// XExpression evaluator if that throws, and NaN if both throw or the result does not parse
        /// as a double. Example: "{X}*2" with a box 100 long becomes "100*2", then 200. Notation
        /// reads NaN as the signal to compare text instead.
        /// </summary>
        internal double GetValue(string name)
        {
            name = GetStringValue(name);
            try
            {
                try
                {
                    var dataTable = new DataTable();
                    // Compute returns an object, and concatenating an empty string turns it into
                    // text for TryParse.
                    var result = dataTable.Compute(name, string.Empty) + "";
                    return double.TryParse(result, out var d) ? d : double.NaN;
                }
                catch (Exception e)
                {
                    e.Data.Clear();
                    var exp = new MyNX.Tool.XExpression(name);
                    var result = exp.Eval();
                    return double.TryParse($"{result}", out var d) ? d : double.NaN;
                }
            }
            catch (Exception e)
            {
                e.Data.Clear();
                return double.NaN;
            }
        }

        private bool Notation(string rule)
        {
            // Splits a comparison into a left side, an operator made of !, <, > and = characters,
            // and a right side. Neither side may hold &, |, or any of those operator characters.
            var regex = new Regex(@"(?<requirement>[?\w{}\.""\+\-\*\/\(\)@ ]+)(?<notation>[!><=]+)(?<value>[?\w{}\.""\+\-\*\/\(\)@ ]+)");
            if (regex.IsMatch(rule))
            {
                var matches = regex.Matches(rule);
                // If several comparisons are found, the first one that holds makes the result
                // true.
                foreach (Match match in matches)
                {
                    var tag1 = match.Groups["requirement"].Value;
                    var notation = match.Groups["notation"].Value;
                    var tag2 = match.Groups["value"].Value;
                    // Both sides are evaluated as numbers first, and numeric equality uses an
                    // absolute tolerance of 0.00001. Example: "{D}>=20" with D at 25 compares 25
                    // with 20 and holds.
                    var a = GetValue(tag1);
                    var b = GetValue(tag2);
                    if (!double.IsNaN(a) && !double.IsNaN(b))
                    {
                        // An operator other than ==, =, !=, >, <, >= or <=, such as => or <>,
                        // matches no branch and counts as false.
                        if (notation == "==" || notation == "=")
                        {
                            if (Math.Abs(a - b) < 0.00001)
                            {
                                return true;
                            }
                        }
                        else if (notation == "!=")
                        {
                            if (Math.Abs(a - b) > 0.00001)
                            {
                                return true;
                            }
                        }
                        else if (notation == ">")
                        {
                            if (a > b)
                            {
                                return true;
                            }
                        }
                        else if (notation == "<")
                        {
                            if (a < b)
                            {
                                return true;
                            }
                        }
                        else if (notation == ">=")
                        {
                            if (a >= b)
                            {
                                return true;
                            }
                        }
                        else if (notation == "<=")
                        {
                            if (a <= b)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // When either side is not a number, both are compared as brace-expanded
                        // text, ordinally and case-sensitively, so ">" means later in
                        // character-code order.
                        var a1 = GetStringValue(tag1);
                        var b1 = GetStringValue(tag2);
                        if (notation == "==" || notation == "=")
                        {
                            if (string.Compare(a1, b1, StringComparison.Ordinal) == 0)
                            {
                                return true;
                            }
                        }
                        else if (notation == "!=")
                        {
                            if (string.Compare(a1, b1, StringComparison.Ordinal) != 0)
                            {
                                return true;
                            }
                        }
                        else if (notation == ">")
                        {
                            if (string.Compare(a1, b1, StringComparison.Ordinal) > 0)
                            {
                                return true;
                            }
                        }
                        else if (notation == "<")
                        {
                            if (string.Compare(a1, b1, StringComparison.Ordinal) < 0)
                            {
                                return true;
                            }
                        }
                        else if (notation == ">=")
                        {
                            if (string.Compare(a1, b1, StringComparison.Ordinal) >= 0)
                            {
                                return true;
                            }
                        }
                        else if (notation == "<=")
                        {
                            if (string.Compare(a1, b1, StringComparison.Ordinal) <= 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True only if every &amp;-separated part holds under Notation. Empty runs between
        /// &amp;&amp; are skipped because the pattern needs at least one character, so &amp; and
        /// &amp;&amp; act alike; text with no part at all is false.
        /// </summary>
        private bool And(string rule)
        {
            var regex = new Regex(@"(?<requirement>[^&]+)");
            if (regex.IsMatch(rule))
            {
                var matches = regex.Matches(rule);
                foreach (Match match in matches)
                {
                    var requirement = match.Groups["requirement"].Value;
                    if (!Notation(requirement))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// True if any |-separated part holds under And, so &amp; binds tighter than |: "a|b&amp;c"
        /// reads as a or (b and c). | and || act alike.
        /// </summary>
        private bool Or(string rule)
        {
            var regex = new Regex(@"(?<requirement>[^|]+)");
            if (regex.IsMatch(rule))
            {
                var matches = regex.Matches(rule);
                foreach (Match match in matches)
                {
                    var requirement = match.Groups["requirement"].Value;
                    if (And(requirement))
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Takes the parenthesised groups that ExText.GetExtexts reports on the same Layer as the
        /// first one, resolves each recursively, and replaces "(text)" with "1==1" or "1==0", which
        /// Notation then reads as true or false. This repeats until no group remains, and the flat
        /// text goes to Or. Any parenthesised group, even one inside an arithmetic side, is
        /// replaced by such a truth value.
        /// </summary>
        private bool Parentheses(string rule)
        {
            var exTexts = SubComponent.ExText.GetExtexts(rule);
            while (exTexts.Length != 0)
            {
                foreach (var exText in exTexts.Where(obj => obj.Layer == exTexts.First().Layer).ToArray())
                {
                    var key = $"({exText.GetValue})";
                    rule = rule.Replace(key, Parentheses(exText.GetValue) ? "1==1" : "1==0");
                }
                exTexts = SubComponent.ExText.GetExtexts(rule);
            }
            return Or(rule);
        }

        /// <summary>
        /// Entry point for the condition text of a rule in InferredSize.
        /// </summary>
        private bool Resolve(string condition)
        {
            return Parentheses(condition);
        }

        /// <summary>
        /// Chooses a template from a rule list "{entry;entry;...}", where an entry is either a
        /// plain template or "condition@template". Example:
        /// "{{D}&gt;50@&lt;D&gt;*&lt;L&gt;;&lt;X&gt;*&lt;Y&gt;*&lt;Z&gt;}" gives
        /// "&lt;D&gt;*&lt;L&gt;" when D, taken from ProcessDl, exceeds 50, and
        /// "&lt;X&gt;*&lt;Y&gt;*&lt;Z&gt;" otherwise.
        /// </summary>
        private string InferredSize(string size)
        {
            // Only a template wrapped as a whole in braces is treated as a rule list; any other
            // text is returned unchanged.
            var regex = new Regex(@"^\{(?<s>.+)\}$");
            if (regex.IsMatch(size))
            {
                var match = regex.Match(size);
                var value = match.Groups["s"].Value;
                foreach (var s in value.Split(';'))
                {
                    var requirement = s.Trim();
                    if (!string.IsNullOrEmpty(requirement))
                    {
                        // The greedy first group splits at the last @, so a condition may contain
                        // @ but the template after it may not.
                        var regex1 = new Regex(@"(?<s1>.+)@(?<s2>.+)");
                        if (regex1.IsMatch(requirement))
                        {
                            var match1 = regex1.Match(requirement);
                            var s1 = match1.Groups["s1"].Value;
                            var s2 = match1.Groups["s2"].Value;
                            if (!Resolve(s1))
                            {
                                // A failed condition skips its entry, and the loop goes on to
                                // later entries.
                                continue;
                            }
                            size = s2.Trim();
                            break;
                        }
                        // A plain entry sets the size without stopping, so a later plain entry or
                        // matching condition can still replace it. If no entry applies, the braced
                        // text comes back unchanged.
                        size = requirement;
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// Looks up each quoted token, made of optional letters and then a number (for example '12'
        /// or 'M12'), in the current mold part library's InchConversion table, and replaces the
        /// whole token, quotes included, with the table's Inch text. Tokens not in the table keep
        /// their quotes. Running last in CalculateSize lets a quoted placeholder such as
        /// '&lt;D&gt;' be looked up after it has become a number.
        /// </summary>
        private string InchConversion(string size)
        {
            var regex = new Regex(@"'(?<s1>[a-zA-Z]+)?(?<s2>[\d]+(\.[\d]+)?)'");
            if (regex.IsMatch(size))
            {
                var library = MoldPartLibrary.GetCurrentLibrary(false);
                var matches = regex.Matches(size);
                foreach (Match match in matches)
                {
                    var s1 = match.Groups["s1"].Value ?? "";
                    // Parsed with the current culture, while the pattern only allows a dot as
                    // decimal separator.
                    var s2 = double.Parse(match.Groups["s2"].Value);
                    if (library.InchConversion.Contains(s1, s2))
                    {
                        size = size.Replace(match.Value, library.InchConversion.Find(s1, s2).Inch);
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// The order matters: the template must be chosen before placeholders are filled, and the
        /// inch lookup needs the numbers already in place. Count placeholders such as
        /// &lt;DCount&gt; are not filled by this pipeline and stay literal.
        /// </summary>
        internal string CalculateSize(string format)
        {
            if (ReferenceCSys == null)
            {
                throw new NullReferenceException(nameof(ReferenceCSys));
            }
            var size = format.Trim();
            size = InferredSize(size);
            size = ProcessXyz(size);
            size = ProcessDl(size);
            size = ProcessCylinderFace(size);
            size = ProcessSpecial(size);
            size = InchConversion(size);
            return size;
        }

        /// <summary>
        /// Pattern for one placeholder: "&lt;", then exp, then an optional operator (+, -, * or /)
        /// with a number such as 2, 2. or 2.5, then an optional ":" with a step, then "&gt;". The
        /// leading "&lt;" and the closing "&gt;" keep names apart: "\&lt;D" cannot match
        /// &lt;SD&gt;, &lt;D1&gt; or &lt;DCount&gt;. exp is inserted as regex text, which is why
        /// callers escape the dots in names such as EjPin\.TL.
        /// </summary>
        private Regex NewRegex(string exp)
        {
            return new Regex($@"\<{exp}(?<p0>(?<p01>[\+\-*/])(?<p02>\d+\.\d*|\d+\.?))?(?<p03>:(?<p04>\d+\.\d*|\d+\.?))?\>");
        }

        /// <summary>
        /// The single-match variant replaces the first placeholder found. Every other
        /// occurrence of that exact placeholder text is replaced with the same value, and
        /// placeholders with a different suffix are then replaced in turn, each with its own
        /// modifiers.
        /// </summary>
        private string Replace(Regex regex, string input, double d)
        {
            string output;
            if (regex.IsMatch(input))
            {
                // The measured value is rounded to four decimals before any modifier is applied,
                // and this rounded value is where each later match starts.
                d = Math.Round(d, 4);
                var value = d;
                var match = regex.Match(input);
                // Modifier arithmetic: <X-2> subtracts, <X*2> multiplies, <X/2> divides, and the +
                // form lands in the final add branch.
                if (!string.IsNullOrWhiteSpace(match.Groups["p0"]?.Value))
                {
                    if (match.Groups["p01"].Value == "-")
                    {
                        d -= Convert.ToDouble(match.Groups["p02"].Value);
                    }
                    else if (match.Groups["p01"].Value == "*")
                    {
                        d *= Convert.ToDouble(match.Groups["p02"].Value);
                    }
                    else if (match.Groups["p01"].Value == "/")
                    {
                        d /= Convert.ToDouble(match.Groups["p02"].Value);
                    }
                    else
                    {
                        d += Convert.ToDouble(match.Groups["p02"].Value);
                    }
                }

                // A step rounds up to the next multiple of it. Example: X of 101.23456 rounds to
                // 101.2346; <X+2:5> gives 103.2346, and ceiling(103.2346/5) = 21, times 5, makes
                // 105. A step of 0 divides by zero, which for doubles gives infinity or NaN rather
                // than an exception.
                if (!string.IsNullOrWhiteSpace(match.Groups["p03"]?.Value))
                {
                    var p04 = Convert.ToDouble(match.Groups["p04"].Value);
                    d = Math.Ceiling(d / p04) * p04;
                }

                // The number is written with the current culture's formatting. The recursion ends
                // because a written number contains no "<" and so cannot match again.
                output = Replace(regex, input.Replace(match.Value, $"{d}"), value);
            }
            else
            {
                output = input;
            }
            return output;
        }

        /// <summary>
        /// 替換字符串中的占位符
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="input"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        private string Replace(string exp, string input, double d)
        {
            string output;
            // Same rules as the Regex overload, but the pattern is rebuilt from exp on every
            // recursive call.
            var regex = NewRegex(exp);
            if (regex.IsMatch(input))
            {
                d = Math.Round(d, 4);
                var value = d;
                var match = regex.Match(input);
                if (!string.IsNullOrWhiteSpace(match.Groups["p0"]?.Value))
                {
                    if (match.Groups["p01"].Value == "-")
                    {
                        d -= Convert.ToDouble(match.Groups["p02"].Value);
                    }
                    else if (match.Groups["p01"].Value == "*")
                    {
                        d *= Convert.ToDouble(match.Groups["p02"].Value);
                    }
                    else if (match.Groups["p01"].Value == "/")
                    {
                        try
                        {
                            d /= Convert.ToDouble(match.Groups["p02"].Value);
                        }
                        catch (Exception e)
                        {
                            e.Data.Clear();
                            d = 0;
                        }

                    }
                    else
                    {
                        d += Convert.ToDouble(match.Groups["p02"].Value);
                    }
                }

                if (!string.IsNullOrWhiteSpace(match.Groups["p03"]?.Value))
                {
                    var p04 = Convert.ToDouble(match.Groups["p04"].Value);
                    d = Math.Ceiling(d / p04) * p04;
                }

                // Only this match's text takes this value. The other matches are replaced in turn,
                // each with its own modifiers, as in the other overload.
                output = Replace(exp, input.Replace(match.Value, $"{d}"), value);
            }
            else
            {
                output = input;
            }
            return output;
        }

        /// <summary>
        /// 替換字符串中X、Y、Z 和 SX SY SZ占位符
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private string ProcessXyz(string format)
        {
            var output = format;
            var x = NewRegex("X");
            var y = NewRegex("Y");
            var z = NewRegex("Z");
            // The box is measured only when at least one of X, Y or Z appears.
            if (x.IsMatch(output) || y.IsMatch(output) || z.IsMatch(output))
            {
                // Length, Width and Height of Body's box feed X, Y and Z, each plus both offsets
                // on that axis. Example: a 100×60×20 box with OffsetPositive (2,0,0) and
                // OffsetNegative (3,0,0) gives X 105, Y 60 and Z 20.
                var box = new BoundingBox(new DisplayableObject[] { Body }, ReferenceCSys);
                output = Replace(x, output, box.Length + OffsetPositive.X + OffsetNegative.X);
                output = Replace(y, output, box.Width + OffsetPositive.Y + OffsetNegative.Y);
                output = Replace(z, output, box.Height + OffsetPositive.Z + OffsetNegative.Z);
            }

            // SX, SY and SZ measure Subsidiary in this object's frame with this object's offsets;
            // without a subsidiary they stay literal.
            if (Subsidiary != null)
            {
                var x1 = NewRegex("SX");
                var y1 = NewRegex("SY");
                var z1 = NewRegex("SZ");
                if (x1.IsMatch(output) || y1.IsMatch(output) || z1.IsMatch(output))
                {
                    var box = new BoundingBox(new DisplayableObject[] { Subsidiary.Body }, ReferenceCSys);
                    output = Replace(x1, output, box.Length + OffsetPositive.X + OffsetNegative.X);
                    output = Replace(y1, output, box.Width + OffsetPositive.Y + OffsetNegative.Y);
                    output = Replace(z1, output, box.Height + OffsetPositive.Z + OffsetNegative.Z);
                }
            }

            return output;
        }

        /// <summary>
        /// 替換字符串中D、L和SD SL占位符
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private string ProcessDl(string format)
        {
            var output = format;
            var d = NewRegex("D");
            var l = NewRegex("L");
            if (d.IsMatch(output) || l.IsMatch(output))
            {
                // D is the larger of the X and Y extents plus the X offsets, and L the Z extent
                // plus the Z offsets, so the frame's Z is taken as the part's axis. Example: a
                // 30.2×30×80 box gives D 30.2 and L 80.
                var box = new BoundingBox(new DisplayableObject[] { Body }, ReferenceCSys);
                output = Replace(d, output, (box.Length > box.Width ? box.Length : box.Width) + OffsetPositive.X + OffsetNegative.X);
                output = Replace(l, output, box.Height + OffsetPositive.Z + OffsetNegative.Z);
            }

            if (Subsidiary != null)
            {
                var d1 = NewRegex("SD");
                var l1 = NewRegex("SL");
                if (d1.IsMatch(output) || l1.IsMatch(output))
                {
                    var box = new BoundingBox(new DisplayableObject[] { Subsidiary.Body }, ReferenceCSys);
                    output = Replace(d1, output, (box.Length > box.Width ? box.Length : box.Width) + OffsetPositive.X + OffsetNegative.X);
                    output = Replace(l1, output, box.Height + OffsetPositive.Z + OffsetNegative.Z);
                }
            }

            return output;
        }

        /// <summary>
        /// Fills NDCount with the number of inner (IsOuter false) and DCount with the number of
        /// outer representative cylinders, and the S forms from Subsidiary's own cache. The local
        /// patterns only decide whether to do the work; substitution uses the NewRegex patterns, so
        /// modifiers such as &lt;DCount+1&gt; work. When there are no representative cylinder faces
        /// at all, the placeholders stay literal instead of becoming 0.
        /// </summary>
        private string ProcessCylinderFaceCount(string format)
        {
            var output = format;
            var dNcount1 = new Regex(@"\<(?<name>(DCount|NDCount))(?<p0>(?<p01>[\+\-\*\/])(?<p02>\d+\.\d*|\d+\.?))?(?<p1>:(?<p11>\d+\.\d*|\d+\.?))?\>");
            if (dNcount1.IsMatch(output))
            {
                var cylinderDatas1 = CylindersFaces;
                if (cylinderDatas1.Any())
                {
                    var ndcount = cylinderDatas1.Where(obj => !obj.IsOuter).OrderByDescending(obj => obj.Diameter).ToList();
                    output = Replace("NDCount", output, ndcount.Count);
                    var dcount = cylinderDatas1.Where(obj => obj.IsOuter).OrderByDescending(obj => obj.Diameter).ToList();
                    output = Replace("DCount", output, dcount.Count);
                }
            }
            var dNcount2 = new Regex(@"\<(?<name>(SDCount|NSDCount))(?<p0>(?<p01>[\+\-\*\/])(?<p02>\d+\.\d*|\d+\.?))?(?<p1>:(?<p11>\d+\.\d*|\d+\.?))?\>");
            if (Subsidiary != null && dNcount2.IsMatch(output))
            {
                var cylinderDatas2 = Subsidiary.CylindersFaces;
                if (cylinderDatas2.Any())
                {
                    var ndcount = cylinderDatas2.Where(obj => !obj.IsOuter).OrderByDescending(obj => obj.Diameter).ToList();
                    output = Replace("NSDCount", output, ndcount.Count);
                    var dcount = cylinderDatas2.Where(obj => obj.IsOuter).OrderByDescending(obj => obj.Diameter).ToList();
                    output = Replace("SDCount", output, dcount.Count);
                }
            }

            return output;
        }

        /// <summary>
        /// 替換字符串中D1、D2、D3、L1、L2、L3占位符
        /// </summary>
        /// <param name="format"></param>
        private string ProcessCylinderFace(string format)
        {
            var output = format;
            var nDl = new Regex(@"\<(?<name>(D|L|PL|ND|NL|NPL|d|l|pl|nd|nl|npl)[1-3])(?<p0>(?<p01>[\+\-\*\/])(?<p02>\d+\.\d*|\d+\.?))?(?<p1>:(?<p11>\d+\.\d*|\d+\.?))?\>");
            if (nDl.IsMatch(output))
            {
                var cylinderDatas1 = CylindersFaces;
                if (cylinderDatas1.Any())
                {
                    // Inner cylinders. With exactly one, the index-1 upper and lower names refer
                    // to the same face.
                    var ndatas = cylinderDatas1.Where(obj => !obj.IsOuter).OrderByDescending(obj => obj.Diameter).ToList();
                    var ncount = ndatas.Count;
                    // Only indexes up to the count are filled: with two inner faces <ND3> and
                    // <nd3> stay literal, and with none every N placeholder does.
                    switch (ncount)
                    {
                        case 0:
                            break;

                        case 1:
                            {
                                // GetCylinderToPlaneLength is called only when the placeholder's
                                // prefix appears, so modified forms such as <NPL1+2> still trigger
                                // it; otherwise the variable is 0 and nothing uses it, since
                                // Replace finds no match.
                                var npl1 = output.IndexOf("<NPL1", StringComparison.Ordinal) == -1 ? 0 : ndatas[0].GetCylinderToPlaneLength();
                                var lastNpl1 = output.IndexOf("<npl1", StringComparison.Ordinal) == -1 ? 0 : ndatas[ncount - 1].GetCylinderToPlaneLength();
                                output = Replace("ND1", output, ndatas[0].Diameter);
                                output = Replace("NL1", output, ndatas[0].Height);
                                output = Replace("NPL1", output, npl1);

                                output = Replace("nd1", output, ndatas[ncount - 1].Diameter);
                                output = Replace("nl1", output, ndatas[ncount - 1].Height);
                                output = Replace("npl1", output, lastNpl1);
                            }
                            break;

                        case 2:
                            {
                                var npl1 = output.IndexOf("<NPL1", StringComparison.Ordinal) == -1 ? 0 : ndatas[0].GetCylinderToPlaneLength();
                                var lastNpl1 = output.IndexOf("<npl1", StringComparison.Ordinal) == -1 ? 0 : ndatas[ncount - 1].GetCylinderToPlaneLength();
                                var npl2 = output.IndexOf("<NPL2", StringComparison.Ordinal) == -1 ? 0 : ndatas[1].GetCylinderToPlaneLength();
                                var lastNpl2 = output.IndexOf("<npl2", StringComparison.Ordinal) == -1 ? 0 : ndatas[ncount - 2].GetCylinderToPlaneLength();

                                output = Replace("ND1", output, ndatas[0].Diameter);
                                output = Replace("NL1", output, ndatas[0].Height);
                                output = Replace("NPL1", output, npl1);

                                output = Replace("ND2", output, ndatas[1].Diameter);
                                output = Replace("NL2", output, ndatas[1].Height);
                                output = Replace("NPL2", output, npl2);

                                output = Replace("nd2", output, ndatas[ncount - 2].Diameter);
                                output = Replace("nl2", output, ndatas[ncount - 2].Height);
                                output = Replace("npl2", output, lastNpl2);

                                output = Replace("nd1", output, ndatas[ncount - 1].Diameter);
                                output = Replace("nl1", output, ndatas[ncount - 1].Height);
                                output = Replace("npl1", output, lastNpl1);
                            }
                            break;

                        default:
                            {
                                var npl1 = output.IndexOf("<NPL1", StringComparison.Ordinal) == -1 ? 0 : ndatas[0].GetCylinderToPlaneLength();
                                var lastNpl1 = output.IndexOf("<npl1", StringComparison.Ordinal) == -1 ? 0 : ndatas[ncount - 1].GetCylinderToPlaneLength();

                                var npl2 = output.IndexOf("<NPL2", StringComparison.Ordinal) == -1 ? 0 : ndatas[1].GetCylinderToPlaneLength();
                                var lastNpl2 = output.IndexOf("<npl2", StringComparison.Ordinal) == -1 ? 0 : ndatas[ncount - 2].GetCylinderToPlaneLength();

                                var npl3 = output.IndexOf("<NPL3", StringComparison.Ordinal) == -1 ? 0 : ndatas[2].GetCylinderToPlaneLength();
                                var lastNpl3 = output.IndexOf("<npl3", StringComparison.Ordinal) == -1 ? 0 : ndatas[ncount - 3].GetCylinderToPlaneLength();

                                output = Replace("ND1", output, ndatas[0].Diameter);
                                output = Replace("NL1", output, ndatas[0].Height);
                                output = Replace("NPL1", output, npl1);

                                output = Replace("ND2", output, ndatas[1].Diameter);
                                output = Replace("NL2", output, ndatas[1].Height);
                                output = Replace("NPL2", output, npl2);

                                output = Replace("ND3", output, ndatas[2].Diameter);
                                output = Replace("NL3", output, ndatas[2].Height);
                                output = Replace("NPL3", output, npl3);

                                output = Replace("nd3", output, ndatas[ncount - 3].Diameter);
                                output = Replace("nl3", output, ndatas[ncount - 3].Height);
                                output = Replace("npl3", output, lastNpl3);

                                output = Replace("nd2", output, ndatas[ncount - 2].Diameter);
                                output = Replace("nl2", output, ndatas[ncount - 2].Height);
                                output = Replace("npl2", output, lastNpl2);

                                output = Replace("nd1", output, ndatas[ncount - 1].Diameter);
                                output = Replace("nl1", output, ndatas[ncount - 1].Height);
                                output = Replace("npl1", output, lastNpl1);
                            }
                            break;
                    }

                    // Outer cylinders, filled by the same scheme with the D, L and PL names.
                    var datas = cylinderDatas1.Where(obj => obj.IsOuter).OrderByDescending(obj => obj.Diameter).ToList();
                    var count = datas.Count;
                    switch (count)
                    {
                        case 0:
                            break;

                        case 1:
                            {
                                var pl1 = output.IndexOf("<PL1", StringComparison.Ordinal) == -1 ? 0 : datas[0].GetCylinderToPlaneLength();
                                var lastPl1 = output.IndexOf("<pl1", StringComparison.Ordinal) == -1 ? 0 : datas[count - 1].GetCylinderToPlaneLength();
                                output = Replace("D1", output, datas[0].Diameter);
                                output = Replace("L1", output, datas[0].Height);
                                output = Replace("PL1", output, pl1);

                                output = Replace("d1", output, datas[count - 1].Diameter);
                                output = Replace("l1", output, datas[count - 1].Height);
                                output = Replace("pl1", output, lastPl1);
                            }
                            break;

                        case 2:
                            {
                                var pl1 = output.IndexOf("<PL1", StringComparison.Ordinal) == -1 ? 0 : datas[0].GetCylinderToPlaneLength();
                                var lastPl1 = output.IndexOf("<pl1", StringComparison.Ordinal) == -1 ? 0 : datas[count - 1].GetCylinderToPlaneLength();
                                var pl2 = output.IndexOf("<PL2", StringComparison.Ordinal) == -1 ? 0 : datas[1].GetCylinderToPlaneLength();
                                var lastPl2 = output.IndexOf("<pl2", StringComparison.Ordinal) == -1 ? 0 : datas[count - 2].GetCylinderToPlaneLength();

                                output = Replace("D1", output, datas[0].Diameter);
                                output = Replace("L1", output, datas[0].Height);
                                output = Replace("PL1", output, pl1);

                                output = Replace("D2", output, datas[1].Diameter);
                                output = Replace("L2", output, datas[1].Height);
                                output = Replace("PL2", output, pl2);

                                output = Replace("d2", output, datas[count - 2].Diameter);
                                output = Replace("l2", output, datas[count - 2].Height);
                                output = Replace("pl2", output, lastPl2);

                                output = Replace("d1", output, datas[count - 1].Diameter);
                                output = Replace("l1", output, datas[count - 1].Height);
                                output = Replace("pl1", output, lastPl1);
                            }
                            break;

                        default:
                            {
                                var pl1 = output.IndexOf("<PL1", StringComparison.Ordinal) == -1 ? 0 : datas[0].GetCylinderToPlaneLength();
                                var lastPl1 = output.IndexOf("<pl1", StringComparison.Ordinal) == -1 ? 0 : datas[count - 1].GetCylinderToPlaneLength();

                                var pl2 = output.IndexOf("<PL2", StringComparison.Ordinal) == -1 ? 0 : datas[1].GetCylinderToPlaneLength();
                                var lastPl2 = output.IndexOf("<pl2", StringComparison.Ordinal) == -1 ? 0 : datas[count - 2].GetCylinderToPlaneLength();

                                var pl3 = output.IndexOf("<PL3", StringComparison.Ordinal) == -1 ? 0 : datas[2].GetCylinderToPlaneLength();
                                var lastPl3 = output.IndexOf("<pl3", StringComparison.Ordinal) == -1 ? 0 : datas[count - 3].GetCylinderToPlaneLength();

                                output = Replace("D1", output, datas[0].Diameter);
                                output = Replace("L1", output, datas[0].Height);
                                output = Replace("PL1", output, pl1);

                                output = Replace("D2", output, datas[1].Diameter);
                                output = Replace("L2", output, datas[1].Height);
                                output = Replace("PL2", output, pl2);

                                output = Replace("D3", output, datas[2].Diameter);
                                output = Replace("L3", output, datas[2].Height);
                                output = Replace("PL3", output, pl3);

                                output = Replace("d3", output, datas[count - 3].Diameter);
                                output = Replace("l3", output, datas[count - 3].Height);
                                output = Replace("pl3", output, lastPl3);

                                output = Replace("d2", output, datas[count - 2].Diameter);
                                output = Replace("l2", output, datas[count - 2].Height);
                                output = Replace("pl2", output, lastPl2);

                                output = Replace("d1", output, datas[count - 1].Diameter);
                                output = Replace("l1", output, datas[count - 1].Height);
                                output = Replace("pl1", output, lastPl1);
                            }
                            break;
                    }
                }
            }

            // Subsidiary forms put an S after any N: SD, SL and SPL for outer faces, NSD, NSL and
            // NSPL for inner ones, all read from Subsidiary's own CylindersFaces.
            if (Subsidiary != null)
            {
                var nsDl = new Regex(@"\<(?<name>(SD|SL|SPL|NSD|NSL|NSPL|sd|sl|spl|nsd|nsl|nspl)[1-3])(?<p0>(?<p01>[\+\-\*\/])(?<p02>\d+\.\d*|\d+\.?))?(?<p1>:(?<p11>\d+\.\d*|\d+\.?))?\>");
                if (nsDl.IsMatch(output))
                {
                    var cylinderDatas1 = Subsidiary.CylindersFaces;
                    if (cylinderDatas1.Any())
                    {
                        var ndatas = cylinderDatas1.Where(obj => !obj.IsOuter).OrderByDescending(obj => obj.Diameter).ToList();
                        var ncount = ndatas.Count;
                        switch (ncount)
                        {
                            case 0:
                                break;

                            case 1:
                                {
                                    var npl1 = output.IndexOf("<NSPL1", StringComparison.Ordinal) == -1 ? 0 : ndatas[0].GetCylinderToPlaneLength();
                                    var lastNpl1 = output.IndexOf("<nspl1", StringComparison.Ordinal) == -1 ? 0 : ndatas[ncount - 1].GetCylinderToPlaneLength();
                                    output = Replace("NSD1", output, ndatas[0].Diameter);
                                    output = Replace("NSL1", output, ndatas[0].Height);
                                    output = Replace("NSPL1", output, npl1);

                                    output = Replace("nsd1", output, ndatas[ncount - 1].Diameter);
                                    output = Replace("nsl1", output, ndatas[ncount - 1].Height);
                                    output = Replace("nspl1", output, lastNpl1);
                                }
                                break;

                            case 2:
                                {
                                    var npl1 = output.IndexOf("<NSPL1", StringComparison.Ordinal) == -1 ? 0 : ndatas[0].GetCylinderToPlaneLength();
                                    var lastNpl1 = output.IndexOf("<nspl1", StringComparison.Ordinal) == -1 ? 0 : ndatas[ncount - 1].GetCylinderToPlaneLength();
                                    var npl2 = output.IndexOf("<NSPL2", StringComparison.Ordinal) == -1 ? 0 : ndatas[1].GetCylinderToPlaneLength();
                                    var lastNpl2 = output.IndexOf("<nspl2", StringComparison.Ordinal) == -1 ? 0 : ndatas[ncount - 2].GetCylinderToPlaneLength();

                                    output = Replace("NSD1", output, ndatas[0].Diameter);
                                    output = Replace("NSL1", output, ndatas[0].Height);
                                    output = Replace("NSPL1", output, npl1);

                                    output = Replace("NSD2", output, ndatas[1].Diameter);
                                    output = Replace("NSL2", output, ndatas[1].Height);
                                    output = Replace("NSPL2", output, npl2);

                                    output = Replace("nsd2", output, ndatas[ncount - 2].Diameter);
                                    output = Replace("nsl2", output, ndatas[ncount - 2].Height);
                                    output = Replace("nspl2", output, lastNpl2);

                                    output = Replace("nsd1", output, ndatas[ncount - 1].Diameter);
                                    output = Replace("nsl1", output, ndatas[ncount - 1].Height);
                                    output = Replace("nspl1", output, lastNpl1);
                                }
                                break;

                            default:
                                {
                                    var npl1 = output.IndexOf("<NSPL1", StringComparison.Ordinal) == -1 ? 0 : ndatas[0].GetCylinderToPlaneLength();
                                    var lastNpl1 = output.IndexOf("<nspl1", StringComparison.Ordinal) == -1 ? 0 : ndatas[ncount - 1].GetCylinderToPlaneLength();

                                    var npl2 = output.IndexOf("<NSPL2", StringComparison.Ordinal) == -1 ? 0 : ndatas[1].GetCylinderToPlaneLength();
                                    var lastNpl2 = output.IndexOf("<nspl2", StringComparison.Ordinal) == -1 ? 0 : ndatas[ncount - 2].GetCylinderToPlaneLength();

                                    var npl3 = output.IndexOf("<NSPL3", StringComparison.Ordinal) == -1 ? 0 : ndatas[2].GetCylinderToPlaneLength();
                                    var lastNpl3 = output.IndexOf("<nspl3", StringComparison.Ordinal) == -1 ? 0 : ndatas[ncount - 3].GetCylinderToPlaneLength();

                                    output = Replace("NSD1", output, ndatas[0].Diameter);
                                    output = Replace("NSL1", output, ndatas[0].Height);
                                    output = Replace("NSPL1", output, npl1);

                                    output = Replace("NSD2", output, ndatas[1].Diameter);
                                    output = Replace("NSL2", output, ndatas[1].Height);
                                    output = Replace("NSPL2", output, npl2);

                                    output = Replace("NSD3", output, ndatas[2].Diameter);
                                    output = Replace("NSL3", output, ndatas[2].Height);
                                    output = Replace("NSPL3", output, npl3);

                                    output = Replace("nsd3", output, ndatas[ncount - 3].Diameter);
                                    output = Replace("nsl3", output, ndatas[ncount - 3].Height);
                                    output = Replace("nspl3", output, lastNpl3);

                                    output = Replace("nsd2", output, ndatas[ncount - 2].Diameter);
                                    output = Replace("nsl2", output, ndatas[ncount - 2].Height);
                                    output = Replace("nspl2", output, lastNpl2);

                                    output = Replace("nsd1", output, ndatas[ncount - 1].Diameter);
                                    output = Replace("nsl1", output, ndatas[ncount - 1].Height);
                                    output = Replace("nspl1", output, lastNpl1);
                                }
                                break;
                        }

                        var datas = cylinderDatas1.Where(obj => obj.IsOuter).OrderByDescending(obj => obj.Diameter).ToList();
                        var count = datas.Count;
                        switch (count)
                        {
                            case 0:
                                break;

                            case 1:
                                {
                                    var spl1 = output.IndexOf("<SPL1", StringComparison.Ordinal) == -1 ? 0 : datas[0].GetCylinderToPlaneLength();
                                    var lastSpl1 = output.IndexOf("<spl1", StringComparison.Ordinal) == -1 ? 0 : datas[count - 1].GetCylinderToPlaneLength();
                                    output = Replace("SD1", output, datas[0].Diameter);
                                    output = Replace("SL1", output, datas[0].Height);
                                    output = Replace("SPL1", output, spl1);

                                    output = Replace("sd1", output, datas[count - 1].Diameter);
                                    output = Replace("sl1", output, datas[count - 1].Height);
                                    output = Replace("spl1", output, lastSpl1);
                                }
                                break;

                            case 2:
                                {
                                    var spl1 = output.IndexOf("<SPL1", StringComparison.Ordinal) == -1 ? 0 : datas[0].GetCylinderToPlaneLength();
                                    var lastSpl1 = output.IndexOf("<spl1", StringComparison.Ordinal) == -1 ? 0 : datas[count - 1].GetCylinderToPlaneLength();
                                    var spl2 = output.IndexOf("<SPL2", StringComparison.Ordinal) == -1 ? 0 : datas[1].GetCylinderToPlaneLength();
                                    var lastSpl2 = output.IndexOf("<spl2", StringComparison.Ordinal) == -1 ? 0 : datas[count - 2].GetCylinderToPlaneLength();

                                    output = Replace("SD1", output, datas[0].Diameter);
                                    output = Replace("SL1", output, datas[0].Height);
                                    output = Replace("SPL1", output, spl1);

                                    output = Replace("SD2", output, datas[1].Diameter);
                                    output = Replace("SL2", output, datas[1].Height);
                                    output = Replace("SPL2", output, spl2);

                                    output = Replace("sd2", output, datas[count - 2].Diameter);
                                    output = Replace("sl2", output, datas[count - 2].Height);
                                    output = Replace("spl2", output, lastSpl2);

                                    output = Replace("sd1", output, datas[count - 1].Diameter);
                                    output = Replace("sl1", output, datas[count - 1].Height);
                                    output = Replace("spl1", output, lastSpl1);
                                }
                                break;

                            default:
                                {
                                    var spl1 = output.IndexOf("<SPL1", StringComparison.Ordinal) == -1 ? 0 : datas[0].GetCylinderToPlaneLength();
                                    var lastSpl1 = output.IndexOf("<spl1", StringComparison.Ordinal) == -1 ? 0 : datas[count - 1].GetCylinderToPlaneLength();

                                    var spl2 = output.IndexOf("<SPL2", StringComparison.Ordinal) == -1 ? 0 : datas[1].GetCylinderToPlaneLength();
                                    var lastSpl2 = output.IndexOf("<spl2", StringComparison.Ordinal) == -1 ? 0 : datas[count - 2].GetCylinderToPlaneLength();

                                    var spl3 = output.IndexOf("<SPL3", StringComparison.Ordinal) == -1 ? 0 : datas[2].GetCylinderToPlaneLength();
                                    var lastSpl3 = output.IndexOf("<spl3", StringComparison.Ordinal) == -1 ? 0 : datas[count - 3].GetCylinderToPlaneLength();

                                    output = Replace("SD1", output, datas[0].Diameter);
                                    output = Replace("SL1", output, datas[0].Height);
                                    output = Replace("SPL1", output, spl1);

                                    output = Replace("SD2", output, datas[1].Diameter);
                                    output = Replace("SL2", output, datas[1].Height);
                                    output = Replace("SPL2", output, spl2);

                                    output = Replace("SD3", output, datas[2].Diameter);
                                    output = Replace("SL3", output, datas[2].Height);
                                    output = Replace("SPL3", output, spl3);

                                    output = Replace("sd3", output, datas[count - 3].Diameter);
                                    output = Replace("sl3", output, datas[count - 3].Height);
                                    output = Replace("spl3", output, lastSpl3);

                                    output = Replace("sd2", output, datas[count - 2].Diameter);
                                    output = Replace("sl2", output, datas[count - 2].Height);
                                    output = Replace("spl2", output, lastSpl2);

                                    output = Replace("sd1", output, datas[count - 1].Diameter);
                                    output = Replace("sl1", output, datas[count - 1].Height);
                                    output = Replace("spl1", output, lastSpl1);
                                }
                                break;
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// 替換字符串中EjPin.TL和StopPin.L和StopPin.S和SqrtEjPin.TL和SqrtEjPin.L和SqrtEjPin.W占位符
        /// </summary>
        /// <param name="format"></param>

        private string ProcessSpecial(string format)
        {
            var value = format;
            var body = Body;
            var ejPinRegex = NewRegex(@"EjPin\.TL");
            if (ejPinRegex.IsMatch(value))
            {
                // This analysis and the stop-pin and square-pin analyses below read the
                // CylindersFaces of the instance they run on, so the S forms run on Subsidiary.
                if (AnalysisEjPin(body, ReferenceCSys, out var tPin))
                {
                    value = Replace(ejPinRegex, value, tPin);
                }
            }

            // Both StopPin names come from one analysis, so either name alone triggers it and both
            // are filled together.
            var stopPinRegexL = NewRegex(@"StopPin\.L");
            var stopPinRegexS = NewRegex(@"StopPin\.S");
            if (stopPinRegexL.IsMatch(value) || stopPinRegexS.IsMatch(value))
            {
                if (AnalysisStopPin(body, ReferenceCSys, out var lPin, out var sPin))
                {
                    value = Replace(stopPinRegexL, value, lPin);
                    value = Replace(stopPinRegexS, value, sPin);
                }
            }

            var sqrtEjPinRegexTl = NewRegex(@"SqrtEjPin\.TL");
            var sqrtEjPinRegexL = NewRegex(@"SqrtEjPin\.L");
            var sqrtEjPinRegexW = NewRegex(@"SqrtEjPin\.W");
            if (sqrtEjPinRegexTl.IsMatch(value) || sqrtEjPinRegexL.IsMatch(value) || sqrtEjPinRegexW.IsMatch(value))
            {
                if (AnalysisSqrtEjPin(body, ReferenceCSys, out var area, out var tPin))
                {
                    // TL is the pin's length beyond the square section; L and W are the section's
                    // larger and smaller sides.
                    value = Replace(sqrtEjPinRegexTl, value, tPin);
                    value = Replace(sqrtEjPinRegexL, value, area.X);
                    value = Replace(sqrtEjPinRegexW, value, area.Y);
                }
            }

            var roundLineRegexD = NewRegex(@"RoundLine\.D");
            var roundLineRegexL = NewRegex(@"RoundLine\.L");
            var roundLineRegexND = NewRegex(@"RoundLine\.ND");
            var roundLineRegexLD = NewRegex(@"RoundLine\.LD");
            if (roundLineRegexD.IsMatch(value) || roundLineRegexL.IsMatch(value) || roundLineRegexND.IsMatch(value) || roundLineRegexLD.IsMatch(value))
            {
                if (AnalysisRoundLine(body, out var diameter, out var length, out var nDiameter, out var lDiameter))
                {
                    value = Replace(roundLineRegexD, value, diameter);
                    value = Replace(roundLineRegexL, value, length);
                    value = Replace(roundLineRegexND, value, nDiameter);
                    value = Replace(roundLineRegexLD, value, lDiameter);
                }
            }

            if (Subsidiary != null)
            {
                var body1 = Subsidiary.Body;
                var ejPinRegex1 = NewRegex(@"SEjPin\.TL");
                if (ejPinRegex1.IsMatch(value))
                {
                    if (Subsidiary.AnalysisEjPin(body1, ReferenceCSys, out var tPin))
                    {
                        value = Replace(ejPinRegex1, value, tPin);
                    }
                }

                var stopPinRegexL1 = NewRegex(@"SStopPin\.L");
                var stopPinRegexS1 = NewRegex(@"SStopPin\.S");
                if (stopPinRegexL1.IsMatch(value) || stopPinRegexS1.IsMatch(value))
                {
                    if (Subsidiary.AnalysisStopPin(body1, ReferenceCSys, out var lPin, out var sPin))
                    {
                        value = Replace(stopPinRegexL1, value, lPin);
                        value = Replace(stopPinRegexS1, value, sPin);
                    }
                }

                var sqrtEjPinRegexTl1 = NewRegex(@"SSqrtEjPin\.TL");
                var sqrtEjPinRegexL1 = NewRegex(@"SSqrtEjPin\.L");
                var sqrtEjPinRegexW1 = NewRegex(@"SSqrtEjPin\.W");
                if (sqrtEjPinRegexTl1.IsMatch(value) || sqrtEjPinRegexL1.IsMatch(value) || sqrtEjPinRegexW1.IsMatch(value))
                {
                    if (Subsidiary.AnalysisSqrtEjPin(body1, ReferenceCSys, out var area, out var tPin))
                    {
                        value = Replace(sqrtEjPinRegexTl1, value, tPin);
                        value = Replace(sqrtEjPinRegexL1, value, area.X);
                        value = Replace(sqrtEjPinRegexW1, value, area.Y);
                    }
                }

                var roundLineRegexD1 = NewRegex(@"SRoundLine\.D");
                var roundLineRegexL1 = NewRegex(@"SRoundLine\.L");
                var roundLineRegexND1 = NewRegex(@"SRoundLine\.ND");
                var roundLineRegexLD1 = NewRegex(@"SRoundLine\.LD");
                if (roundLineRegexD1.IsMatch(value) || roundLineRegexL1.IsMatch(value) || roundLineRegexND1.IsMatch(value) || roundLineRegexLD1.IsMatch(value))
                {
                    // The round-line analysis reads only the body it is given, not CylindersFaces,
                    // so it can run on this instance for the subsidiary's body.
                    if (AnalysisRoundLine(body1, out var diameter, out var length, out var nDiameter, out var lDiameter))
                    {
                        value = Replace(roundLineRegexD1, value, diameter);
                        value = Replace(roundLineRegexL1, value, length);
                        value = Replace(roundLineRegexND1, value, nDiameter);
                        value = Replace(roundLineRegexLD1, value, lDiameter);
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// 計算相切圓參數
        /// </summary>
        /// <param name="body"></param>
        /// <param name="d"></param>
        /// <param name="l"></param>
        /// <param name="nd"></param>
        /// <param name="ld"></param>
        /// <returns></returns>
        private bool AnalysisRoundLine(Body body, out double d, out double l, out double nd, out double ld)
        {
            d = 0.0;
            l = 0.0;
            nd = 0.0;
            ld = 0.0;
            // Only surface-of-revolution, parametric and offset faces are considered.
            var facesTemp = body.GetFaces().Where(obj =>
           {
               var temp = obj.SolidFaceType;
               return temp == Face.FaceType.SurfaceOfRevolution || temp == Face.FaceType.Parametric || temp == Face.FaceType.Offset;
           }).ToArray();

            var roundLineFaces = RoundLineFace.GetRoundLineFaces(facesTemp);
            var outer = roundLineFaces.Where(obj => obj.IsOuter).ToArray();
            // The outer group with the largest diameter gives d and l, with FirstOrDefault taking
            // the first group within 0.001 of the maximum. ld is l divided by π, the diameter of a
            // circle whose circumference is l.
            if (outer.Any())
            {
                var max = outer.Max(obj => obj.Diameter);
                var dataTemp = outer.FirstOrDefault(obj => Math.Abs(obj.Diameter - max) < 0.001);
                if (dataTemp != null)
                {
                    d = dataTemp.Diameter;
                    l = dataTemp.Length;
                    ld = l / Math.PI;
                    // With exactly two outer groups on a body of exactly four faces, l becomes the
                    // mean of both group lengths. Example: lengths 300 and 310 give l 305 and ld
                    // about 97.08.
                    if (outer.Length == 2 && body.GetFaces().Length == 4)
                    {
                        l = (outer[0].Length + outer[1].Length) / 2;
                        ld = l / Math.PI;
                    }
                }
            }

            // nd is the smallest inner diameter; it stays 0 when no inner group exists.
            var innser = roundLineFaces.Where(obj => !obj.IsOuter).ToArray();
            if (innser.Any())
            {
                var min = innser.Min(obj => obj.Diameter);
                var dataTemp = innser.FirstOrDefault(obj => Math.Abs(obj.Diameter - min) < 0.001);
                if (dataTemp != null)
                {
                    nd = dataTemp.Diameter;
                }
            }
            // Always reports success, so callers always substitute, writing 0 for values not
            // found.
            return true;
        }

        /// <summary>
        /// 計算止付栓尺寸
        /// </summary>
        /// <param name="body"></param>
        /// <param name="orientation"></param>
        /// <param name="longLength"></param>
        /// <param name="shortLength"></param>
        /// <returns></returns>
        private bool AnalysisStopPin(Body body, CSys orientation, out double longLength, out double shortLength)
        {
            longLength = 0.0;
            shortLength = 0.0;
            var cylinderDatas = CylindersFaces;
            if (!cylinderDatas.Any())
            {
                return false;
            }

            var outerCylinders = cylinderDatas.Where(obj => obj.IsOuter).OrderByDescending(obj => obj.Diameter).ToList();

            if (outerCylinders.Count < 3)
            {
                return false;
            }
            var smallest1 = new BoundingBox(new DisplayableObject[] { outerCylinders[1].Face }, orientation);
            var smallest2 = new BoundingBox(new DisplayableObject[] { outerCylinders[2].Face }, orientation);
            var all = new BoundingBox(new DisplayableObject[] { body }, orientation);
            // Of the second- and third-largest cylinders, the one with the smaller Z extent gives
            // shortLength, and the body's Z extent minus it gives longLength; on equal extents the
            // second-largest is kept. Example: body height 50 and extents 8 and 12 give a short
            // length of 8 and a long length of 42.
            var smallest = smallest1.Height > smallest2.Height ? smallest2 : smallest1;
            shortLength = smallest.Height;
            longLength = all.Height - smallest.Height;
            return true;
        }

        /// <summary>
        /// 計算頂針尺寸
        /// </summary>
        /// <param name="body"></param>
        /// <param name="orientation"></param>
        /// <param name="tLength"></param>
        /// <returns></returns>
        private bool AnalysisEjPin(Body body, CSys orientation, out double tLength)
        {
            tLength = 0.0;
            var cylinderDatas = CylindersFaces;
            if (!cylinderDatas.Any())
            {
                return false;
            }

            var outerCylinders = cylinderDatas.Where(obj => obj.IsOuter).OrderByDescending(obj => obj.Diameter).ToList();

            if (outerCylinders.Count < 3)
            {
                return false;
            }
            var boundingBox1 = new BoundingBox(new DisplayableObject[] { outerCylinders[0].Face, outerCylinders[2].Face }, orientation);
            var boundingBox2 = new BoundingBox(new DisplayableObject[] { outerCylinders[2].Face }, orientation);

            tLength = boundingBox1.Height - boundingBox2.Height;
            return true;
        }

        /// <summary>
        /// 計算方針尺寸
        /// </summary>
        /// <param name="body"></param>
        /// <param name="orientation"></param>
        /// <param name="outVec"></param>
        /// <param name="tLength"></param>
        /// <returns></returns>
        private bool AnalysisSqrtEjPin(Body body, CSys orientation, out Vector3 outVec, out double tLength)
        {
            var area = new Vector3(new double[3]);
            outVec = area;
            // testVec is orientation's Z axis; both the wall test and the rotation below use it.
            var testVec = orientation.ZAxis;
            tLength = 0;
            CylinderFace largestCylinder = null;
            var cylinders = CylindersFaces;
            if (cylinders.Any())
            {
                var outerCylinders = cylinders.Where(obj => obj.IsOuter).OrderByDescending(obj => obj.Diameter).ToList();
                if (outerCylinders.Count == 0)
                {
                    return false;
                }
                // The list is sorted by descending diameter, so this is the largest outer
                // cylinder.
                largestCylinder = outerCylinders[0];
            }
            if (largestCylinder == null)
            {
                return false;
            }
            // Walls are planar faces whose mid-point normal is perpendicular to Z, so they run
            // along it.
            var bottomFaces = body.GetFaces().Where(obj => obj.SolidFaceType == Face.FaceType.Planar && FaceEx.AskFaceProps2(obj, 0.5, 0.5).UnitFaceNormal.IsPerpendicular(testVec)).ToArray();
            var facePoint = FaceEx.AskFaceProps2(largestCylinder.Face, 0.5, 0.5).Point;
            // Threshold set one unit above the largest cylinder's height. A wall qualifies when
            // its extreme points along Z are farther apart than this, and its middle lies farther
            // than this from the plane through the cylinder's mid-point normal to Z.
            var testLemgth = largestCylinder.Height + 1;
            var lines = bottomFaces.Select(obj => new FaceTwoPoint(obj, testVec)).Where(obj => obj.Length > testLemgth && Math.Abs(UpGlobal.CenterPoint(obj.BottomPoint, obj.TopPoint).DistanceToPlane(facePoint, testVec)) > testLemgth).ToArray();
            var point = new Point3();
            var testPoints = lines.Select(obj => obj.BottomPoint).ToArray();
            double[] scorings = testPoints.Union(lines.Select(obj => obj.TopPoint)).Select(obj => obj.DistanceToPlane(point, testVec)).ToArray();
            // Min and Max throw on an empty sequence, so with no qualifying side faces the method
            // returns false first.
            if (!scorings.Any())
            {
                return false;
            }
            // The lowest and highest of all end points, as signed distances from the origin plane
            // normal to Z, give the span. testPoint sits halfway up, moved from a bottom point at
            // the lowest level.
            var min = scorings.Min();
            var max = scorings.Max();
            var minPoint = testPoints.First(obj => Math.Abs(obj.DistanceToPlane(point, testVec) - min) < 0.001);
            var testPoint = minPoint.Move(testVec, (max - min) / 2);
            var lineTemps = lines.Where(obj => obj.TestIntersect(testPoint)).ToArray();
            // Exactly four walls must cross that level; three or five give false.
            if (lineTemps.Length == 4)
            {
                var sideFaces = lineTemps.Select(obj => obj.TestFace).ToArray();
                // The angle between the first wall's normal and X turns the frame about Z, so the
                // next boxes line up with the walls.
                var desiredRadians = FaceEx.AskFaceProps2(lineTemps.First().TestFace, 0.5, 0.5).UnitFaceNormal.AskAngleBetween(orientation.XAxis);
                var matrix3 = Matrix3.UF_MTX3_rotate_about_axis(testVec, desiredRadians);
                // The rotated frame is a new CSys, so ReferenceCSys, which is passed in here, and
                // the frame of later box placeholders stay as they were.
                orientation = new CSys(orientation.Origin, orientation.Orientation.Multiply(matrix3));
                var sideBox = new BoundingBox(sideFaces, orientation);
                // X always takes the larger side and Y the smaller. Example: a 12×8 section gives
                // X 12 and Y 8.
                if (sideBox.Length > sideBox.Width)
                {
                    area.X = sideBox.Length;
                    area.Y = sideBox.Width;
                }
                else
                {
                    area.X = sideBox.Width;
                    area.Y = sideBox.Length;
                }

                // Box of the walls plus the cylinder face; its Z extent minus the walls' Z extent
                // is tLength.
                var pinBox = new BoundingBox(sideFaces.Union(new Face[] { largestCylinder.Face }).ToArray(), orientation);
                tLength = pinBox.Height - sideBox.Height;
                area.Z = sideBox.Height;
            }
            else
            {
                return false;
            }
            outVec = area;
            return true;
        }

        /// <summary>
        /// Tries to line a body's box up with its faces. It returns a box in a frame built from two
        /// mutually perpendicular face directions, or the original box when its axes already match
        /// the faces or no such pair exists.
        /// </summary>
        private BoundingBox TestBoundingBox(BoundingBox box)
        {
            // Only a box around a body is refined; any other box comes back as it is.
            var body = box.Proptype.OfType<Body>().FirstOrDefault();
            if (body == null)
            {
                return box;
            }

            var matrix3 = box.Orientation.Orientation;
            var testFaces = new List<TestBoundingBoxFaceData>();
            var orthogonalCount = 0;
            var orthogonals = new[] { false, false, false };
            foreach (var face in body.GetFaces())
            {
                // Only planar and cylindrical faces are examined: planar faces use their mid-point
                // normal and cylinders their axis.
                if (face.SolidFaceType == Face.FaceType.Planar || face.SolidFaceType == Face.FaceType.Cylindrical)
                {
                    var testFace = new TestBoundingBoxFaceData(face, matrix3);
                    // Planar faces square to a box axis record which axis they face.
                    if (testFace.IsOrthogonal && !testFace.IsCylindrical)
                    {
                        orthogonalCount++;
                        if (matrix3.XAxis.IsParallel(testFace.RefNormal))
                        {
                            orthogonals[0] = true;
                        }
                        else if (matrix3.YAxis.IsParallel(testFace.RefNormal))
                        {
                            orthogonals[1] = true;
                        }
                        else if (matrix3.ZAxis.IsParallel(testFace.RefNormal))
                        {
                            orthogonals[2] = true;
                        }
                    }
                    testFaces.Add(testFace);
                }

                // Once planar faces square to all three box axes have been seen, the box's axes
                // already match the faces and it is kept.
                if (orthogonals.Sum(obj => obj ? 1 : 0) > 2)
                {
                    return box;
                }
            }

            // Perpendicular is filled for every face before any grouping reads it.
            for (var i = 0; i < testFaces.Count; i++)
            {
                testFaces[i].Perpendicular = testFaces[i].GetPerpendicular(testFaces.ToArray());
            }

            // First pass: faces within about 11.5° of a box axis (largest |cosine| above 0.98),
            // grouped by how many faces are perpendicular to them and tried from the largest group
            // down. The first non-cylindrical face with two mutually perpendicular partners gives
            // the frame, built from the partners' directions, both of which are perpendicular to
            // that face's direction.
            var middles = testFaces.Where(obj => obj.Product > 0.98).ToArray();
            var groups = middles.GroupBy(obj => obj.Perpendicular.Length).ToArray();
            while (groups.Any())
            {
                var maxKey = groups.Max(obj => obj.Key);
                foreach (var testDatas in groups.Where(obj => obj.Key == maxKey))
                {
                    var testStructs = testDatas.ToArray().Where(obj => !obj.IsCylindrical).ToArray();
                    if (testStructs.Any())
                    {
                        foreach (var testData in testStructs)
                        {
                            var arrayData = testData.Perpendicular;
                            var count = arrayData.Count();
                            if (count >= 2)
                            {
                                for (var j = 0; j < count; j++)
                                {
                                    var d = arrayData[j];
                                    var partner = arrayData.FirstOrDefault(obj => obj.Normal.IsPerpendicular(d.Normal));
                                    if (partner != null)
                                    {
                                        // The new box holds the same objects in a frame at the
                                        // origin.
                                        return new BoundingBox(box.Proptype, new CSys(new Point3(), d.Normal, partner.Normal));
                                    }
                                }
                            }
                        }
                    }
                }
                groups = groups.Where(obj => obj.Key != maxKey).ToArray();
            }

            // Second pass: the remaining, less aligned faces, cylinders included this time, by the
            // same rule.
            var others = testFaces.Except(middles).ToArray();
            groups = others.GroupBy(obj => obj.Perpendicular.Length).ToArray();
            while (groups.Any())
            {
                var maxKey = groups.Max(obj => obj.Key);
                foreach (var testDatas in groups.Where(obj => obj.Key == maxKey))
                {
                    foreach (var testData in testDatas.ToArray())
                    {
                        var arrayData = testData.Perpendicular;
                        var count = arrayData.Count();
                        if (count >= 2)
                        {
                            for (var j = 0; j < count; j++)
                            {
                                var d = arrayData[j];
                                var partner = arrayData.FirstOrDefault(obj => obj.Normal.IsPerpendicular(d.Normal));
                                if (partner != null)
                                {
                                    return new BoundingBox(box.Proptype, new CSys(new Point3(), d.Normal, partner.Normal));
                                }
                            }
                        }
                    }
                }
                groups = groups.Where(obj => obj.Key != maxKey).ToArray();
            }

            // With no perpendicular pair anywhere, the original box is kept.
            return box;
        }

        /// <summary>
        /// Decides whether the body is round about this cylinder's axis. If it is, the method sets
        /// csys to a bottom-centre frame, marks the body's attributes as a cylinder blank and
        /// returns true; if not, it returns false and leaves csys unchanged.
        /// </summary>
        private bool TestCylinder1(CylinderData cylinderData, ref CSys csys)
        {
            var body = cylinderData.Face.GetBody();
            // Box in a frame whose Z is the cylinder axis. If the body is round about that axis,
            // its X or Y extent equals the diameter within 0.001.
            var matrix3 = Matrix3.UF_MTX3_initialize_z(cylinderData.Axis);
            var box = new BoundingBox(new DisplayableObject[] { body }, new CSys(new Point3(), matrix3));
            var diamter = cylinderData.Radius * 2;
            // If neither extent matches, the body is measured again in a frame turned 45° about
            // the axis.
            if (Math.Abs(diamter - box.Length) >= 0.001 && Math.Abs(diamter - box.Width) >= 0.001)
            {
                box = new BoundingBox(new DisplayableObject[] { body }, new CSys(new Point3(), matrix3.Multiply(Matrix3.UF_MTX3_rotate_about_axis(cylinderData.Axis, Math.PI / 4))));
            }

            if (Math.Abs(diamter - box.Length) < 0.001 || Math.Abs(diamter - box.Width) < 0.001)
            {
                // The origin moves from the box centre down half the height along Z, to the bottom
                // centre. The Cylinder blank type is written to the body's attributes, where
                // FeatureAuxiliary, DirectionAuxiliary and VerifyCorner read it later.
                csys = new CSys(box.AskCenter().Move(box.Orientation.ZAxis.Negated(), box.Height / 2), box.Orientation.Orientation);
                new BodyAttribute(body).BlankType = AttributeBase<Body>.BlankTypes.Cylinder;
                var blankVectorX = csys.XAxis;
                // Adjacent faces choose X. A feature whose direction is within 0.001 rad of square
                // to the axis is collected; the first planar normal wins, then a cylinder axis,
                // then a cone axis, and Y is Z crossed with X. If none is collected, X stays as
                // the box gave it.
                var faces = FaceEx.AskAdjacFaces(cylinderData.Face);
                var cylinderDatas = new List<CylinderData>();
                var coneDatas = new List<ConeData>();
                var facePropses = new List<FaceProps>();
                foreach (var face in faces)
                {
                    if (face.SolidFaceType == Face.FaceType.Cylindrical)
                    {
                        var p = FaceEx.AskCylinderData(face);
                        var pVector = p.Axis;
                        // An adjacent feature already parallel or perpendicular to the current X
                        // leaves X as it is, and the method returns at once. A feature along the
                        // turning axis, such as an end face, is perpendicular to any X and does not
                        // count.
                        if ((pVector.IsParallel(blankVectorX) || pVector.IsPerpendicular(blankVectorX)) && !pVector.IsParallel(csys.ZAxis))
                        {
                            return true;
                        }

                        if (Math.Abs(pVector.AskAngleBetween(csys.ZAxis) - Math.PI / 2) < 0.001)
                        {
                            cylinderDatas.Add(p);
                        }
                    }
                    else if (face.SolidFaceType == Face.FaceType.Conical)
                    {
                        var p = FaceEx.AskConeData(face);
                        var pVector = p.GetAxis().Axis;
                        if ((pVector.IsParallel(blankVectorX) || pVector.IsPerpendicular(blankVectorX)) && !pVector.IsParallel(csys.ZAxis))
                        {
                            return true;
                        }

                        if (Math.Abs(pVector.AskAngleBetween(csys.ZAxis) - Math.PI / 2) < 0.001)
                        {
                            coneDatas.Add(p);
                        }
                    }
                    else if (face.SolidFaceType == Face.FaceType.Planar)
                    {
                        var p = FaceEx.AskFaceProps2(face, 0.5, 0.5);
                        if ((p.UnitFaceNormal.IsParallel(blankVectorX) || p.UnitFaceNormal.IsPerpendicular(blankVectorX)) && !p.UnitFaceNormal.IsParallel(csys.ZAxis))
                        {
                            return true;
                        }

                        if (Math.Abs(p.UnitFaceNormal.AskAngleBetween(csys.ZAxis) - Math.PI / 2) < 0.001)
                        {
                            facePropses.Add(p);
                        }
                    }
                }

                if (facePropses.Any())
                {
                    var v = facePropses.First().UnitFaceNormal;
                    csys = new CSys(csys.Origin, new Matrix3(v, csys.ZAxis.Cross(v), csys.ZAxis));
                }
                else if (cylinderDatas.Any())
                {
                    var v = cylinderDatas.First().Axis;
                    csys = new CSys(csys.Origin, new Matrix3(v, csys.ZAxis.Cross(v), csys.ZAxis));
                }
                else if (coneDatas.Any())
                {
                    var v = coneDatas.First().GetAxis().Axis;
                    csys = new CSys(csys.Origin, new Matrix3(v, csys.ZAxis.Cross(v), csys.ZAxis));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches the body's cylinders for one that reaches the outside of the box and that
        /// TestCylinder1 accepts as the body's round form. If one is accepted it returns true with
        /// cSys set by TestCylinder1; otherwise it may relabel cSys's axes, marks the body as a box
        /// blank, and returns false.
        /// </summary>
        private bool TestCylinder2(BoundingBox box, ref CSys cSys)
        {
            // The box must hold a Body first, or the cast throws.
            var body = (Body)box.Proptype.First();

            var cylinderDatas = body.GetFaces().Where(obj => obj.SolidFaceType == Face.FaceType.Cylindrical).Select(obj => FaceEx.AskCylinderData(obj)).ToArray();

            var mc = box.AskMinCorner();
            var xc = box.AskMaxCorner();
            var m3 = box.Orientation;
            var angle = Math.PI / 4;
            var pi1 = Math.PI / 2;
            var xv = m3.XAxis;
            var yv = m3.YAxis;
            var zv = m3.ZAxis;
            var xvn = m3.XAxis.Negated();
            var yvn = m3.YAxis.Negated();
            var zvn = m3.ZAxis.Negated();
            double[] xvA = xv;
            double[] yvA = yv;
            double[] zvA = zv;
            double[] xvAN = xvn;
            double[] yvAN = yvn;
            double[] zvAN = zvn;
            var result = new double[3];
            var points = new int[3];
            foreach (var temp in cylinderDatas)
            {
                // This test holds when the axis lies within 45° of +Z or −Z. Example: an axis 30°
                // from Z gives |(30°−90°)| = 60°, and |60°−90°| = 30°, below 45°, so it holds; an
                // axis at 60° gives 60°, so it fails.
                if (Math.Abs(Math.Abs(temp.Axis.AskAngleBetween(zv) - pi1) - pi1) < angle)
                {
                    // AskExtreme finds the face's extreme point in +X, with ties broken along Y
                    // and then Z. If that point lies on the box's +X side within 0.001, the
                    // cylinder reaches the outside, and TestCylinder1 is asked to accept it. The
                    // same is tried for +Y, −X and −Y.
                    theUfSession.Modl.AskExtreme(temp.Face.Tag, xvA, yvA, zvA, out var _, result);
                    if (Math.Abs(new Point3(result).DistanceToPlane(xc, xv)) < 0.001 && TestCylinder1(temp, ref cSys))
                    {
                        return true;
                    }
                    theUfSession.Modl.AskExtreme(temp.Face.Tag, yvA, xvA, zvA, out var _, result);
                    if (Math.Abs(new Point3(result).DistanceToPlane(xc, yv)) < 0.001 && TestCylinder1(temp, ref cSys))
                    {
                        return true;
                    }
                    theUfSession.Modl.AskExtreme(temp.Face.Tag, xvAN, yvA, zvA, out var _, result);
                    if (Math.Abs(new Point3(result).DistanceToPlane(mc, xvn)) < 0.001 && TestCylinder1(temp, ref cSys))
                    {
                        return true;
                    }
                    theUfSession.Modl.AskExtreme(temp.Face.Tag, yvAN, xvA, zvA, out var _, result);
                    if (Math.Abs(new Point3(result).DistanceToPlane(mc, yvn)) < 0.001 && TestCylinder1(temp, ref cSys))
                    {
                        return true;
                    }
                    // Near-Z cylinders that were not accepted are counted; points holds the counts
                    // for the X, Y and Z directions, in that order.
                    points[2]++;
                }
            }

            foreach (var temp in cylinderDatas)
            {
                if (Math.Abs(Math.Abs(temp.Axis.AskAngleBetween(xv) - pi1) - pi1) < angle)
                {
                    theUfSession.Modl.AskExtreme(temp.Face.Tag, yvA, zvA, xvA, out var _, result);
                    if (Math.Abs(new Point3(result).DistanceToPlane(xc, yv)) < 0.001 && TestCylinder1(temp, ref cSys))
                    {
                        return true;
                    }
                    theUfSession.Modl.AskExtreme(temp.Face.Tag, zvA, yvA, xvA, out var _, result);
                    if (Math.Abs(new Point3(result).DistanceToPlane(xc, zv)) < 0.001 && TestCylinder1(temp, ref cSys))
                    {
                        return true;
                    }
                    theUfSession.Modl.AskExtreme(temp.Face.Tag, yvAN, zvAN, xvA, out var _, result);
                    if (Math.Abs(new Point3(result).DistanceToPlane(mc, yvn)) < 0.001 && TestCylinder1(temp, ref cSys))
                    {
                        return true;
                    }
                    theUfSession.Modl.AskExtreme(temp.Face.Tag, zvAN, yvAN, xvA, out var _, result);
                    if (Math.Abs(new Point3(result).DistanceToPlane(mc, zvn)) < 0.001 && TestCylinder1(temp, ref cSys))
                    {
                        return true;
                    }
                    points[0]++;
                }
            }

            foreach (var temp in cylinderDatas)
            {
                if (Math.Abs(Math.Abs(temp.Axis.AskAngleBetween(yv) - pi1) - pi1) < angle)
                {
                    theUfSession.Modl.AskExtreme(temp.Face.Tag, xvA, zvA, yvA, out var _, result);
                    if (Math.Abs(new Point3(result).DistanceToPlane(xc, xv)) < 0.001 && TestCylinder1(temp, ref cSys))
                    {
                        return true;
                    }
                    theUfSession.Modl.AskExtreme(temp.Face.Tag, zvA, xvA, yvA, out var _, result);
                    if (Math.Abs(new Point3(result).DistanceToPlane(xc, zv)) < 0.001 && TestCylinder1(temp, ref cSys))
                    {
                        return true;
                    }
                    theUfSession.Modl.AskExtreme(temp.Face.Tag, xvAN, zvAN, yvA, out var _, result);
                    if (Math.Abs(new Point3(result).DistanceToPlane(mc, xvn)) < 0.001 && TestCylinder1(temp, ref cSys))
                    {
                        return true;
                    }
                    theUfSession.Modl.AskExtreme(temp.Face.Tag, zvAN, xvAN, yvA, out var _, result);
                    if (Math.Abs(new Point3(result).DistanceToPlane(mc, zvn)) < 0.001 && TestCylinder1(temp, ref cSys))
                    {
                        return true;
                    }
                    points[1]++;
                }
            }

            // If Z's count is not the largest, the axes are relabelled so that the direction with
            // the most cylinders becomes Z: X gives (Y, Z, X) and Y gives (Z, X, Y). A tie with Z
            // keeps the frame. Example: counts X 3, Y 1, Z 2 make the old X the new Z.
            var max = points.Max();
            if (points[2] != max)
            {
                if (points[0] == max)
                {
                    cSys = new CSys(cSys.Origin, new Matrix3(cSys.YAxis, cSys.ZAxis, cSys.XAxis));
                }
                else if (points[1] == max)
                {
                    cSys = new CSys(cSys.Origin, new Matrix3(cSys.ZAxis, cSys.XAxis, cSys.YAxis));
                }
            }

            // No round outer form was found: the body is marked with the Box blank type and false
            // is returned.
            new BodyAttribute(body).BlankType = AttributeBase<Body>.BlankTypes.Box;
            return false;
        }

        /// <summary>
        /// Picks a frame for the body: Z is the box axis nearest the data part's up direction, and
        /// X the in-plane axis nearest absolute X. A round body keeps its TestCylinder1 frame; a
        /// box-shaped body gets its origin at the minimum corner.
        /// </summary>
        private CSys FeatureAuxiliary(BoundingBox box)
        {
            // The box is first squared to the body's faces where TestBoundingBox can do so.
            box = TestBoundingBox(box);

            var minOrientation = box.Orientation;
            var body = (Body)box.Proptype.First();
            // The data part's Z axis serves as up. First only +Z and −Z of the box are compared,
            // and the one at the smaller angle to it becomes Z.
            var vector = UpDataPart.GetDataPart().Matrix.ZAxis;
            var orientationMin = box.Orientation;
            var sc = vector.AskAngleBetween(orientationMin.ZAxis);
            var vector1 = orientationMin.ZAxis;
            var vector2 = orientationMin.YAxis;

            if (vector.AskAngleBetween(orientationMin.ZAxis.Negated()) < sc)
            {
                sc = vector.AskAngleBetween(orientationMin.ZAxis.Negated());
                vector1 = orientationMin.ZAxis.Negated();
                vector2 = orientationMin.YAxis;
            }

            // Z along the chosen box ±Z and Y along box Y; X is Y crossed with Z, which keeps the
            // frame right-handed.
            var orientation1 = new CSys(new Point3(), new Matrix3(vector2.Cross(vector1), vector2, vector1));
            // A round body takes its frame from TestCylinder1. Otherwise the up search goes on
            // over ±X and ±Y, starting from the ±Z result, and the frame is rebuilt, which
            // discards any relabelling done by TestCylinder2.
            if (TestCylinder2(box, ref orientation1))
            {
                minOrientation = orientation1;
            }
            else
            {
                if (vector.AskAngleBetween(orientationMin.XAxis) < sc)
                {
                    sc = vector.AskAngleBetween(orientationMin.XAxis);
                    vector1 = orientationMin.XAxis;
                    vector2 = orientationMin.ZAxis;
                }

                if (vector.AskAngleBetween(orientationMin.XAxis.Negated()) < sc)
                {
                    sc = vector.AskAngleBetween(orientationMin.XAxis.Negated());
                    vector1 = orientationMin.XAxis.Negated();
                    vector2 = orientationMin.ZAxis;
                }

                if (vector.AskAngleBetween(orientationMin.YAxis) < sc)
                {
                    sc = vector.AskAngleBetween(orientationMin.YAxis);
                    vector1 = orientationMin.YAxis;
                    vector2 = orientationMin.XAxis;
                }

                if (vector.AskAngleBetween(orientationMin.YAxis.Negated()) < sc)
                {
                    sc = vector.AskAngleBetween(orientationMin.YAxis.Negated());
                    vector1 = orientationMin.YAxis.Negated();
                    vector2 = orientationMin.XAxis;
                }
                orientation1 = new CSys(new Point3(), new Matrix3(vector2.Cross(vector1), vector2, vector1));
            }

            // Second stage: among ±X and ±Y, the axis nearest absolute X becomes X. Each choice is
            // a quarter-turn about Z, paired with a Y that leaves Z unchanged.
            vector = new Vector3(new double[] { 1, 0, 0 });
            sc = vector.AskAngleBetween(orientation1.XAxis);
            vector1 = orientation1.XAxis;
            vector2 = orientation1.YAxis;
            if (vector.AskAngleBetween(orientation1.XAxis.Negated()) < sc)
            {
                sc = vector.AskAngleBetween(orientation1.XAxis.Negated());
                vector1 = orientation1.XAxis.Negated();
                vector2 = orientation1.YAxis.Negated();
            }
            if (vector.AskAngleBetween(orientation1.YAxis) < sc)
            {
                sc = vector.AskAngleBetween(orientation1.YAxis);
                vector1 = orientation1.YAxis;
                vector2 = orientation1.XAxis.Negated();
            }
            if (vector.AskAngleBetween(orientation1.YAxis.Negated()) < sc)
            {
                sc = vector.AskAngleBetween(orientation1.YAxis.Negated());
                vector1 = orientation1.YAxis.Negated();
                vector2 = orientation1.XAxis;
            }
            orientation1 = new CSys(new Point3(), new Matrix3(vector1, vector2, orientation1.ZAxis));

            box = new BoundingBox(new DisplayableObject[] { body }, orientation1);
            // A box-shaped body gets the re-measured box's frame with its origin at the minimum
            // corner; a round body keeps the TestCylinder1 frame, so the second stage does not
            // affect it.
            if (new BodyAttribute(body).BlankType != AttributeBase<Body>.BlankTypes.Cylinder)
            {
                minOrientation = box.Orientation;
                minOrientation.Origin = box.AskMinCorner();
            }

            return minOrientation;
        }

        /// <summary>
        /// Turns the frame a quarter-turn about Z when the box is wider than it is long, so the
        /// longer side runs along X; Z stays the same because (−Y) × X = Z. Example: a 40×100 box
        /// becomes 100×40. Returns whether it turned.
        /// </summary>
        private bool DirectionAuxiliary(ref BoundingBox box)
        {
            var minOrientation = box.Orientation;
            if (box.Length < box.Width)
            {
                // A box-shaped body also moves its origin by the width along the old Y, so the
                // origin stays at the minimum corner in the new frame; a cylinder keeps its
                // centred origin.
                box = new BodyAttribute((Body)box.Proptype.First()).BlankType == AttributeBase<Body>.BlankTypes.Cylinder ?
                    new BoundingBox(box.Proptype, new CSys(minOrientation.Origin, minOrientation.YAxis.Negated(), minOrientation.XAxis, minOrientation.YAxis.Negated().Cross(minOrientation.XAxis))) :
                    new BoundingBox(box.Proptype, new CSys(minOrientation.Origin.Move(minOrientation.YAxis, box.Width), minOrientation.YAxis.Negated(), minOrientation.XAxis, minOrientation.YAxis.Negated().Cross(minOrientation.XAxis)));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the origin to the opposite side of the box along each axis where no planar face's
        /// mid-point lies within 0.002 of the plane through the origin normal to that axis. Z is
        /// tested for every body, X and Y only for bodies not marked as cylinders. Example: with no
        /// face at the origin's Z level, the origin moves up by the box height.
        /// </summary>
        private void VerifyCorner(Body body, ref BoundingBox box)
        {
            var faceProps = body.GetFaces().Where(obj => obj.SolidFaceType == Face.FaceType.Planar).Select(obj => FaceEx.AskFaceProps2(obj, 0.5, 0.5)).ToArray();
            var minOrientation = box.Orientation;
            // mc keeps the original origin, so all three tests measure against it even after
            // earlier moves; a move along one axis does not change the other planes.
            var mc = minOrientation.Origin;
            const double tolerance = 0.002;
            var allow = true;
            foreach (var t in faceProps)
            {
                if (Math.Abs(t.Point.DistanceToPlane(mc, minOrientation.ZAxis)) < tolerance)
                {
                    allow = false;
                    break;
                }
            }
            if (allow)
            {
                minOrientation.Origin = minOrientation.Origin.Move(minOrientation.ZAxis, box.Height);
            }

            if (new BodyAttribute(body).BlankType != AttributeBase<Body>.BlankTypes.Cylinder)
            {
                var allow0 = true;
                foreach (var t in faceProps)
                {
                    if (Math.Abs(t.Point.DistanceToPlane(mc, minOrientation.XAxis)) < tolerance)
                    {
                        allow0 = false;
                        break;
                    }
                }
                if (allow0)
                {
                    minOrientation.Origin = minOrientation.Origin.Move(minOrientation.XAxis, box.Length);
                }
            }

            if (new BodyAttribute(body).BlankType != AttributeBase<Body>.BlankTypes.Cylinder)
            {
                var allow0 = true;
                foreach (var t in faceProps)
                {
                    if (Math.Abs(t.Point.DistanceToPlane(mc, minOrientation.YAxis)) < tolerance)
                    {
                        allow0 = false;
                        break;
                    }
                }
                if (allow0)
                {
                    minOrientation.Origin = minOrientation.Origin.Move(minOrientation.YAxis, box.Width);
                }
            }
            // The edited frame is written back through the ref box.
            box.Orientation = minOrientation;
        }
        /// <summary>
        /// Frame inferred from the body's long side walls: the axis comes from the box's longest
        /// side, and X and Y from the largest perpendicular pair of walls crossing the middle of
        /// the body.
        /// </summary>
        private CSys InferredCoordinatesLift()
        {
            var referenceCys = new CSys();
            //预测长方体建立坐标系
            var minBox = new BoundingBox(new DisplayableObject[] { Body }, false);
            // The longest box side picks the test axis: Z by default, X when Length exceeds
            // Height, and Y when Width exceeds both; ties keep the earlier choice.
            var testVec = minBox.Orientation.ZAxis;
            var testL = minBox.Height;

            if (minBox.Length > minBox.Height)
            {
                testVec = minBox.Orientation.XAxis;
                testL = minBox.Length;
            }
            if (minBox.Width > minBox.Height && minBox.Width > minBox.Length)
            {
                testVec = minBox.Orientation.YAxis;
                testL = minBox.Width;
            }
            // Side faces are planar faces whose normals lie more than 60° from the axis (|cos|
            // below 0.5). Only those whose extreme points along the axis are more than half the
            // axis length apart are kept.
            var sideFaces = Body.GetFaces().Where(obj => obj.SolidFaceType == Face.FaceType.Planar && Math.Abs(FaceEx.AskFaceProps2(obj, 0.5, 0.5).UnitFaceNormal.Dot(testVec)) < 0.5).ToArray();
            var virtualFaceData = sideFaces.Select(obj => new FaceTwoPoint(obj, testVec)).Where(obj => obj.Length > testL / 2).ToArray();
            var point = new Point3();
            var testPoints = virtualFaceData.Select(obj => obj.BottomPoint).ToArray();
            double[] scorings = testPoints.Union(virtualFaceData.Select(obj => obj.TopPoint)).Select(obj => obj.DistanceToPlane(point, testVec)).ToArray();
            // With no qualifying side faces, Min would throw, so the default frame is returned.
            if (!scorings.Any())
            {
                return referenceCys;
            }
            var min = scorings.Min();
            var max = scorings.Max();
            // testPoint lies halfway between the lowest and highest end points, moved up from a
            // bottom point at the lowest level.
            var minPoint = testPoints.First(obj => Math.Abs(obj.DistanceToPlane(point, testVec) - min) < 0.001);
            var testPoint = minPoint.Move(testVec, (max - min) / 2);
            var crossingFaces = virtualFaceData.Where(obj => obj.TestIntersect(testPoint)).ToArray();
            // Needs at least four faces crossing that level. They are sorted by area, largest
            // first, and the first pair with perpendicular normals, taken with the earlier face
            // first, sets the frame; the origin goes to the minimum corner of the body's box in
            // that frame.
            if (crossingFaces.Length >= 4)
            {
                var faceAreas = crossingFaces.Select(obj => new FaceArea(new[] { obj.TestFace })).ToList();
                faceAreas.Sort((x, y) =>
                {
                    if (x.Area < y.Area)
                    {
                        return 1;
                    }
                    if (x.Area > y.Area)
                    {
                        return -1;
                    }
                    return 0;
                });
                for (var j = 0; j < faceAreas.Count; j++)
                {
                    var d = FaceEx.AskFaceProps2(faceAreas[j].Faces.First(), 0.5, 0.5).UnitFaceNormal;
                    for (var k = j + 1; k < faceAreas.Count; k++)
                    {
                        var dd = FaceEx.AskFaceProps2(faceAreas[k].Faces.First(), 0.5, 0.5).UnitFaceNormal;
                        if (d.IsPerpendicular(dd))
                        {
                            var frame = new CSys(new Point3(), new Matrix3(d, dd));
                            var minBoxNew = new BoundingBox(minBox.Proptype, frame);
                            return new CSys(minBoxNew.AskMinCorner(), new Matrix3(d, dd));
                        }
                    }
                }
            }
            // With fewer than four crossing faces or no perpendicular pair, a default-constructed
            // CSys is returned.
            return referenceCys;
        }
        /// <summary>
        /// FeatureAuxiliary picks the frame, the box is measured again in it, and
        /// DirectionAuxiliary turns it so that the longer side runs along X.
        /// </summary>
        private CSys InferredCoordinates()
        {
            //預測長方體建立坐標系
            var minBox = new BoundingBox(new DisplayableObject[] { Body }, false);

            var minOrientation = FeatureAuxiliary(minBox);
            minBox = new BoundingBox(minBox.Proptype, minOrientation);
            DirectionAuxiliary(ref minBox);
            return minBox.Orientation;
        }
        /// <summary>
        /// Returns a frame and leaves ReferenceCSys as it is. PiecePart's Lift setting selects the
        /// side-wall method, and any other setting the box-and-cylinder method; with no Body it
        /// returns ReferenceCSys.
        /// </summary>
        internal CSys CalculateOrientation()
        {
            if (Body != null)
            {
                if (PiecePart.ReferenceCSYS == PiecePart.ReferenceCSYSs.Lift)
                {
                    return InferredCoordinatesLift();
                }
                return InferredCoordinates();
            }
            return ReferenceCSys;
        }

        /// <summary>
        /// Stores its result in ReferenceCSys and returns it. A part whose largest outer cylinder
        /// spans one side of the box takes the cylinder frame; otherwise the block scoring decides.
        /// The cylinder test is skipped when the body has no representative cylinder faces.
        /// </summary>
        internal CSys CalculateOrientation2()
        {
            var box = new BoundingBox(new DisplayableObject[] { Body }, false);
            if (CylindersFaces.Any() && ProcessCylinderAtOut(box))
            {
                return ReferenceCSys;
            }
            ProcessBlockPiece(box);
            return ReferenceCSys;
        }

        /// <summary>
        /// Treats the body as turned when its largest outer cylinder spans one side of the box, and
        /// then sets ReferenceCSys along that cylinder's axis.
        /// </summary>
        private bool ProcessCylinderAtOut(BoundingBox box)
        {
            var outerCylindersFaces = CylindersFaces.Where(obj => obj.IsOuter).OrderByDescending(obj => obj.Diameter).ToList();
            if (outerCylindersFaces.Any())
            {
                var diameterCylinder = outerCylindersFaces[0];

                // The largest outer diameter must equal one of the box sides within 0.01, for
                // example 20.005 against 20.
                if (CompareDouble(diameterCylinder.Diameter, box.Length) || CompareDouble(diameterCylinder.Diameter, box.Width) || CompareDouble(diameterCylinder.Diameter, box.Height))
                {
                    // Of the outer cylinders parallel to it, the tallest gives the axis (up), and
                    // its MinorAxis gives the front direction.
                    var diameterCylinder0 = outerCylindersFaces.Where(obj => obj.MajorAxis.IsParallel(diameterCylinder.MajorAxis)).OrderByDescending(obj => obj.Height).ToList()[0];
                    var up = diameterCylinder0.MajorAxis;
                    var front = diameterCylinder0.MinorAxis;
                    // If the largest cylinder lies on the positive side of the tallest one, as
                    // AskDistance measures it along the axis, up is reversed.
                    if (diameterCylinder.Position.AskDistance(diameterCylinder0.Position, diameterCylinder0.MajorAxis) > 0)
                    {
                        up = -up;
                    }
                    // The frame has the tallest cylinder's position as origin and up as its third
                    // axis; MoveToBottom then moves the origin to the body's lowest level along
                    // it.
                    var z = up * front;
                    var x = z * up;
                    ReferenceCSys = MoveToBottom(new CSys(diameterCylinder0.Position, x, z, up));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks Z from the inner cylinders that are parallel to a box axis: the axis with strictly
        /// the most of them, using the tallest one in that set. When no axis leads, the first of
        /// the combined list ordered by MajorAxis is used. X starts from a box axis, the pair is
        /// made square, and MoveToBottom places the origin.
        /// </summary>
        private bool ProcessInsetWithHole(BoundingBox box)
        {
            var innserCylindersFaces = CylindersFaces.Where(obj => !obj.IsOuter).ToList();
            if (innserCylindersFaces.Any())
            {
                var innerCylindersFaces0 = innserCylindersFaces.Where(obj => obj.MajorAxis.IsParallel(box.Orientation.XAxis)).ToList();
                var innerCylindersFaces1 = innserCylindersFaces.Where(obj => obj.MajorAxis.IsParallel(box.Orientation.YAxis)).ToList();
                var innerCylindersFaces2 = innserCylindersFaces.Where(obj => obj.MajorAxis.IsParallel(box.Orientation.ZAxis)).ToList();
                if (innerCylindersFaces0.Any() || innerCylindersFaces1.Any() || innerCylindersFaces2.Any())
                {
                    Vector3 x, z;
                    if (innerCylindersFaces0.Count > innerCylindersFaces1.Count && innerCylindersFaces0.Count > innerCylindersFaces2.Count)
                    {
                        var minCylinders = innerCylindersFaces0.OrderByDescending(obj => obj.Height).First();
                        x = box.Orientation.YAxis;
                        z = minCylinders.MajorAxis;
                    }
                    else if (innerCylindersFaces1.Count > innerCylindersFaces0.Count && innerCylindersFaces1.Count > innerCylindersFaces2.Count)
                    {
                        var minCylinders = innerCylindersFaces1.OrderByDescending(obj => obj.Height).First();
                        x = box.Orientation.ZAxis;
                        z = minCylinders.MajorAxis;
                    }
                    else if (innerCylindersFaces2.Count > innerCylindersFaces1.Count && innerCylindersFaces2.Count > innerCylindersFaces1.Count)
                    {
                        var minCylinders = innerCylindersFaces2.OrderByDescending(obj => obj.Height).First();
                        x = box.Orientation.ZAxis;
                        z = minCylinders.MajorAxis;
                    }
                    else
                    {
                        var minCylinders = innerCylindersFaces0.Union(innerCylindersFaces1).Union(innerCylindersFaces2).OrderByDescending(obj => obj.MajorAxis).First();
                        if (innerCylindersFaces0.Contains(minCylinders))
                        {
                            x = box.Orientation.YAxis;
                            z = minCylinders.MajorAxis;
                        }
                        else if (innerCylindersFaces1.Contains(minCylinders))
                        {
                            x = box.Orientation.ZAxis;
                            z = minCylinders.MajorAxis;
                        }
                        else
                        {
                            x = box.Orientation.ZAxis;
                            z = minCylinders.MajorAxis;
                        }
                    }
                    var y = z * x;
                    x = y * z;
                    ReferenceCSys = MoveToBottom(new CSys(box.Orientation.Origin, x, y, z));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Measures Body in cSys and moves the origin along Z by the box's MinZ, so it lies at the
        /// body's lowest Z level. If the box is wider than long, X and Y take a quarter-turn about
        /// Z (the new X is the old Y, the new Y the old −X), so the longer side runs along X.
        /// Example: length 30 and width 50 are swapped.
        /// </summary>
        private CSys MoveToBottom(CSys cSys)
        {
            var box = new BoundingBox(new DisplayableObject[] { Body }, cSys);
            var result = box.Orientation;
            var point = result.Origin + result.ZAxis * box.MinZ;
            if (box.Width <= box.Length)
            {
                return new CSys(point, result.XAxis, result.YAxis, result.ZAxis);
            }

            return new CSys(point, result.YAxis, -result.XAxis, result.ZAxis);
        }

        /// <summary>
        /// Ranks the body's face directions with VectorScoring.GetScorings against the box frame. A
        /// zero top score leads to a retry with an axis from the most common cylinder direction,
        /// and then one with the most common direction of any face; a non-zero score on that last
        /// retry takes its frame at once. Otherwise the two best-scored directions set the frame,
        /// and MoveToBottom places it. It always returns true.
        /// </summary>
        private bool ProcessBlockPiece(BoundingBox box)
        {
            var minOrientation = box.Orientation;
            var faceVectors = FaceAndVector.GetFaceVectors(Body);
            var scorings = VectorScoring.GetScorings(minOrientation, faceVectors);
            if (scorings[0].Score == 0 || scorings[0].Score == 0)
            {
                // 16 is the cylinder code of the face type stored by FaceAndVector.
                var cylinderVectors = faceVectors.Where(obj => obj.FaceType == 16).ToList();
                if (cylinderVectors.Any())
                {
                    // The group that ArrayComparer ranks largest gives the axis. z is the first
                    // cylinder direction perpendicular to it or, failing that, the first box axis
                    // not parallel to it, and the two * products then make the frame square.
                    var cylinderMajorAxis = cylinderVectors.GroupBy(obj => obj.Vector).OrderByDescending(obj => obj.ToArray(), new ArrayComparer<FaceAndVector>()).Select(obj => obj.Key).FirstOrDefault();
                    var z = cylinderVectors.FirstOrDefault(obj => obj.Vector.IsPerpendicular(cylinderMajorAxis))?.Vector ??
                            new[] { minOrientation.XAxis, minOrientation.YAxis, minOrientation.ZAxis }.FirstOrDefault(obj => !obj.IsParallel(cylinderMajorAxis));
                    var x = cylinderMajorAxis * z;
                    z = x * cylinderMajorAxis;
                    scorings = VectorScoring.GetScorings(new CSys(minOrientation.Origin, z, x, cylinderMajorAxis), faceVectors);
                }
            }

            if (scorings[0].Score == 0 || scorings[0].Score == 0)
            {
                var cylinderMajorAxis = faceVectors.GroupBy(obj => obj.Vector).OrderByDescending(obj => obj.ToArray(), new ArrayComparer<FaceAndVector>()).Select(obj => obj.Key).FirstOrDefault();
                var z = faceVectors.FirstOrDefault(obj => obj.Vector.IsPerpendicular(cylinderMajorAxis))?.Vector ??
                        new[] { minOrientation.XAxis, minOrientation.YAxis, minOrientation.ZAxis }.FirstOrDefault(obj => !obj.IsParallel(cylinderMajorAxis));
                var x = cylinderMajorAxis * z;
                z = x * cylinderMajorAxis;
                var orientation = new CSys(minOrientation.Origin, z, x, cylinderMajorAxis);

                scorings = VectorScoring.GetScorings(orientation, faceVectors);
                if (scorings[0].Score != 0 && scorings[0].Score != 0)
                {
                    ReferenceCSys = MoveToBottom(orientation);
                    return true;
                }
            }

            // The best-scored direction becomes the frame's third axis, and the second direction
            // is made square to it.
            var vector1 = scorings[0].Vector;
            var vector2 = scorings[1].Vector;
            var vector3 = vector1 * vector2;
            vector2 = vector3 * vector1;
            ReferenceCSys = MoveToBottom(new CSys(minOrientation.Origin, vector2, vector3, vector1));
            return true;
        }

        /// <summary>
        /// True when the absolute difference is strictly below the tolerance, which defaults to
        /// 0.01.
        /// </summary>
        private bool CompareDouble(double d1, double d2, double tolerence = 0.01)
        {
            return Math.Abs(d1 - d2) < tolerence;
        }

        #endregion

        #region RoundLineFace

        /// <summary>
        /// A connected set of constant-radius faces, with its diameter, its side (outer or inner)
        /// and its summed mean arc length.
        /// </summary>
        private class RoundLineFace
        {
            private RoundLineFace(Face[] faces)
            {
                Faces = faces;
                var face = faces.First();
                var isRevolved = face.SolidFaceType == Face.FaceType.SurfaceOfRevolution;
                // Revolved faces are sampled at (u 0.5, v 0) and other faces at (u 0, v 0.5); the
                // first radius there, doubled, gives the diameter.
                FaceProps props = isRevolved ? FaceEx.AskFaceProps2(face, 0.5, 0.0) : FaceEx.AskFaceProps2(face, 0.0, 0.5);
                var middleFaceProp = FaceEx.AskFaceProps2(face, 0.5, 0.5);

                Diameter = Math.Abs(props.Radii[0]) * 2;
                // Two surface points are each moved one unit along their normals. If that moves
                // them farther apart, the normals diverge and the face counts as outer; only the
                // first face decides for the whole set.
                IsOuter = props.Point.AskDistance(middleFaceProp.Point) < (props.Point + props.UnitFaceNormal).AskDistance(middleFaceProp.Point + middleFaceProp.UnitFaceNormal);
                var ufSession = SessionEx.GetUFSession();
                var length = 0.0;
                try
                {
                    foreach (var temp in faces)
                    {
                        // Isoparametric curves are created as real features to measure arc length.
                        // They are deleted right away, even when measuring fails, so the part is
                        // left without them.
                        var curves = GetParametricCurves(temp, isRevolved);
                        if (curves != null)
                        {
                            try
                            {
                                if (curves.Length > 1)
                                {
                                    ufSession.Curve.AskArcLength(curves[0].Tag, 0, 1, ModlUnits.ModlMmeter, out var m);
                                    ufSession.Curve.AskArcLength(curves[1].Tag, 0, 1, ModlUnits.ModlMmeter, out var m1);
                                    // Each face adds the mean arc length of its first two
                                    // isoparametric curves; a face that yields fewer than two
                                    // curves adds nothing.
                                    length += (m + m1) / 2;
                                }
                            }
                            finally
                            {
                                foreach (var curve in curves)
                                {
                                    ufSession.Obj.DeleteObject(curve.Tag);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    e.Data.Clear();
                    // A length missing some faces is no length: it is left at 0, as not found.
                    length = 0.0;
                }

                Length = length;
                // LDiameter is set only for a single revolved face, as Length divided by π.
                if (faces.Length == 1 & isRevolved)
                {
                    LDiameter = Length / Math.PI;
                }
            }

            /// <summary>
            /// Builds three isoparametric curves on the face as a feature in the work part, along V
            /// when alongV is true and along U otherwise. The builder is destroyed whether or not
            /// the commit succeeds. Returns null when the commit yields no IsoparametricCurves; the
            /// caller owns the curves and deletes them.
            /// </summary>
            internal Curve[] GetParametricCurves(Face face, bool alongV = false)
            {
                var workPart = Session.GetSession().Parts.Work;

                IsoparametricCurves nullNXOpen_Features_IsoparametricCurves = null;
                var isoparametricCurvesBuilder1 = workPart.Features.CreateIsoparametricCurvesBuilder(nullNXOpen_Features_IsoparametricCurves);

                isoparametricCurvesBuilder1.Number = 3;

                isoparametricCurvesBuilder1.Direction = alongV ? IsoparametricCurvesBuilder.DirectionTypes.V : IsoparametricCurvesBuilder.DirectionTypes.U;

                var point1 = new Point3d(435.789103157934, -497.040719764252, -6.21822879072021);
                isoparametricCurvesBuilder1.SelectObject.SetValue(face, workPart.ModelingViews.WorkView, point1);

                IsoparametricCurves isoparametricCurves1;
                try
                {
                    isoparametricCurves1 = isoparametricCurvesBuilder1.Commit() as IsoparametricCurves;
                }
                finally
                {
                    isoparametricCurvesBuilder1.Destroy();
                }
                if (isoparametricCurves1 == null)
                {
                    return null;
                }

                return isoparametricCurves1.GetEntities().Select(obj => (Curve)obj).ToArray();
            }

            /// <summary>
            /// Keeps the faces whose first radius at the edge sample matches the one at the middle
            /// within 0.002 and lies strictly between −1000 and 1000, then splits them into
            /// connected groups. adjedFaces is shared across groups, so a face that has already
            /// been reached never starts a new group.
            /// </summary>
            internal static RoundLineFace[] GetRoundLineFaces(Face[] faces)
            {
                faces = faces.Where(obj =>
                 {
                     var edgeProps = FaceEx.AskFaceProps2(obj, 0.0, 0.5);
                     var middleProps = FaceEx.AskFaceProps2(obj, 0.5, 0.5);
                     return Math.Abs(edgeProps.Radii[0] - middleProps.Radii[0]) < 0.002 && edgeProps.Radii[0] > -1000 && edgeProps.Radii[0] < 1000;
                 }).ToArray();

                var items = new List<RoundLineFace>();
                var adjedFaces = new List<Face>();

                foreach (var face in faces)
                {
                    if (!adjedFaces.Contains(face))
                    {
                        var lFaces = AdjacentFace(face, faces, ref adjedFaces);
                        items.Add(new RoundLineFace(lFaces));
                    }
                }
                return items.ToArray();
            }

            /// <summary>
            /// Depth-first walk through adjacent faces, limited to originalFaces, that marks each
            /// face in facesBak before recursing; the recursion depth grows with the length of the
            /// face chain.
            /// </summary>
            private static Face[] AdjacentFace(Face testFace, Face[] originalFaces, ref List<Face> facesBak)
            {
                var results = new List<Face>();
                facesBak.Add(testFace);
                results.Add(testFace);
                var faces = FaceEx.AskAdjacFaces(testFace).Intersect(originalFaces).Except(facesBak).ToArray();
                if (faces.Any())
                {
                    foreach (var face in faces)
                    {
                        results.AddRange(AdjacentFace(face, originalFaces, ref facesBak));
                    }
                }
                return results.ToArray();
            }

            internal Face[] Faces { get; }

            internal bool IsOuter { get; }

            internal double Length { get; }

            internal double LDiameter { get; }

            internal double Diameter { get; }
        }

        #endregion RoundLineFace

        #region FaceTwoPoint

        /// <summary>
        /// Extreme points of a face along a direction: TopPoint lies farthest along it and
        /// BottomPoint farthest against it, both from AskExtreme.
        /// </summary>
        private class FaceTwoPoint
        {
            internal FaceTwoPoint(Face face, Vector3 direction)
            {
                TestFace = face;
                TestDirection = direction;
                var ufSession = SessionEx.GetUFSession();
                // Frame with X along the direction; its Y and Z axes only break ties between
                // extreme points.
                var m3 = Matrix3.UF_MTX3_initialize_x(direction);
                var xv = m3.XAxis;
                var yv = m3.YAxis;
                var zv = m3.ZAxis;
                var xvn = m3.XAxis.Negated();
                var yvn = m3.YAxis.Negated();
                var zvn = m3.ZAxis.Negated();
                double[] xvA = xv;
                double[] yvA = yv;
                double[] zvA = zv;
                double[] xvAN = xvn;
                double[] yvAN = yvn;
                double[] zvAN = zvn;
                var result1 = new double[3];
                var result2 = new double[3];
                ufSession.Modl.AskExtreme(face.Tag, xvA, yvA, zvA, out var _, result1);
                ufSession.Modl.AskExtreme(face.Tag, xvAN, yvAN, zvAN, out var _, result2);
                BottomPoint = new Point3(result2);
                TopPoint = new Point3(result1);
            }

            internal Face TestFace { get; }

            internal Vector3 TestDirection { get; }

            internal Point3 BottomPoint { get; }

            internal Point3 TopPoint { get; }

            /// <summary>
            /// Straight-line distance between the two points, not their spread along the direction.
            /// </summary>
            internal double Length
            {
                get { return TopPoint.AskDistance(BottomPoint); }
            }

            /// <summary>
            /// True when the two points lie on opposite sides of the plane through point normal to
            /// the direction; a point exactly on the plane counts as the positive side. Example:
            /// signed distances of −5 and 3 give −1 + 1 = 0, so true.
            /// </summary>
            internal bool TestIntersect(Point3 point)
            {
                var bottomTest = BottomPoint.DistanceToPlane(point, TestDirection);
                var topTest = TopPoint.DistanceToPlane(point, TestDirection);
                var xp = bottomTest < 0 ? -1 : 1;
                var yp = topTest < 0 ? -1 : 1;
                return xp + yp == 0;
            }
        }

        #endregion FaceTwoPoint

        /// <summary>
        /// A face's direction compared with a reference frame: planar faces use their mid-point
        /// normal and cylinders their axis.
        /// </summary>
        private class TestBoundingBoxFaceData
        {
            internal TestBoundingBoxFaceData(Face face, Matrix3 refmMatrix3)
            {
                Parent = face;
                IsCylindrical = face.SolidFaceType == Face.FaceType.Cylindrical;
                var vector = IsCylindrical ? FaceEx.AskCylinderData(face).Axis : FaceEx.AskFaceProps2(face, 0.5, 0.5).UnitFaceNormal;
                var sumX = Math.Abs(vector.Dot(refmMatrix3.XAxis));
                var sumY = Math.Abs(vector.Dot(refmMatrix3.YAxis));
                var sumZ = Math.Abs(vector.Dot(refmMatrix3.ZAxis));
                var refNormalCount = 0;
                if (sumX < 0.00001)
                {
                    refNormalCount++;
                }

                if (sumY < 0.00001)
                {
                    refNormalCount++;
                }

                if (sumZ < 0.00001)
                {
                    refNormalCount++;
                }
                // Orthogonal means exactly two of the three |dot| values are below 0.00001, so the
                // vector runs along one axis.
                IsOrthogonal = refNormalCount == 2;
                // RefNormal is the axis with the largest |dot|, and Product is that value rounded
                // to four places; ties fall to Z. Example: (0.6, 0.8, 0) gives the Y axis and 0.8.
                if (sumX > sumY && sumX > sumZ)
                {
                    RefNormal = refmMatrix3.XAxis;
                    Product = Math.Round(sumX, 4);
                }
                else if (sumY > sumX && sumY > sumZ)
                {
                    RefNormal = refmMatrix3.YAxis;
                    Product = Math.Round(sumY, 4);
                }
                else
                {
                    RefNormal = refmMatrix3.ZAxis;
                    Product = Math.Round(sumZ, 4);
                }

                Normal = vector;
            }

            /// <summary>
            /// Returns the entries whose vector is perpendicular to this entry's vector.
            /// </summary>
            internal TestBoundingBoxFaceData[] GetPerpendicular(TestBoundingBoxFaceData[] testBoundingBoxFaceDatas)
            {
                return testBoundingBoxFaceDatas.Where(obj => obj.Normal.IsPerpendicular(Normal)).ToArray();
            }

            /// <summary>
            /// Set by TestBoundingBox from GetPerpendicular before the grouping reads it.
            /// </summary>
            internal TestBoundingBoxFaceData[] Perpendicular { get; set; }

            internal bool IsCylindrical { get; }

            internal Face Parent { get; }

            internal Vector3 RefNormal { get; }

            internal Vector3 Normal { get; }

            internal bool IsOrthogonal { get; }

            internal double Product { get; }
        }

        /// <summary>
        /// Total area of the faces in square millimetres, measured once at construction;
        /// InferredCoordinatesLift sorts candidate walls by it.
        /// </summary>
        internal class FaceArea
        {
            internal FaceArea(Face[] faces)
            {
                Faces = faces;
                Area = GetFaceArea(faces);
            }

            private double GetFaceArea(Face[] faces)
            {
                if (faces == null)
                {
                    return 0;
                }
                var workPart = NXOpen.Session.GetSession().Parts.Work;
                var squareMilliMeter = workPart.UnitCollection.FindObject("SquareMilliMeter");
                var milliMeter = workPart.UnitCollection.FindObject("MilliMeter");
                // Measured with accuracy 0.1, and the measure object is disposed after the area is
                // read. A null array gives 0.
                var measureFaces = workPart.MeasureManager.NewFaceProperties(squareMilliMeter, milliMeter, 0.1, faces);
                var area = measureFaces.Area;
                measureFaces.Dispose();
                return area;
            }

            internal Face[] Faces { get; }
            internal double Area { get; }
        }
    }
}
