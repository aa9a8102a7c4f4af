// Replacement of the MyNX helper library: the licence check, standing in for the licence server, which is not
// here: no feature is ever licensed.
namespace NXOpen
{
    public static class LicManag
    {
        /// <summary>Connects to the licence server; there is none to connect to.</summary>
        public static void Initialize() { }

        /// <summary>Whether the licence server grants the feature: it always refuses.</summary>
        public static bool Verify(string feature) => false;
    }
}
