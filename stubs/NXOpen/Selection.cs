// Stand-in for the NX host: NX's Selection class, whose nested types the selection blocks take.
namespace NXOpen
{
    public class Selection
    {
        public enum Response { Back = 1, Cancel, Ok, ObjectSelected, ObjectSelectedByName }

        public enum SelectionAction { EnableAll, EnableSpecific, DisableSpecific, ClearAndEnableSpecific, AllAndDisableSpecific }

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
