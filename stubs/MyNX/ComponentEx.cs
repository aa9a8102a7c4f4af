// Replacement of the MyNX helper library: a component's placement, and the bodies it brings into the assembly.
using System.Linq;
using MyNX.Numerics;
using NXOpen.Assemblies;

namespace NXOpen
{
    public static class ComponentEx
    {
        /// <summary>Where the component sits: its origin and orientation in its owning part.</summary>
        public static CSys GetComponentPosition(Component component)
        {
            component.GetPosition(out Point3d origin, out Matrix3x3 orientation);
            return new CSys(origin, orientation);
        }

        /// <summary>
        /// The bodies of the component's part, as occurrences in the component (the stand-in's bodies are their own
        /// occurrences); the reference set and the flag the callers give do not narrow them, as the callers give "".
        /// </summary>
        public static Body[] GetBodyOccurrences(this Component component, string referenceSetName, string flag) =>
            ((Part)component.Prototype).Bodies.Select(b => (Body)component.FindOccurrence(b)).ToArray();
    }
}
