/*
 * Applies the generic attribute handling of AttributeBase to NXOpen bodies.
 */
using NXOpen;

namespace OBRELIN.BOM
{
    class BodyAttribute : AttributeBase<Body>
    {
        internal BodyAttribute(Body theBody) : base(theBody) { }
    }
}
