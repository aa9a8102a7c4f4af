// Stand-in for the Parasolid API of the NX host (namespace PK in NXOpen.dll): the calls the plug-in makes to find a
// body's holes and read them (BODY.identify_details, FACE.classify_details with its hole callback, face adjacency,
// entity classes, groups, memory), answered from the stand-in's B-rep. Parasolid works in metres and radians, the
// stand-in's parts in millimetres; results live in native memory until the caller frees them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NXOpen;

#pragma warning disable CS8500 // the hole options carry their callback, as the plug-in hands them over by pointer

namespace PK
{
    /// <summary>Parasolid tags: an entity gets one when first handed out, kept with the NX object it is.</summary>
    internal static class Tags
    {
        private static readonly List<object> entities = new List<object>();

        internal static int Of(object entity)
        {
            int i = entities.IndexOf(entity);
            if (i < 0) entities.Add(entity);
            return (i < 0 ? entities.Count - 1 : i) + 1;
        }

        internal static object Get(int tag) => tag > 0 && tag <= entities.Count ? entities[tag - 1] : null;
    }

    public struct FACE_t { internal int tag; }

    public struct TOPOL_t
    {
        internal int tag;
        public static explicit operator int(TOPOL_t topol) => topol.tag;
    }

    public struct GROUP_t { internal int tag; }

    public struct BODY_t
    {
        internal int tag;
        public static readonly BODY_t @null;
        public static explicit operator BODY_t(int tag) => new BODY_t { tag = tag };
    }

    public struct ENTITY_t
    {
        internal int tag;
        public static readonly ENTITY_t @null;
        public static bool operator ==(ENTITY_t a, ENTITY_t b) => a.tag == b.tag;
        public static bool operator !=(ENTITY_t a, ENTITY_t b) => a.tag != b.tag;
        public override bool Equals(object obj) => obj is ENTITY_t e && e.tag == tag;
        public override int GetHashCode() => tag;
        public static explicit operator int(ENTITY_t entity) => entity.tag;
        public static explicit operator TOPOL_t(ENTITY_t entity) => new TOPOL_t { tag = entity.tag };
        public static explicit operator GROUP_t(ENTITY_t entity) => new GROUP_t { tag = entity.tag };
    }

    public struct LOGICAL_t
    {
        internal bool value;
        public static explicit operator LOGICAL_t(bool value) => new LOGICAL_t { value = value };
    }

    public unsafe struct POINTER_t
    {
        public void* Value;
        public POINTER_t(void* value) { Value = value; }
        public static readonly POINTER_t @null;
    }

    /// <summary>
    /// Three coordinates, read through a pointer to the first (as from a fixed buffer; Mono copies fixed buffers of
    /// doubles short when they are passed by value, so the three are fields).
    /// </summary>
    public unsafe struct VECTOR_t
    {
        private double x, y, z;
        public VECTOR_t(double[] xyz) { x = xyz[0]; y = xyz[1]; z = xyz[2]; }
        public double* coord { get { fixed (double* first = &x) return first; } }
        internal Vector3d Vector => new Vector3d(x, y, z);
    }

    /// <summary>A frame: its location, its Z axis and its X axis.</summary>
    public struct AXIS2_sf_t
    {
        public VECTOR_t location, axis, ref_direction;
    }

    public struct INTERVAL_t
    {
        public double low, high;
        public INTERVAL_t(double[] bounds) { low = bounds[0]; high = bounds[1]; }
    }

    public enum comparison_t { always, less, equal, greater, between, outside, never }

    public struct double_constraint_t
    {
        public comparison_t comparison;
        public INTERVAL_t interval;
        public double_constraint_t(bool defaults) : this(comparison_t.always, new INTERVAL_t()) { }
        public double_constraint_t(comparison_t comparison, INTERVAL_t interval) { this.comparison = comparison; this.interval = interval; }

        /// <summary>Whether the value meets the constraint (single-bound comparisons read the interval's low end).</summary>
        internal bool Holds(double value, double tolerance)
        {
            switch (comparison)
            {
                case comparison_t.less: return value < interval.low - tolerance;
                case comparison_t.equal: return System.Math.Abs(value - interval.low) <= tolerance;
                case comparison_t.greater: return value > interval.low + tolerance;
                case comparison_t.between: return value >= interval.low - tolerance && value <= interval.high + tolerance;
                case comparison_t.outside: return value < interval.low - tolerance || value > interval.high + tolerance;
                case comparison_t.never: return false;
                default: return true;
            }
        }
    }

