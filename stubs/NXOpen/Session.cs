// Stand-in for the NX host (NXOpen.dll): the session, its parts, and the plain text part file the host opens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NXOpen
{
    public partial class Session
    {
        private static readonly Session theSession = new Session();

        public static Session GetSession() => theSession;

        public PartCollection Parts { get; } = new PartCollection();
    }

    public class PartLoadOptions
    {
        public bool UsePartialLoading { get; set; } = true;
    }

    public partial class PartLoadStatus
    {
    }

    public partial class PartCollection
    {
        public Part Display { get; private set; }
        public Part Work { get; private set; }
        public PartLoadOptions LoadOptions { get; } = new PartLoadOptions();

        /// <summary>
        /// Opens a part file as the display and work part. One statement a line:
        /// <c>block NAME x y z lx ly lz [xx xy xz yx yy yz]</c>, <c>shaft</c>, <c>hole</c> and <c>hexsocket</c>
        /// (see Body.Read), <c>component NAME FILE</c> and <c>attr NAME TITLE VALUE</c> (<c>part</c> names the part itself).
        /// </summary>
        public BasePart OpenDisplay(string fileName, out PartLoadStatus loadStatus)
        {
            var part = new Part(Path.GetFullPath(fileName));
            var named = new Dictionary<string, NXObject> { ["part"] = part };
            foreach (var line in File.ReadAllLines(fileName))
            {
                var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                double[] n = words.Skip(2).Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0).ToArray();
                switch (words[0])
                {
                    case "block":
                        var x = n.Length >= 12 ? new Vector3d(n[6], n[7], n[8]).Unit() : new Vector3d(1, 0, 0);
                        var y = n.Length >= 12 ? new Vector3d(n[9], n[10], n[11]).Unit() : new Vector3d(0, 1, 0);
                        var body = Body.Block(part, new Point3d(n[0], n[1], n[2]), x.Times(n[3]), y.Times(n[4]), x.Cross(y).Times(n[5]));
                        body.Name = words[1];
                        named[words[1]] = body;
                        break;
                    case "shaft":
                    case "hole":
                    case "hexsocket":
                        Body.Read(part, named, words, n);
                        break;
                    case "component":
                        // component NAME FILE: an occurrence of the part file FILE (beside this one), read once.
                        var file = Path.Combine(Path.GetDirectoryName(part.FullPath), words[2]);
                        if (!named.ContainsKey(file)) named[file] = OpenDisplay(file, out _);
                        named[words[1]] = new Assemblies.Component(part, (BasePart)named[file]) { Name = words[1] };
                        break;
                    case "attr":
                        named[words[1]].SetUserAttribute(words[2], -1, string.Join(" ", words.Skip(3)), Update.Option.Now);
                        break;
                    default:
                        throw new NXException($"{fileName}: unknown statement '{words[0]}'");
                }
            }
            loadStatus = new PartLoadStatus();
            Display = Work = part;
            return part;
        }
    }

    public class BasePart : NXObject
    {
        internal BasePart(string fullPath) : base(null) { FullPath = fullPath; }

        /// <summary>The objects the part owns, in creation order, as UF_OBJ_cycle_objs_in_part walks them.</summary>
        internal readonly List<NXObject> Objects = new List<NXObject>();

        public string FullPath { get; }
    }

    public partial class Part : BasePart
    {
        internal Part(string fullPath) : base(fullPath) { }

        public IEnumerable<Body> Bodies => Objects.OfType<Body>();

        public ReferenceSet[] GetAllReferenceSets() => Objects.OfType<ReferenceSet>().ToArray();
    }

    public class ReferenceSet : NXObject
    {
        internal ReferenceSet(BasePart owningPart) : base(owningPart) { }

        internal readonly List<NXObject> Members = new List<NXObject>();

        public NXObject[] AskAllDirectMembers() => Members.ToArray();
    }
}

namespace NXOpen.Assemblies
{
    /// <summary>A component: an occurrence of a prototype part inside its owning part.</summary>
    public partial class Component : DisplayableObject
    {
        internal Component(BasePart owningPart, BasePart prototype) : base(owningPart) { Prototype = prototype; }

        internal override int UFType => UF.UFConstants.UF_component_type;

        internal readonly List<Component> Children = new List<Component>();

        public new BasePart Prototype { get; }
        public string ReferenceSet { get; set; } = "Entire Part";

        public Component[] GetChildren() => Children.ToArray();

        /// <summary>The stand-in has no occurrences of its own: an object is its own occurrence.</summary>
        public NXObject FindOccurrence(NXObject prototype) => prototype;
    }
}
