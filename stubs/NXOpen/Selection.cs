// Stand-in for the NX host: NX's Selection class, whose nested types the selection blocks take.
namespace NXOpen
{
    public class Selection
    {
        public enum Response { Cancel, Ok }

        public enum SelectionAction { ClearAndEnableSpecific }

        public struct MaskTriple
        {
            public int Type;
            public int Subtype;
            public int SolidBodySubtype;

            public MaskTriple(int type, int subtype, int solidBodySubtype)
            {
                Type = type;
                Subtype = subtype;
                SolidBodySubtype = solidBodySubtype;
            }
        }
    }
}