    public enum detail_t { any, rubber, any_hole, thro_hole, blind_hole, pocket, rb }
    public enum hole_blended_t { included_no, included_in, included_out, included_trim_in, included_trim_out }
    public enum hole_update_t { connected }
    public enum hole_const_rad_t { dont_care, is_constant }
    public enum hole_ortho_t { dont_care, ortho }
    public enum detail_perforated_t { dont_care, only_perforated }
    public enum detail_open_t { dont_care, only_open }
    public enum CLASS_t { BODY_c, FACE_c, EDGE_c, GROUP_c }

    public enum hole_component_type_t
    {
        hole_component_cylindrical_c = 22670,
        hole_component_decreasing_cone_c,
        hole_component_increasing_cone_c,
        hole_component_decreasing_concave_blend_c,
        hole_component_increasing_concave_blend_c,
        hole_component_decreasing_convex_blend_c,
        hole_component_increasing_convex_blend_c,
        hole_component_decreasing_zero_depth_c,
        hole_component_increasing_zero_depth_c,
        hole_component_open_end_c,
        hole_component_closed_end_c,
    }

    /// <summary>
    /// One piece of a hole from its open start inward: data is the radius (cylinders, open ends), depth where the piece
    /// ends along the hole's axis, which points out of the hole (so inside the material depths are negative).
    /// </summary>
    public struct hole_component_t
    {
        public hole_component_type_t hole_comp;
        public double data, depth;
        public ENTITY_t entity;
    }

    public unsafe struct detail_def_hole_t
    {
        public AXIS2_sf_t origin;
        public double total_depth, smallest_radius;
        public int cb_result;
        public int n_components;
        public hole_component_t* components;
        public BODY_t profile;
    }

    /// <summary>What FACE.classify_details found for one face set: its faces, and the hole when the set is one.</summary>
    public unsafe struct detail_def_t
    {
        public FACE.array_t faces;
        public detail_def_hole_t* hole;
    }

    public static class ERROR
    {
        public enum code_t { no_errors, bad_tag }
    }

    public static unsafe class Math
    {
        public static double AskUgDistance(double distance) => distance * 1000;
        public static double AskPsDistance(double distance) => distance / 1000;
        public static double AskAngleOfRadians(double radians) => radians * 180 / System.Math.PI;
        public static double AskRadiansOfAngle(double angle) => angle * System.Math.PI / 180;
        public static double[] AskPsDistanceArray(double[] distances) => distances.Select(AskPsDistance).ToArray();
        public static double[] AskUgDistanceArray(double* distances, int n) => AskDoubleArray(distances, n).Select(AskUgDistance).ToArray();

        public static double[] AskDoubleArray(double* values, int n)
        {
            var array = new double[n];
            for (int i = 0; i < n; i++) array[i] = values[i];
            return array;
        }
    }

    public static unsafe class MEMORY
    {
        public static ERROR.code_t free(void* memory)
        {
            Marshal.FreeHGlobal((IntPtr)memory);
            return ERROR.code_t.no_errors;
        }

        internal static T* Copy<T>(IList<T> items) where T : unmanaged
        {
            var memory = (T*)Marshal.AllocHGlobal(System.Math.Max(1, items.Count) * sizeof(T));
            for (int i = 0; i < items.Count; i++) memory[i] = items[i];
            return memory;
        }
    }

    public static unsafe class ENTITY
    {
        public static ERROR.code_t ask_class(ENTITY_t entity, CLASS_t* cls)
        {
            switch (Tags.Get(entity.tag))
            {
                case Face _: *cls = CLASS_t.FACE_c; break;
                case Body _: *cls = CLASS_t.BODY_c; break;
                case Edge _: *cls = CLASS_t.EDGE_c; break;
                default: return ERROR.code_t.bad_tag;
            }
            return ERROR.code_t.no_errors;
        }
    }

    /// <summary>A group is a tag standing for several entities; the stand-in's hole pieces are single faces, so it makes none and no tag is one.</summary>
    public static unsafe class GROUP
    {
        public static ERROR.code_t ask_entities(GROUP_t group, int* n_entities, ENTITY_t** entities) => ERROR.code_t.bad_tag;
    }

    public static unsafe class FACE
    {
        internal static FACE_t Of(Face face) => new FACE_t { tag = Tags.Of(face) };
        internal static Face Get(FACE_t face) => Tags.Get(face.tag) as Face;

        /// <summary>Faces in Parasolid memory (the array is copied there).</summary>
        public struct array_t
        {
            public int length;
            public FACE_t* array;
            public array_t(FACE_t[] faces) { length = faces.Length; array = MEMORY.Copy(faces); }
        }

