// Replacement of the MyNX helper library (MyNX.Modeling.Standard): ISO metric screw clearance holes (ISO 273), tap
// drills of ISO metric coarse threads (ISO 261 sizes, ISO 2306 drills), and the drill sizes these call for.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace MyNX.Modeling.Standard
{
    public class ScrewClearanceHole
    {
        public string ThreadSize { get; internal set; }
        public double HoleDiameter { get; internal set; }
    }

    public class ThreadedHole
    {
        public string Size { get; internal set; }
        public double TapDrillDia { get; internal set; }
    }

    /// <summary>Clearance holes by thread size, each size with its fine, medium and coarse hole in that order.</summary>
    public class ScrewClearanceStandard : ReadOnlyCollection<ScrewClearanceHole>
    {
        /// <summary>ISO 273: thread size, then the fine, medium and coarse clearance hole (mm).</summary>
        internal const string Iso273 = "M1 1.1 1.2 1.3|M1.2 1.3 1.4 1.5|M1.4 1.5 1.6 1.8|M1.6 1.7 1.8 2|M1.8 2 2.1 2.2|M2 2.2 2.4 2.6|" +
            "M2.5 2.7 2.9 3.1|M3 3.2 3.4 3.6|M3.5 3.7 3.9 4.2|M4 4.3 4.5 4.8|M4.5 4.8 5 5.3|M5 5.3 5.5 5.8|M6 6.4 6.6 7|" +
            "M7 7.4 7.6 8|M8 8.4 9 10|M10 10.5 11 12|M12 13 13.5 14.5|M14 15 15.5 16.5|M16 17 17.5 18.5|M18 19 20 21|" +
            "M20 21 22 24|M22 23 24 26|M24 25 26 28|M27 28 30 32|M30 31 33 35|M33 34 36 38|M36 37 39 42|M39 40 42 45|" +
            "M42 43 45 48|M45 46 48 52|M48 50 52 56|M52 54 56 62|M56 58 62 66|M60 62 66 70|M64 66 70 74";

        private ScrewClearanceStandard(IList<ScrewClearanceHole> holes) : base(holes) { }

        /// <summary>The named standard; the stand-in has "ISO".</summary>
        public static ScrewClearanceStandard GesScrewClearanceHoleStandard(string standard) =>
            new ScrewClearanceStandard(Rows(Table(standard, Iso273)).SelectMany(r => r.Skip(1).Select(d => new ScrewClearanceHole { ThreadSize = r[0], HoleDiameter = Number(d) })).ToList());

        internal static string Table(string standard, string iso) => standard == "ISO" ? iso : throw new ArgumentException("No " + standard + " standard", nameof(standard));

        internal static IEnumerable<string[]> Rows(string table) => table.Split('|').Select(r => r.Split(' '));

        internal static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>Tapped holes of the metric coarse threads, by size.</summary>
    public class ThreadedStandard : ReadOnlyCollection<ThreadedHole>
    {
        /// <summary>ISO metric coarse thread size and its tap drill (mm), ISO 2306.</summary>
        internal const string Coarse = "M1 0.75|M1.2 0.95|M1.4 1.1|M1.6 1.25|M1.8 1.45|M2 1.6|M2.5 2.05|M3 2.5|M3.5 2.9|M4 3.3|M5 4.2|" +
            "M6 5|M7 6|M8 6.8|M10 8.5|M12 10.2|M14 12|M16 14|M18 15.5|M20 17.5|M22 19.5|M24 21|M27 24|M30 26.5|M33 29.5|" +
            "M36 32|M39 35|M42 37.5|M45 40.5|M48 43|M52 47|M56 50.5|M60 54.5|M64 58";

        private ThreadedStandard(IList<ThreadedHole> holes) : base(holes) { }

        public static ThreadedStandard GeThreadedHoleStandard() =>
            new ThreadedStandard(ScrewClearanceStandard.Rows(Coarse).Select(r => new ThreadedHole { Size = r[0], TapDrillDia = ScrewClearanceStandard.Number(r[1]) }).ToList());
    }

    /// <summary>The drill diameters a standard's clearance holes and tap drills call for, smallest first.</summary>
    public class DrillSizeStandard : ReadOnlyCollection<double>
    {
        private DrillSizeStandard(IList<double> sizes) : base(sizes) { }

        public static DrillSizeStandard GesScrewClearanceHoleStandard(string standard) =>
            new DrillSizeStandard(ScrewClearanceStandard.GesScrewClearanceHoleStandard(standard).Select(h => h.HoleDiameter)
                .Concat(ThreadedStandard.GeThreadedHoleStandard().Select(h => h.TapDrillDia)).Distinct().OrderBy(d => d).ToList());
    }
}
