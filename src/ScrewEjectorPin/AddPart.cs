/*
 * Turns a selection of bodies, or a single component, into a new part-info user object in the work
 * part and attaches a blank box that computes its stock size. The data comes from a library
 * piece-part entry looked up by ID. The constructor reads the library's part codes and the work
 * part's coded parts once. AddObj then stores the selection and orientation in instance state,
 * which GetPieceAnalysis and GetSelectMemory read, so those helpers give meaningful results only
 * after AddObj has set it. New names count up from the highest existing number for the same code.
 */
using MyNX;
using MyNX.Numerics;
using NXOpen;
using NXOpen.Assemblies;
using NXOpen.Features;
using NXOpen.UserDefinedObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using OBRELIN.BOM.BOM;
using static OBRELIN.BOM.BOM.GarviVioAddPiecePart;

namespace OBRELIN.BOM.ScrewEjectorPin
{
    class AddPart
    {
        readonly MoldPartLibrary _moldPartLibrary;
        /// <summary>
        /// Static, so it is shared by every instance; each constructor reassigns it from the
        /// current session.
        /// </summary>
        static Session theSession;
        /// <summary>
        /// Replaced by AddObj before any helper reads it; until then it holds a default CSys.
        /// </summary>
        CSys Oriention { get; set; } = new CSys();
        internal AddPart()
        {   
            theSession = SessionEx.GetSession();
            _moldPartLibrary = MoldPartLibrary.GetCurrentLibrary(false);
            PartCodes = _moldPartLibrary.GetPartCodes();
            // Only parts with a non-null PartCode are kept, so the numbering in AskNewPartName
            // sees only coded parts; the list is a snapshot taken at construction.
            var piecepartObjs = theSession.Parts.Work.GetModlPartInfos()
                .Where(obj => obj.PartCode != null).ToArray();
            ExistPartInfos = piecepartObjs.Select(obj => new ExistPartInfo(obj)).ToList();
        }
        internal List<ExistPartInfo> ExistPartInfos { get; }

