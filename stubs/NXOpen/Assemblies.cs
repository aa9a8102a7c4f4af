// Stand-in for the NX host (NXOpen.dll): a component's placement and name, and what a body says of its component.
using System.IO;
using NXOpen.Assemblies;

namespace NXOpen
{
    public struct Matrix3x3
    {
        public double Xx, Xy, Xz, Yx, Yy, Yz, Zx, Zy, Zz;
    }

    public partial class Body
    {
        /// <summary>The stand-in's bodies are no occurrences, so they have no component.</summary>
        public Component OwningComponent => null;

        public string JournalIdentifier => "BODY " + (uint)Tag;
    }
}

namespace NXOpen.Assemblies
{
    public partial class Component
    {
        /// <summary>Where the component sits in its owning part (at the absolute origin unless placed).</summary>
        internal Point3d Origin;
        internal Matrix3x3 Orientation = new Matrix3x3 { Xx = 1, Yy = 1, Zz = 1 };

        public string DisplayName => Path.GetFileNameWithoutExtension(Prototype.FullPath);

        public void GetPosition(out Point3d origin, out Matrix3x3 orientation)
        {
            origin = Origin;
            orientation = Orientation;
        }
    }
}