        public struct ask_faces_adjacent_o_t { public ask_faces_adjacent_o_t(bool defaults) { } }

        /// <summary>The faces sharing an edge with any of the given ones (not those themselves).</summary>
        public static ERROR.code_t ask_faces_adjacent(int n_faces, FACE_t[] faces, ask_faces_adjacent_o_t* options, int* n_adjacent, FACE_t** adjacent)
        {
            var given = faces.Take(n_faces).Select(Get).ToArray();
            var found = given.SelectMany(f => f.Edges).SelectMany(e => e.Faces).Distinct().Except(given).Select(Of).ToArray();
            *n_adjacent = found.Length;
            *adjacent = MEMORY.Copy(found);
            return ERROR.code_t.no_errors;
        }

        public delegate int hole_cb_f_t(int n_faces, FACE_t* faces, detail_def_hole_t hole, POINTER_t context);

        /// <summary>How holes are read: the up direction picks the start of a through hole; cb sees each hole found.</summary>
        public struct details_hole_o_t
        {
            public VECTOR_t up;
            public LOGICAL_t include_zero_depth, want_profiles, simplify_geom, face_tracking;
            public hole_cb_f_t cb;
            public POINTER_t cb_context;
            public details_hole_o_t(bool defaults) : this() { include_zero_depth = (LOGICAL_t)true; }
        }

        public struct details_hole_o_v
        {
            public details_hole_o_t hole;
            public details_hole_o_v(details_hole_o_t hole) { this.hole = hole; }
        }

        public struct classify_details_o_t
        {
            public details_hole_o_v* hole;
            public classify_details_o_t(details_hole_o_v* hole) { this.hole = hole; }
        }

        public struct classify_details_r_t
        {
            public int n_detail_defs;
            public detail_def_t* detail_defs;
        }

        /// <summary>
        /// One definition per face set, in order: a set holding a bore is read as that bore's hole and handed to the
        /// callback, whose answer the record keeps as cb_result. The stand-in makes no profile bodies and its geometry is
        /// already simple, so want_profiles, simplify_geom and face_tracking change nothing.
        /// </summary>
        public static ERROR.code_t classify_details(int n_sets, array_t* sets, detail_t* details, classify_details_o_t* options, classify_details_r_t* results)
        {
            var o = options->hole->hole;
            var defs = new detail_def_t[n_sets];
            for (int i = 0; i < n_sets; i++)
            {
                var set = new FACE_t[sets[i].length];
                for (int k = 0; k < set.Length; k++) set[k] = sets[i].array[k];
                defs[i].faces = new array_t(set);
                var bore = set.Select(Get).FirstOrDefault(Hole.Bore);
                if (bore == null) continue;
                var record = Hole.Of(bore).Record(o.up.Vector, o.include_zero_depth.value);
                if (o.cb != null)
                    fixed (FACE_t* faces = set) record.cb_result = o.cb(set.Length, faces, record, o.cb_context);
                defs[i].hole = MEMORY.Copy(new[] { record });
            }
            results->n_detail_defs = n_sets;
            results->detail_defs = MEMORY.Copy(defs);
            return ERROR.code_t.no_errors;
        }

        public static ERROR.code_t classify_details_r_f(classify_details_r_t* results)
        {
            for (int i = 0; i < results->n_detail_defs; i++)
            {
                var def = results->detail_defs[i];
                MEMORY.free(def.faces.array);
                if (def.hole == null) continue;
                MEMORY.free(def.hole->components);
                MEMORY.free(def.hole);
            }
            MEMORY.free(results->detail_defs);
            *results = default;
            return ERROR.code_t.no_errors;
        }
    }

    public unsafe struct identify_details_r_t
    {
        public int n_facesets;
        public int* details;
        public FACE.array_t* facesets;
    }

    public static unsafe class BODY
    {
        public struct identify_details_o_t
        {
            public double_constraint_t hole_cyl_radius, hole_blend_radius;
            public hole_blended_t hole_blended;
            public hole_update_t hole_update;
            public hole_const_rad_t hole_const_rad;
            public hole_ortho_t hole_ortho;
            public detail_perforated_t hole_perforated;
            public detail_open_t hole_open;
            public double tolerance, angle_tolerance;

            public identify_details_o_t(bool defaults) : this()
            {
                hole_cyl_radius = hole_blend_radius = new double_constraint_t(true);
                tolerance = 1e-8;
                angle_tolerance = 1e-11;
            }
        }

