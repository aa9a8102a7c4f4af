/*
 * Wraps a Body so attribute access goes through AttributeBase<Body>.
 */
using NXOpen;

namespace OBRELIN.BOM.ProjectManagement
{
    class BodyAttribute : AttributeBase<Body>
    {
        internal BodyAttribute(Body theBody)
            : base(theBody)
        {
        }
    }
}
