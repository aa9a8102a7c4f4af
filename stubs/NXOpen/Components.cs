// Stand-in for the NX host (NXOpen.dll, NXOpen.UF): the loaded parts, the work part, new component parts made from
// objects of their parent, and blanking.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NXOpen.Assemblies;
using NXOpen.Utilities;

namespace NXOpen
{
    public partial class PartCollection
    {
        /// <summary>The loaded parts: the display part and the parts of its components, at any depth.</summary>
        public IEnumerator<Part> GetEnumerator()
        {
            var parts = new List<Part> { Display };
            for (int i = 0; i < parts.Count; i++)
                parts.AddRange(parts[i].Objects.OfType<Component>().Select(c => c.Prototype).OfType<Part>().Except(parts));
            return parts.GetEnumerator();
        }

        /// <summary>Makes the component's part the work part; null makes the display part the work part again.</summary>
        public void SetWorkComponent(Component component, out PartLoadStatus loadStatus)
        {
            Work = component == null ? Display : (Part)component.Prototype;
            loadStatus = new PartLoadStatus();
        }

        internal void SetWork(Part part) => Work = part;
    }

    public partial class PartLoadStatus : System.IDisposable
    {
        public void Dispose() { }
    }

    public partial class DisplayableObject
    {
        public void Blank() => IsBlanked = true;
    }
}

namespace NXOpen.UF
{
    public partial class UFAssem
    {
        public void SetWorkPart(Tag part) => Session.GetSession().Parts.SetWork((Part)NXObjectManager.Get(part));

        /// <summary>
        /// Writes a new part file and adds it to the parent part as a component named instanceName, placed at the
        /// origin and orientation given. The file is a plain text part file that names the objects it was made of
        /// (the stand-in keeps the objects in the parent).
        /// </summary>
        public void CreateComponentPart(Tag parentPart, string partName, string refsetName, string instanceName, int units, int layer,
            double[] origin, double[] csysMatrix, int nObjects, Tag[] objects, out Tag instance)
        {
            var names = objects.Take(nObjects).Select(t => ((NXObject)NXObjectManager.Get(t)).Name);
            File.WriteAllLines(partName, names.Select(n => "# made of " + n));
            var component = new Component((BasePart)NXObjectManager.Get(parentPart), new Part(Path.GetFullPath(partName)))
            {
                Name = instanceName,
                Layer = layer,
                Origin = new Point3d(origin[0], origin[1], origin[2]),
                Orientation = new Matrix3x3 { Xx = csysMatrix[0], Xy = csysMatrix[1], Xz = csysMatrix[2], Yx = csysMatrix[3], Yy = csysMatrix[4], Yz = csysMatrix[5], Zx = csysMatrix[6], Zy = csysMatrix[7], Zz = csysMatrix[8] },
            };
            instance = component.Tag;
        }
    }
}