        /// <summary>
        /// The body's holes of the kinds asked for (any_hole: through, blind and closed ones), each as its face set (bores,
        /// steps and floor) and its kind, within the options' radius, constant-radius, orthogonal, perforated and open
        /// conditions. The stand-in's solids have no blends, so the blend options change nothing.
        /// </summary>
        public static ERROR.code_t identify_details(BODY_t body, int n_details, detail_t[] details, identify_details_o_t* options, identify_details_r_t* results)
        {
            if (!(Tags.Get(body.tag) is Body solid)) return ERROR.code_t.bad_tag;
            var o = *options;
            var asked = details.Take(n_details).ToArray();
            var holes = Hole.All(solid, Math.AskUgDistance(o.tolerance), o.angle_tolerance).Where(h =>
                asked.Any(d => d == detail_t.any || d == detail_t.any_hole || d == h.Kind)
                && h.Bores.All(f => o.hole_cyl_radius.Holds(Math.AskPsDistance(f.Radius), o.tolerance))
                && (o.hole_const_rad != hole_const_rad_t.is_constant || h.Bores.Select(f => f.Radius).Distinct().Count() == 1)
                && (o.hole_ortho != hole_ortho_t.ortho || h.Orthogonal(o.angle_tolerance))
                && (o.hole_perforated != detail_perforated_t.only_perforated || h.Perforated)
                && (o.hole_open != detail_open_t.only_open || h.Open)).ToArray();
            results->n_facesets = holes.Length;
            results->details = (int*)MEMORY.Copy(holes.Select(h => h.Kind).ToArray());
            results->facesets = MEMORY.Copy(holes.Select(h => new FACE.array_t(h.Faces.Select(FACE.Of).ToArray())).ToArray());
            return ERROR.code_t.no_errors;
        }
    }

    public static unsafe class UNCLASSED
    {
        public static ERROR.code_t identify_details_r_f(identify_details_r_t* results)
        {
            for (int i = 0; i < results->n_facesets; i++) MEMORY.free(results->facesets[i].array);
            MEMORY.free(results->facesets);
            MEMORY.free(results->details);
            *results = default;
            return ERROR.code_t.no_errors;
        }
    }

    /// <summary>A hole of a stand-in body: its faces in order from one end to the other.</summary>
    internal class Hole
    {
        /// <summary>An end, a bore, then a step and a bore as often as the hole widens or narrows, and an end.</summary>
        private readonly List<Face> chain;

        private Hole(List<Face> chain) { this.chain = chain; }

        /// <summary>A cylinder whose material lies outside it.</summary>
        internal static bool Bore(Face face) => face.SolidFaceType == Face.FaceType.Cylindrical && face.NormDir < 0;

        /// <summary>An end is a floor when the hole's circle is its only edge; otherwise the hole opens into it.</summary>
        private static bool Closed(Face end) => end.Edges.Count == 1;

        private static Edge Meet(Face a, Face b) => a.Edges.First(e => e.Faces.Contains(b));

        internal IEnumerable<Face> Bores => chain.Where(Bore);

        /// <summary>The hole's own faces: bores, steps and floors, not the faces it opens into.</summary>
        internal Face[] Faces => chain.Where((f, i) => i > 0 && i < chain.Count - 1 || Closed(f)).ToArray();

        internal detail_t Kind => Closed(chain[0]) && Closed(chain.Last()) ? detail_t.pocket : Closed(chain[0]) || Closed(chain.Last()) ? detail_t.blind_hole : detail_t.thro_hole;

        /// <summary>A bore pierced by other faces (more edges than its two circles).</summary>
        internal bool Perforated => Bores.Any(f => f.Edges.Count > 2);

        /// <summary>A bore not closed round (a straight edge along it).</summary>
        internal bool Open => Bores.Any(f => f.Edges.Any(e => e.SolidEdgeType != Edge.EdgeType.Circular));

        /// <summary>Each face the hole opens into is a plane square to its axis.</summary>
        internal bool Orthogonal(double angle) => new[] { chain[0], chain.Last() }.Where(f => !Closed(f))
            .All(f => f.SolidFaceType == Face.FaceType.Planar && System.Math.Abs(f.Direction.Dot(chain[1].Direction)) >= System.Math.Cos(angle) - 1e-12);

        internal static List<Hole> All(Body body, double tolerance, double angle)
        {
            var holes = new List<Hole>();
            foreach (var bore in body.Faces.Where(Bore))
                if (!holes.Any(h => h.chain.Contains(bore))) holes.Add(Of(bore, tolerance, angle));
            return holes;
        }

