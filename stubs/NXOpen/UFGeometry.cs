// Stand-in for the NX host (NXOpen.UF): curve lengths, edge connectivity, the work layer and view, and temporary
// display (the stand-in has no screen to show it on).
using System;
using System.Linq;
using NXOpen.Utilities;

namespace NXOpen
{
    public class View : NXObject
    {
        internal View() : base(null) { }
    }
}

namespace NXOpen.UF
{
    public enum ModlUnits { ModlInch, ModlMmeter }

    public static partial class UFConstants
    {
        public const int UF_OBJ_BLANKED = 1;
        public const int UF_OBJ_WIDTH_ORIGINAL = -1;
    }

    public partial class UFSession
    {
        public UFCurve Curve { get; } = new UFCurve();
        public UFView View { get; } = new UFView();
        public UFLayer Layer { get; } = new UFLayer();
        public UFDisp Disp { get; } = new UFDisp();
    }

    public partial class UFObj
    {
        public struct DispProps
        {
            public int layer;
            public int color;
            public int blank_status;
            public int line_width;
            public int font;
            public bool highlight_status;
        }
    }

    public partial class UFModl
    {
        /// <summary>The edges meeting <paramref name="edge"/> at its vertex at <paramref name="point"/>, and those at its other vertex.</summary>
        public void AskCnncEdges(Tag edge, double[] point, out Tag[] edgesAtPoint, out Tag[] edgesAtOther)
        {
            var e = (Edge)NXObjectManager.Get(edge);
            var at = new Point3d(point[0], point[1], point[2]);
            var other = at.Minus(e.Start).Dot(at.Minus(e.Start)) < 1e-12 ? e.End : e.Start;
            var edges = e.Faces[0].Body.Edges.Where(x => x != e).ToArray();
            Func<Point3d, Tag[]> meeting = p => edges.Where(x => p.Minus(x.Start).Dot(p.Minus(x.Start)) < 1e-12 || p.Minus(x.End).Dot(p.Minus(x.End)) < 1e-12).Select(x => x.Tag).ToArray();
            edgesAtPoint = meeting(at);
            edgesAtOther = meeting(other);
        }

        public void AskEdgeFaces(Tag edge, ref Tag[] faces) => faces = ((Edge)NXObjectManager.Get(edge)).Faces.Select(f => f.Tag).ToArray();
    }

    public class UFCurve
    {
        /// <summary>The length of an edge between two normalised parameters.</summary>
        public void AskArcLength(Tag curve, double start, double end, ModlUnits units, out double length) =>
            length = (NXObjectManager.Get(curve) is FaceCurve faceCurve ? faceCurve.Length : ((Edge)NXObjectManager.Get(curve)).Length) * (end - start) / (units == ModlUnits.ModlInch ? 25.4 : 1);
    }

    public class UFView
    {
        private readonly View work = new View();

        public void AskWorkView(out Tag view) => view = work.Tag;
    }

    public class UFLayer
    {
        internal int WorkLayer = 1;

        public void AskWorkLayer(out int layer) => layer = WorkLayer;
    }

    public class UFDisp
    {
        public enum ViewType { UseWorkView }

        /// <summary>Redraws the display, which takes the temporary lines off it: there is no screen, so nothing to do.</summary>
        public void Refresh() { }

        public void DisplayTemporaryLine(Tag view, ViewType type, double[] start, double[] end, ref UFObj.DispProps props) { }
    }
}
