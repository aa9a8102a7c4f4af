// Replacement of the MyNX helper library: the body collector block, a selection that takes several bodies.
namespace NXOpen.BlockStyler
{
    public class BodyCollectorEx : SelectionEx
    {
        public BodyCollectorEx() { SelectMode = 1; }
    }
}