        /// <summary>The hole of a bore: from it both ways through steps (planes between two circles on its axis) to the ends.</summary>
        internal static Hole Of(Face bore, double tolerance = 1e-6, double angle = 1e-9)
        {
            var chain = Walk(bore, bore.Edges[0], tolerance, angle);
            chain.Reverse();
            chain.Add(bore);
            chain.AddRange(Walk(bore, bore.Edges[1], tolerance, angle));
            return new Hole(chain);
        }

        private static List<Face> Walk(Face bore, Edge edge, double tolerance, double angle)
        {
            var faces = new List<Face>();
            while (true)
            {
                var face = edge.Faces.First(f => f != bore);
                faces.Add(face);
                var other = face.SolidFaceType == Face.FaceType.Planar && face.Edges.Count == 2 ? face.Edges.First(e => e != edge) : null;
                var next = OnAxis(other, bore, tolerance, angle) ? other.Faces.FirstOrDefault(f => f != face && Bore(f)) : null;
                if (next == null) return faces;
                faces.Add(next);
                bore = next;
                edge = next.Edges.First(e => e != other);
            }
        }

        private static bool OnAxis(Edge circle, Face bore, double tolerance, double angle)
        {
            if (circle?.SolidEdgeType != Edge.EdgeType.Circular) return false;
            var turn = circle.Axis.Cross(bore.Direction);
            var w = circle.Centre.Minus(bore.Origin);
            var off = w.Plus(bore.Direction.Times(-w.Dot(bore.Direction)));
            return turn.Dot(turn) <= angle * angle && off.Dot(off) <= tolerance * tolerance;
        }

        private static hole_component_t Component(hole_component_type_t type, double radius, double depth, Face face) =>
            new hole_component_t { hole_comp = type, data = Math.AskPsDistance(radius), depth = depth, entity = new ENTITY_t { tag = Tags.Of(face) } };

        /// <summary>
        /// The hole record, read from its open start (a through hole's start is the end facing most along up): the frame
        /// at the start with Z pointing out of the hole, the components in order and their depths along Z.
        /// </summary>
        internal unsafe detail_def_hole_t Record(Vector3d up, bool zeroDepth)
        {
            var c = chain.ToList();
            Func<Point3d> far = () => Meet(c[c.Count - 1], c[c.Count - 2]).Centre;
            var outward = Meet(c[0], c[1]).Centre.Minus(far()).Unit();
            if (Closed(c[0]) && !Closed(c.Last()) || !Closed(c[0]) && !Closed(c.Last()) && outward.Dot(up) < 0) c.Reverse();
            var origin = Meet(c[0], c[1]).Centre;
            var z = origin.Minus(far()).Unit();
            Func<Edge, double> depth = e => Math.AskPsDistance(e.Centre.Minus(origin).Dot(z));
            var components = new List<hole_component_t> { Component(hole_component_type_t.hole_component_open_end_c, c[1].Radius, 0, c[0]) };
            for (int i = 1; i < c.Count - 1; i += 2)
            {
                var end = Meet(c[i], c[i + 1]);
                components.Add(Component(hole_component_type_t.hole_component_cylindrical_c, c[i].Radius, depth(end), c[i]));
                if (i + 2 < c.Count - 1 && zeroDepth)
                    components.Add(Component(c[i + 2].Radius < c[i].Radius ? hole_component_type_t.hole_component_decreasing_zero_depth_c : hole_component_type_t.hole_component_increasing_zero_depth_c, 0, depth(end), c[i + 1]));
            }
            var bottom = Meet(c[c.Count - 1], c[c.Count - 2]);
            components.Add(Closed(c.Last()) ? Component(hole_component_type_t.hole_component_closed_end_c, 0, depth(bottom), c.Last())
                : Component(hole_component_type_t.hole_component_open_end_c, bottom.Radius, depth(bottom), c.Last()));
            var x = Face.Perpendicular(z);
            return new detail_def_hole_t
            {
                origin = new AXIS2_sf_t
                {
                    location = new VECTOR_t(Math.AskPsDistanceArray(new[] { origin.X, origin.Y, origin.Z })),
                    axis = new VECTOR_t(new[] { z.X, z.Y, z.Z }),
                    ref_direction = new VECTOR_t(new[] { x.X, x.Y, x.Z }),
                },
                total_depth = components.Last().depth,
                smallest_radius = Math.AskPsDistance(Bores.Min(f => f.Radius)),
                n_components = components.Count,
                components = MEMORY.Copy(components),
                profile = BODY_t.@null,
            };
        }
    }
}
