/*
 * Converts one Parasolid hole component into a managed record. The constructor maps the component
 * kind to Types and turns its data value into an NX distance or an angle, depending on the kind.
 * It also converts the depth and resolves the attached Parasolid entity to an NX face, body or
 * edge. Entity resolution goes through AskObjectOfPsTag, which brackets the UF call and throws on
 * a nonzero result. Any exception during resolution is swallowed, so the component is still built
 * with Entity left null. Reverse later flips the direction of the Type without touching the
 * numbers.
 */
using System;
using System.Runtime.InteropServices;
using NXOpen;
using NXOpen.Utilities;
using NXPK;
using PK;

namespace OBRELIN.BOM.FaceRecognition
{
    internal class UpHoleComponent
    {
        // UF_PS_ask_object_of_ps_tag, answered by the NX stand-in (outside NX there is no libufun.dll to call into).
        static int _AskObjectOfPsTag(int ps_tag, out Tag obj_id) => NXOpen.UF.UFSession.GetUFSession().Ps.AskObjectOfPsTag(ps_tag, out obj_id);

        internal enum Types
        {
            Cylindrical,                //22670
            DecreasingCone,           //22671
            IncreasingCone,          //22672
            DecreasingConcaveBlend,//22673
            IncreasingConcaveBlend,//22674
            DecreasingConvexBlend,//22675
            IncreasingConvexBlend,//22676
            DecreasingZeroDepth,  //22677
            IncreasingZeroDepth, //22678
            OpenEnd,            //22679
            ClosedEnd,         //22680
            Unknown,
        }