        DisplayableObject[] SelectedObjects { get; set; }
        PiecePart GetPiecePart(string id)
        {
            return _moldPartLibrary.PieceParts.FirstOrDefault(obj => obj.ID == id);
        }
        PieceAnalysis GetPieceAnalysis(PiecePart piecePart)
        {
            // Bodies take precedence: component body occurrences are gathered only when the
            // selection holds no Body at all.
            var bodies = SelectedObjects.OfType<Body>().ToArray();


            if (!bodies.Any())
                bodies = SelectedObjects.OfType<Component>()
                    .SelectMany(obj => obj.GetBodyOccurrences("", "FALSE")).ToArray();

            // Null means no bodies were found either way; GetSpecification copes with a null
            // analysis.
            if (!bodies.Any()) return null;
            return new PieceAnalysis(bodies, Oriention, piecePart, null, null);
        }
        string GetSpecification(PiecePart piecePart, SpecificationCollection collection, SpecificationItem selItem = null)
        {
            var pieceAnalysis = GetPieceAnalysis(piecePart);
            var matches = collection.Matches(pieceAnalysis);
            // With no match, the size is measured along the three axes; with several, a
            // caller-supplied item is kept only if it is among the matches. GetSelectMemory never
            // supplies one, so here the first match is always used.
            switch (matches.Length)
            {
                case 0:
                    return pieceAnalysis?.CalculateSize("<X>*<Y>*<Z>");
                case 1:
                    selItem = matches[0];
                    // Without an analysis, the spec item's own text is returned instead of a
                    // computed size.
                    return pieceAnalysis != null ? pieceAnalysis.CalculateSize(selItem.ToString()) : selItem.ToString();
                default:
                    if (selItem == null || !matches.Contains(selItem))
                        selItem = matches[0];
                    return pieceAnalysis != null ? pieceAnalysis.CalculateSize(selItem.ToString()) : selItem.ToString();
            }
        }
        /// <summary>
        /// Builds default choices for a piece part: the first material, process, supplier and
        /// purchase, a count of 1, spec index 0, and the first comment or an empty string.
        /// </summary>
        SelectMemory GetSelectMemory(PiecePart piecePart)
        {
            var memory = SelectMemory.NewMemory();
            memory.SelectedPiecePart = piecePart;
            memory.Category = memory.SelectedPiecePart.Category;
            memory.Name = memory.SelectedPiecePart.PartCode;
            memory.Material = memory.SelectedPiecePart.GetMaterials().FirstOrDefault();
            memory.Count = 1;
            memory.Process = memory.SelectedPiecePart.GetProcess().FirstOrDefault();
            var collection = SpecificationCollection.GetCollection(memory.SelectedPiecePart);
            memory.Spec = GetSpecification(memory.SelectedPiecePart, collection);
            memory.SelectedSpecIndex = 0;
            var comments = memory.SelectedPiecePart.GetComments();
            memory.Comment = comments.Any() ? comments.First().ToString() : "";
            memory.Supplier = memory.SelectedPiecePart.GetSuppliers().FirstOrDefault();
            memory.Purchase = memory.SelectedPiecePart.GetPurchases().FirstOrDefault();
            memory.IsBankObject = false;
            memory.CSYSType = 0;
            memory.BlankType = memory.SelectedPiecePart.BlankType;
            var clearances = memory.SelectedPiecePart.GetClearances();
            // Pads to two entries, so a missing clearance takes the element type's default; for
            // example, a single clearance [0.5] gives a positive offset of 0.5 and a default
            // negative one.
            if (clearances.Length < 2)
                Array.Resize(ref clearances, 2);
            // Index 1 is the negative offset and index 0 the positive one.
            memory.OffsetNegative = clearances[1];
            memory.OffsetPositive = clearances[0];
            memory.Precision = memory.SelectedPiecePart.GetPrecisions();
            memory.CSys = Oriention;
            memory.BatchEnable = false;
            memory.PrefixEnable = false;
            memory.SeleMode = memory.SelectedPiecePart.SelectMode;
            memory.MultipleMaxCount = memory.SelectedPiecePart.Multiple;
            return memory;
        }
        internal string[] PartCodes { get; set; }
        /// <summary>
        /// Returns the code prefix plus the next free number, one above the highest Number among
        /// existing parts with that prefix. For example, if EP03 and EP07 exist, "EP" gives "EP08".
        /// </summary>
        string AskNewPartName(string partCode)
        {
            if (PartCodes == null || !PartCodes.Any())
            {
                // With no library codes, the head is the leading run of capital letters, or the
                // first two digits of an all-digit code longer than two; otherwise it is the whole
                // code.
                Regex regex = new Regex(@"^[A-Z]+");
                Regex regex2 = new Regex(@"^[\d]+$");
                string head = partCode;
                if (regex.IsMatch(partCode))
                {
                    head = regex.Match(partCode).Value;
                }
                else if (regex2.IsMatch(partCode))
                {
                    if (partCode.Length > 2)
                        head = partCode.Substring(0, 2);
                }
                var existInfos =
                    ExistPartInfos
                        .Where(obj => obj.PartCode == head)
                        .ToArray();
                int max = existInfos.Length != 0 ? existInfos.Max(obj => obj.Number) : 0;
                return $"{head}{max + 1:D2}";
            }
            else
            {
                // Takes the first library code, in array order, that prefixes the part code, so
                // the order of overlapping codes decides which one wins.
                var code = PartCodes.FirstOrDefault(obj => partCode.StartsWith(obj));
                if (code != null)
                {
                    var suboff = partCode.Substring(code.Length);
                    Regex regex1 = new Regex(@"^[\d]+$");
                    // The rest of the code must be empty or all digits; otherwise control falls
                    // through to the plain fallback below.
                    if (string.IsNullOrEmpty(suboff) || regex1.IsMatch(suboff))
                    {
                        var existInfos =
                            ExistPartInfos
                                .Where(obj => obj.PartCode == code)
                                .ToArray();
                        int max = existInfos.Length != 0 ? existInfos.Max(obj => obj.Number) : 0;
                        // The digit width is the length of the remaining digits when the code is
                        // longer than its prefix, else 3 for a one-character code and 2 otherwise.
                        // For example, "P001" with code "P" and a max of 4 gives "P005", and "SC"
                        // with a max of 0 gives "SC01".
                        string suffix = (max + 1).ToString($"D{(partCode.Length > code.Length ? partCode.Length - code.Length : code.Length == 1 ? 3 : 2)}");
                        return $"{code}{suffix}";
                    }
                }
            }
            // Appends 01 without looking at existing parts; this is reached when no library code
            // prefixes the part code or the remainder isn't numeric.
            return $"{partCode}{1:D2}";
        }
        internal PartInfo AddObj(DisplayableObject[] bodyOrComponents, CSys oriention, string id, string prefix = "")
        {
            // Set first, because GetSelectMemory and the blank calculation read these properties.
            SelectedObjects = bodyOrComponents;
            Oriention = oriention;
            var piecePart = GetPiecePart(id);
            // Rejects an empty selection or an unknown ID. When Multiple is 0, only one object is
            // allowed; otherwise the count must equal Multiple exactly, so a Multiple of 2 needs
            // two objects.
            if (!bodyOrComponents.Any() || piecePart == null || piecePart.Multiple == 0 && bodyOrComponents.Length > 1
                || piecePart.Multiple != 0 && piecePart.Multiple != bodyOrComponents.Length)
                return null;
            var memory = GetSelectMemory(piecePart);
            var newName = AskNewPartName(piecePart.PartCode);
            Part workPart = theSession.Parts.Work;
            var body = bodyOrComponents.FirstOrDefault();
            if (body == null) return null;
            var partInfo = UserObjectManager.CreateUserObject<PartInfo>(workPart);
            // The first object decides the mode. For bodies, every selected Body is attached and
            // the name is prefix plus the generated name; for a component, only that one is
            // attached and it keeps its own name.
            if (body is Body)
            {
                partInfo.SetSelectObject(bodyOrComponents.OfType<Body>().ToArray());
                partInfo.SetName($"{prefix}{newName}");
            }
            else if (body is Component)
            {
                partInfo.SetSelectObject(new Component[] { (Component)body });
                partInfo.SetName(body.Name);
            }
            partInfo.ID = piecePart.ID;
            partInfo.CategoryAsString = memory.Category;
            partInfo.PartCode = piecePart.PartCode;
            partInfo.PartName = piecePart.LocalName;
            partInfo.MaterialCode = piecePart.MaterialCode;
            partInfo.EnglishName = piecePart.GlobalName;
            partInfo.Material = memory.Material;
            partInfo.Count = memory.Count;
            partInfo.Process = memory.Process;
            partInfo.Specification = memory.Spec;
            partInfo.Comment = memory.Comment;
            partInfo.Supplier = memory.Supplier;
            partInfo.Purchase = memory.Purchase;
            partInfo.SetOrientation(memory.CSys);
            var blank = UserObjectManager.CreateUserObject<PartBlankBox>(workPart);
            // The blank box selects the new part-info object itself and uses the orientation
            // passed in.
            blank.SelectBody = new DisplayableObject[] { partInfo };
            blank.CSys.Origin = oriention.Origin;
            blank.CSys.Matrix = oriention.Orientation;
            blank.Type = (PartBlankBox.Types)memory.BlankType;
            blank.SizePrecision = 2;
            blank.OffsetPositive = memory.OffsetPositive;
            blank.OffsetNegative = memory.OffsetNegative;
            blank.BlankPrecision = memory.Precision;
            // The precision in effect when Calculate runs is 3.
            blank.SizePrecision = 3;
            blank.ConnectionString = "*";
            blank.AddItemToDisplay();
            // Must run before BlankSize is read; it measures the raw selection, not the part-info
            // object.
            blank.Calculate(SelectedObjects);
            partInfo.BlankSize = blank.BlankSize;
            return partInfo;
        }
    }
}
