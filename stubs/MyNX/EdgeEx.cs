// Replacement of the MyNX helper library: edge queries (convexity, as the token values the plug-in compares with).
namespace NXOpen
{
    public enum EdgeConvexity { Convex = 23597, Concave = 23598 }

    public static partial class EdgeEx
    {
        /// <summary>The convexity at a parameter; the stand-in's edges keep one convexity along their length.</summary>
        public static EdgeConvexity AskConvexity(this Edge edge, double parameter) => edge.Concave ? EdgeConvexity.Concave : EdgeConvexity.Convex;
    }
}