        /// <summary>
        /// Data is set only for kinds that carry a value: cones take an angle, while cylindrical,
        /// blend and open-end kinds take a distance. Zero-depth, closed-end and unknown kinds leave
        /// Data at 0. Depth is converted for every kind. Because Data and Entity have no setter,
        /// this constructor is the only place they get values.
        /// </summary>
        internal unsafe UpHoleComponent(PK.hole_component_t holeComponent)
        {
            if (holeComponent.hole_comp == PK.hole_component_type_t.hole_component_cylindrical_c)
            {
                Type = Types.Cylindrical;
                Data = PK.Math.AskUgDistance(holeComponent.data);
            }
            else if (holeComponent.hole_comp == PK.hole_component_type_t.hole_component_decreasing_cone_c)
            {
                Type = Types.DecreasingCone;
                Data = PK.Math.AskAngleOfRadians(holeComponent.data);
            }
            else if (holeComponent.hole_comp == PK.hole_component_type_t.hole_component_increasing_cone_c)
            {
                Type = Types.IncreasingCone;
                Data = PK.Math.AskAngleOfRadians(holeComponent.data);
            }
            else if (holeComponent.hole_comp == PK.hole_component_type_t.hole_component_decreasing_concave_blend_c)
            {
                Type = Types.DecreasingConcaveBlend;
                Data = PK.Math.AskUgDistance(holeComponent.data);
            }
            else if (holeComponent.hole_comp == PK.hole_component_type_t.hole_component_increasing_concave_blend_c)
            {
                Type = Types.IncreasingConcaveBlend;
                Data = PK.Math.AskUgDistance(holeComponent.data);
            }
            else if (holeComponent.hole_comp == PK.hole_component_type_t.hole_component_decreasing_convex_blend_c)
            {
                Type = Types.DecreasingConvexBlend;
                Data = PK.Math.AskUgDistance(holeComponent.data);
            }
            else if (holeComponent.hole_comp == PK.hole_component_type_t.hole_component_increasing_convex_blend_c)
            {
                Type = Types.IncreasingConvexBlend;
                Data = PK.Math.AskUgDistance(holeComponent.data);
            }
            else if (holeComponent.hole_comp == PK.hole_component_type_t.hole_component_decreasing_zero_depth_c)
            {
                Type = Types.DecreasingZeroDepth;
            }
            else if (holeComponent.hole_comp == PK.hole_component_type_t.hole_component_increasing_zero_depth_c)
            {
                Type = Types.IncreasingZeroDepth;
            }
            else if (holeComponent.hole_comp == PK.hole_component_type_t.hole_component_open_end_c)
            {
                Type = Types.OpenEnd;
                Data = PK.Math.AskUgDistance(holeComponent.data);
            }
            else if (holeComponent.hole_comp == PK.hole_component_type_t.hole_component_closed_end_c)
            {
                Type = Types.ClosedEnd;
            }
            else
            {
                Type = Types.Unknown;
            }

            Depth = PK.Math.AskUgDistance(holeComponent.depth);

            // PsEntity is recorded before the lookup, so it keeps the raw tag even when resolution
            // below throws and Entity stays null.
            PsEntity = (int)holeComponent.entity;
            try
            {
                if (holeComponent.entity != ENTITY_t.@null)
                {
                    CLASS_t entityType;
                    NXPK.PKException.TryCreate(ENTITY.ask_class(
                           holeComponent.entity, &entityType));
                    // The as casts yield null when the NX object found for the tag is not of the
                    // expected class, so Entity can be null even for a non-null entity.
                    if (entityType == CLASS_t.FACE_c)
                    {
                        Entity = NXObjectManager.Get(AskObjectOfPsTag(
                            (TOPOL_t)holeComponent.entity)) as NXOpen.Face;
                    }
                    else if (entityType == CLASS_t.BODY_c)
                    {
                        Entity = NXObjectManager.Get(AskObjectOfPsTag(
                            (TOPOL_t)holeComponent.entity)) as NXOpen.Body;
                    }
                    else if (entityType == CLASS_t.EDGE_c)
                    {
                        Entity = NXObjectManager.Get(AskObjectOfPsTag(
                            (TOPOL_t)holeComponent.entity)) as Edge;
                    }
                    else if (entityType == CLASS_t.GROUP_c)
                    {
                        // For a group, only its first face member is used; members of other
                        // classes are skipped, and a group with no face leaves Entity null.
                        // Example: a group holding an edge and then two faces resolves to the
                        // first of the two faces.
                        int n_entities = 0;
                        ENTITY_t* entities = null;
                        GROUP.ask_entities((GROUP_t)holeComponent.entity, &n_entities, &entities);
                        if (n_entities > 0)
                        {
                            try
                            {
                                for (int i = 0; i < n_entities; i++)
                                {
                                    NXPK.PKException.TryCreate(ENTITY.ask_class(
                                           entities[i], &entityType));
                                    if (entityType == CLASS_t.FACE_c)
                                    {
                                        Entity = NXObjectManager.Get(AskObjectOfPsTag(
                                            (TOPOL_t)entities[i])) as NXOpen.Face;
                                        break;
                                    }
                                }
                            }
                            finally
                            {
                                // The entity array is allocated by Parasolid and must be freed here,
                                // also when the loop throws.
                                MEMORY.free(entities);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is cleared and not rethrown, so a failed class query or tag lookup
                // does not stop construction; Entity simply stays null.
                e.Data.Clear();
            }
        }

        /// <summary>
        /// Non-positive tags return Tag.Null without entering a UF call. Otherwise the call is
        /// bracketed by StartUFCall and EndUFCall, and EndUFCall runs before a nonzero result is
        /// turned into an NXException.
        /// </summary>
        internal static Tag AskObjectOfPsTag(TOPOL_t ps_tag)
        {
            if ((int)ps_tag <= 0)
                return Tag.Null;

            SessionEx.StartUFCall("UF_PS_ask_object_of_ps_tag");

            Tag obj_id;
            int result = _AskObjectOfPsTag((int)ps_tag, out obj_id);
            JAM.EndUFCall();
            if (result != 0)
            {
                throw NXException.Create(result);
            }

            return obj_id;
        }

        /// <summary>
        /// Swaps each Decreasing kind with its Increasing counterpart for cones, concave blends,
        /// convex blends and zero-depth parts; Cylindrical, OpenEnd, ClosedEnd and Unknown are left
        /// as they are. Calling it twice restores the original Type. Depth and Data are not
        /// changed.
        /// </summary>
        internal void Reverse()
        {
            switch (Type)
            {
                case Types.DecreasingCone:
                    Type = Types.IncreasingCone;
                    break;
                case Types.IncreasingCone:
                    Type = Types.DecreasingCone;
                    break;
                case Types.DecreasingConcaveBlend:
                    Type = Types.IncreasingConcaveBlend;
                    break;
                case Types.IncreasingConcaveBlend:
                    Type = Types.DecreasingConcaveBlend;
                    break;
                case Types.DecreasingConvexBlend:
                    Type = Types.IncreasingConvexBlend;
                    break;
                case Types.IncreasingConvexBlend:
                    Type = Types.DecreasingConvexBlend;
                    break;
                case Types.DecreasingZeroDepth:
                    Type = Types.IncreasingZeroDepth;
                    break;
                case Types.IncreasingZeroDepth:
                    Type = Types.DecreasingZeroDepth;
                    break;
            }
        }

        /// <summary>
        /// After construction, Type changes only through Reverse.
        /// </summary>
        internal Types Type { get; private set; }
        /// <summary>
        /// Depth, unlike Data, has a setter, so it can be overwritten after construction.
        /// </summary>
        internal double Depth { get; set; }
        internal double Data { get; }

        internal NXObject Entity { get; }
        internal int PsEntity { get; }
    }
}
