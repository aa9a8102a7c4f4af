/*
 * Finds holes on a set of NX bodies and pairs holes across different bodies. The constructor
 * builds a BodyHolesManager, which runs face recognition and then hole recognition on each body
 * through BodyHoles, keeps only bodies that yielded holes, and tags each hole with the first ISO
 * screw-clearance and threaded-hole entry whose diameter is within 0.01 of the hole's. Each
 * BodyHole stores its faces, position and orientation, mapped into the assembly through the
 * component position when the body is an occurrence, plus an icon name and a size label. The Find
 * methods search the holes of other bodies and keep those that pass MatchTo, which needs a shared
 * axis and a spacing that fits the hole depths. FindMatchThread and FindMatchScrewClearance filter
 * on the standards, so they depend on the tagging done in the manager constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OBRELIN.BOM.FaceRecognition;
using OBRELIN.BOM.ProjectManagement;
using MyNX.Numerics;
using MyNX.Modeling.Standard;
using NXOpen;
using NXOpen.Assemblies;
using NXOpen.UF;

namespace OBRELIN.BOM.ProjectManagement
{
    internal class OBRELINHoleValidation
    {
        /// <summary>
        /// Static fields, so each new instance overwrites the sessions seen by every instance.
        /// </summary>
        private static UFSession theUfSession;
        private static Session theSession;

        private BodyHolesManager bodyHolesManager;
        /// <summary>
        /// Null when the constructor got an empty body array, because the manager is then never
        /// built and the null-conditional yields null, not an empty array.
        /// </summary>
        internal BodyHoles[] Holes => bodyHolesManager?.ToArray();

        /// <summary>
        /// The sessions are fetched before GetBodyHole runs because GetBodyHole reads theSession.
        /// </summary>
        internal OBRELINHoleValidation(Body[] bodys)
        {
            theUfSession = SessionEx.GetUFSession();
            theSession = SessionEx.GetSession();
            GetBodyHole(bodys);
        }

        void GetBodyHole(Body[] bodys)
        {
            // An empty array leaves bodyHolesManager null, so callers of Holes must handle null.
            if (bodys.Length == 0) return;
            _ = theSession.Parts.Work;
            bodyHolesManager = new BodyHolesManager(bodys);
        }

        /// <summary>
        /// Owns the BodyHoles of every body that has holes, plus the loaded standards, and answers
        /// matching queries across bodies.
        /// </summary>
        internal class BodyHolesManager : IEnumerable<BodyHoles>
        {
            private readonly List<BodyHoles> _theBodyHoleses;
            internal BodyHolesManager(Body[] bodies)
            {
                ScrewClearanceStandard = ScrewClearanceStandard.GesScrewClearanceHoleStandard("ISO");
                ThreadedStandard = ThreadedStandard.GeThreadedHoleStandard();
                DrillSizeStandard = DrillSizeStandard.GesScrewClearanceHoleStandard("ISO");
                // Both recognizer objects are built once and shared by every body, so all bodies
                // are recognized with the same flags and tolerances.
                UpFaceRecognitionFactroy faceRecognition = new UpFaceRecognitionFactroy
                {
                    IncludedBlend = UpFaceRecognitionFactroy.IncludedBlends.Out,
                    IsConstantRadius = false,
                    IsOrthogonal = true,
                    DistanceTolerance = 0.0254,
                    AngleTolerance = 0.5
                };
                UpHoleRecognitionFactroy holeRecognitionFactroy = new UpHoleRecognitionFactroy
                {
                    IncludeZeroDepth = true,
                    SimplifyGeom = true,
                    WantProfiles = true,
                    FaceTracking = true
                };
                // Bodies with no holes are dropped, so the manager can hold fewer entries than
                // there were bodies. A body whose recognition throws still yields a BodyHoles,
                // because its constructor catches the error, but it is empty and is dropped here.
                _theBodyHoleses = bodies.Select(obj => new BodyHoles(obj, faceRecognition, holeRecognitionFactroy)).Where(obj => obj.Count > 0).ToList();

                foreach (BodyHoles item in _theBodyHoleses)
                {
                    foreach (BodyHole hole in item)
                    {
                        UpFeatureHole featureHole = hole.ProgressHole.DetailDefine?.FeatureHole;
                        if (featureHole == null) break;
                        double diameter = featureHole.Diameter;
                        // Only non-pocket holes get a screw-clearance entry. For example, a 6.6
                        // diameter hole takes the first entry whose HoleDiameter is within 0.01 of
                        // it, so 6.605 matches and 6.62 does not.
                        if (!featureHole.IsPocket)
                        {
                            hole.ScrewClearanceStandard =
                                        ScrewClearanceStandard.FirstOrDefault(obj => CompareDouble(obj.HoleDiameter, diameter));
                        }

                        // Pockets get a threaded entry as well, compared on tap drill diameter.
                        // FirstOrDefault means the first entry in the standard's own order wins,
                        // and the property is null when no entry is close enough.
                        hole.ThreadedStandard =
                                    ThreadedStandard.FirstOrDefault(obj => CompareDouble(obj.TapDrillDia, diameter));
                    }
                }
            }

            internal ScrewClearanceStandard ScrewClearanceStandard { get; }
            internal ThreadedStandard ThreadedStandard { get; }
            internal DrillSizeStandard DrillSizeStandard { get; }
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
            /// <summary>
            /// Yields the filtered list in the order of the bodies passed in.
            /// </summary>
            public IEnumerator<BodyHoles> GetEnumerator()
            {
                foreach (var feature in _theBodyHoleses)
                {
                    yield return feature;
                }
            }
            /// <summary>
            /// Strict less-than, so a difference of exactly the tolerance fails: 5.0 and 5.009
            /// match, 5.0 and 5.01 do not.
            /// </summary>
            bool CompareDouble(double d1, double d2, double tolerance = 0.01)
            {
                return Math.Abs(d1 - d2) < tolerance;
            }

            /// <summary>
            /// For a clearance hole, finds threaded holes on other bodies whose thread size equals
            /// the clearance entry's thread size and that pass MatchTo. The passed hole must have a
            /// ScrewClearanceStandard, since the predicate reads its ThreadSize for every candidate
            /// that has a threaded entry.
            /// </summary>
            internal BodyHole[] FindMatchThread(BodyHole bodyHole)
            {
                Func<BodyHole, bool> func = (hole) =>
                {
                    if (hole.ThreadedStandard == null)
                    {
                        return false;
                    }
                    if (hole.ThreadedStandard.Size != bodyHole.ScrewClearanceStandard.ThreadSize)
                    {
                        return false;
                    }

                    return bodyHole.MatchTo(hole);
                };
                // Holes of the same body are excluded by comparing the body references before the
                // lists are flattened, and MatchTo rejects the same body again through Equals.
                return _theBodyHoleses.Where(obj => obj.Body != bodyHole.Body).SelectMany(obj => obj).Where(func).ToArray();
            }
            /// <summary>
            /// Mirror of FindMatchThread: for a threaded hole, finds clearance holes on other
            /// bodies whose thread size equals its own and that pass MatchTo. The passed hole must
            /// have a ThreadedStandard.
            /// </summary>
            internal BodyHole[] FindMatchScrewClearance(BodyHole bodyHole)
            {
                Func<BodyHole, bool> func = (hole) =>
                {
                    if (hole.ScrewClearanceStandard == null)
                    {
                        return false;
                    }
                    if (hole.ScrewClearanceStandard.ThreadSize != bodyHole.ThreadedStandard.Size)
                    {
                        return false;
                    }
                    return bodyHole.MatchTo(hole);
                };
                return _theBodyHoleses.Where(obj => obj.Body != bodyHole.Body).SelectMany(obj => obj).Where(func).ToArray();
            }
            /// <summary>
            /// Pairs holes of equal diameter, using the same 0.01 threshold as CompareDouble
            /// written inline: a gap of 0.01 or more rejects the pair.
            /// </summary>
            internal BodyHole[] FindMatchDowel(BodyHole bodyHole)
            {
                Func<BodyHole, bool> func = (hole) =>
                {
                    if (Math.Abs(hole.ProgressHole.DetailDefine.FeatureHole.Diameter - bodyHole.ProgressHole.DetailDefine.FeatureHole.Diameter) >= 0.01)
                    {
                        return false;
                    }
                    return bodyHole.MatchTo(hole);
                };
                return _theBodyHoleses.Where(obj => obj.Body != bodyHole.Body).SelectMany(obj => obj).Where(func).ToArray();
            }
            /// <summary>
            /// Uses no size test at all, only the geometric check in MatchTo.
            /// </summary>
            internal BodyHole[] FindMatch(BodyHole bodyHole)
            {
                return _theBodyHoleses.Where(obj => obj.Body != bodyHole.Body).SelectMany(obj => obj).Where(bodyHole.MatchTo).ToArray();
            }
        }

        /// <summary>
        /// Recognized holes of one body, with the owning part and component that the holes'
        /// coordinates are taken from.
        /// </summary>
        internal class BodyHoles : IEnumerable<BodyHole>
        {
            private readonly List<BodyHole> _theHoles;
            /// <summary>
            /// Runs face recognition on the body, passes the face sets through FiterFace_cb, and
            /// then runs hole recognition on them.
            /// </summary>
            internal BodyHoles(Body body, UpFaceRecognitionFactroy faceRecognition, UpHoleRecognitionFactroy holeRecognition)
            {
                Part owningPart = null;
                Component owningComponent = null;
                CSys transform = null;
                // For an occurrence, the holes are recognized in the prototype part, and the
                // component's position and matrix form the transform that BodyHole uses to move
                // results into assembly space. Otherwise transform stays null and coordinates are
                // used as recognized.
                if (body.IsOccurrence)
                {
                    owningComponent = body.OwningComponent;
                    owningPart = owningComponent.Prototype as Part;
                    owningComponent.GetPosition(out Point3d p, out Matrix3x3 m);
                    transform = new CSys(p, m);
                }
                else
                {
                    owningPart = body.OwningPart as Part;
                }

                _theHoles = new List<BodyHole>();
                // On any exception the error goes to the listing window and the list keeps the
                // holes added before the failure. ID rises only after a hole is added, so IDs
                // follow recognition order starting at 0.
                try
                {
                    UpFaceSet[] upFaceSets = faceRecognition.RecognizeHoles(body);
                    upFaceSets = FiterFace_cb(upFaceSets);

                    int ID = 0;
                    List<BodyHole.HoleInstructionTypeCache> caches = new List<BodyHole.HoleInstructionTypeCache>();
                    UpDetailDefine[] detailDefines = holeRecognition.Recognize(upFaceSets).Where(FiterHole_cb).ToArray();
                    foreach (UpDetailDefine item in detailDefines)
                    {
                        _theHoles.Add(new BodyHole(ID, item, body, owningPart, owningComponent, transform, ref caches));
                        ID++;
                    }
                }
                catch (Exception ee)
                {
                    ListingWindowEx.WriteToListingWindow(ee);
                    ee.Data.Clear();
                }
                // Sorting uses BodyHole.CompareTo, so after this the list index no longer equals a
                // hole's ID.
                _theHoles.Sort();
                // These are set after the try block, so they hold even when recognition failed.
                Body = body;
                OwningComponent = owningComponent;
                OwningPart = owningPart;
            }
            /// <summary>
            /// Same as the other constructor, but takes face sets that are already grouped, so face
            /// recognition and FiterFace_cb are skipped.
            /// </summary>
            internal BodyHoles(Body body, UpFaceSet[] facesets, UpHoleRecognitionFactroy holeRecognition)
            {
                Part owningPart = null;
                Component owningComponent = null;
                CSys transform = null;
                if (body.IsOccurrence)
                {
                    owningComponent = body.OwningComponent;
                    owningPart = owningComponent.Prototype as Part;
                    owningComponent.GetPosition(out Point3d p, out Matrix3x3 m);
                    transform = new CSys(p, m);
                }
                else
                {
                    owningPart = body.OwningPart as Part;
                }

                _theHoles = new List<BodyHole>();
                try
                {
                    int ID = 0;
                    List<BodyHole.HoleInstructionTypeCache> caches = new List<BodyHole.HoleInstructionTypeCache>();
                    UpDetailDefine[] detailDefines = holeRecognition.Recognize(facesets).Where(FiterHole_cb).ToArray();
                    foreach (UpDetailDefine item in detailDefines)
                    {
                        _theHoles.Add(new BodyHole(ID, item, body, owningPart, owningComponent, transform, ref caches));
                        ID++;
                    }
                }
                catch (Exception ee)
                {
                    ListingWindowEx.WriteToListingWindow(ee);
                    ee.Data.Clear();
                }
                _theHoles.Sort();
                Body = body;
                OwningComponent = owningComponent;
                OwningPart = owningPart;
            }

            /// <summary>
            /// Splits faces into groups of connected faces. Each pass takes the first remaining
            /// face, collects every face reachable through adjacency within the remaining set, and
            /// removes that group. For example, with A next to B and C apart, the result is [A,B]
            /// and [C]. pkFaces must hold at least one face, since First() runs before the length
            /// test.
            /// </summary>
            PK.FACE.array_t[] FaceGroup(PK.FACE_t[] pkFaces)
            {
                List<PK.FACE.array_t> pkFaceArrays = new List<PK.FACE.array_t>();
                do
                {
                    PK.FACE_t pkFace = pkFaces.First();
                    List<PK.FACE_t> outPkFaceList = new List<PK.FACE_t>();
                    ScoutFace(pkFace, ref pkFaces, ref outPkFaceList);
                    PK.FACE_t[] outPkFaces = outPkFaceList.ToArray();
                    PK.FACE.array_t pkFaceArray = new PK.FACE.array_t(outPkFaces);
                    pkFaceArrays.Add(pkFaceArray);
                    pkFaces = pkFaces.Except(outPkFaces).ToArray();
                } while (pkFaces.Length != 0);
                return pkFaceArrays.ToArray();
            }
            /// <summary>
            /// 搜索相邻的面
            /// </summary>
            /// <param name="pkFace"></param>
            /// <param name="testPkFaces"></param>
            /// <param name="pkFaceList"></param>
            void ScoutFace(PK.FACE_t pkFace, ref PK.FACE_t[] testPkFaces, ref List<PK.FACE_t> pkFaceList)
            {
                pkFaceList.Add(pkFace);
                // Neighbours are limited to the candidate set, so faces outside the input never
                // join a group.
                PK.FACE_t[] pkFaceTemps = AdjacentFace(pkFace).Intersect(testPkFaces).ToArray();
                // Faces already collected are removed so that two adjacent faces do not recurse
                // into each other without end.
                pkFaceTemps = pkFaceTemps.Except(pkFaceTemps.Intersect(pkFaceList.ToArray())).ToArray();
                if (pkFaceTemps.Length != 0)
                {
                    foreach (PK.FACE_t item in pkFaceTemps)
                    {
                        ScoutFace(item, ref testPkFaces, ref pkFaceList);
                    }
                }
            }
            /// <summary>
            /// 查找与该面相连的面
            /// </summary>
            /// <param name="pkFace"></param>
            /// <returns></returns>
            unsafe PK.FACE_t[] AdjacentFace(PK.FACE_t pkFace)
            {
                PK.FACE.ask_faces_adjacent_o_t adjacentFaceParam = new PK.FACE.ask_faces_adjacent_o_t(true);
                int pN;
                PK.FACE_t* pPtrs;
                // Asks for the neighbours of a single face. The count and the buffer come back
                // through the out pointers.
                PK.FACE.ask_faces_adjacent(1, new PK.FACE_t[1] { pkFace }, &adjacentFaceParam, &pN, &pPtrs);
                PK.FACE_t[] result = new PK.FACE_t[pN];
                for (int i = 0; i < pN; i++)
                {
                    result[i] = *(pPtrs + i);
                }
                // The entries are copied into a managed array before PK.MEMORY.free is called on
                // the pointer, so the result never reads through pPtrs after that call.
                PK.MEMORY.free(pPtrs);
                return result;
            }
            /// <summary>
            /// 面集过滤函数
            /// </summary>
            /// <param name="upFaceSet"></param>
            /// <returns></returns>
            UpFaceSet[] FiterFace_cb(UpFaceSet[] upFaceSet)
            {
                return upFaceSet;
            }
            /// <summary>
            /// 孔特征过滤函数
            /// </summary>
            /// <param name="detailDefine"></param>
            /// <returns></returns>
            bool FiterHole_cb(UpDetailDefine detailDefine)
            {
                if (detailDefine.IsHole == false || detailDefine.Hole == null || detailDefine.FeatureHole == null)
                {
                    return false;
                }
                UpFeatureHole feature = detailDefine.FeatureHole;
                int steps = feature.HoleSteps.Length;
                if (steps == 1)
                {
                    return true;
                }
                if (feature.IsBoring)
                {
                    if (feature.IsPocket)
                    {
                        return false;
                    }
                    // index is the first step whose diameter is larger than the one before it. For
                    // diameters [10,6,8]: at i=1, 10<6 is false; at i=2, 6<8 is true, so index is
                    // 2.
                    int index = 0;
                    for (int i = 1; i < steps; i++)
                    {
                        if (feature.HoleSteps[i - 1].Diameter < feature.HoleSteps[i].Diameter)
                        {
                            index = i;
                            break;
                        }
                    }
                    // From the widening step on, any shrink rejects the hole. For [10,6,8,7],
                    // index is 2 and at i=3 the test 8>7 returns false.
                    for (int i = index; i < steps; i++)
                    {
                        if (feature.HoleSteps[i - 1].Diameter > feature.HoleSteps[i].Diameter)
                        {
                            return false;
                        }
                    }

                    // The last step's OnlyDepth is the reference depth for every Depth2 below.
                    double totalDepth = feature.HoleSteps[feature.HoleSteps.Length - 1].OnlyDepth;
                    for (int i = index; i < steps; i++)
                    {
                        UpHoleStep cur = feature.HoleSteps[i - 1];
                        UpHoleStep back = feature.HoleSteps[i];
                        // The filter writes into the step objects themselves, so these values stay
                        // on the feature for anything that later reads HoleSteps.
                        back.isBack = true;
                        // OnlyDepth2 is the step's own extent. For example, back.Depth 20 and
                        // cur.Depth 12 give 8.
                        back.OnlyDepth2 = back.Depth - cur.Depth;
                        back.Depth2 = totalDepth - cur.Depth;

                        // Walks the previous step's components from last to first. Each
                        // non-cylindrical one overwrites Depth2 with totalDepth minus its depth.
                        // The first cylindrical one sets Height2 to |back.Depth| minus cur.Depth
                        // and stops the walk. If there is no cylindrical component, Height2 is
                        // left as it was.
                        for (int j = 0; j < cur.Components.Length; j++)
                        {
                            UpHoleComponent component = cur.Components[cur.Components.Length - j - 1];
                            if (component.Type == UpHoleComponent.Types.Cylindrical)
                            {
                                back.Height2 = Math.Abs(back.Depth) - cur.Depth;
                                break;
                            }
                            else
                            {
                                back.Depth2 = totalDepth - Math.Abs(component.Depth);
                            }
                        }
                        // depth_temp takes the depth of the back step's last cylindrical
                        // component, or else stays back.Depth so that the added term is zero. For
                        // example, a Height2 of 8 with a cylinder depth of -18 and back.Depth 20
                        // becomes 8 + 18 - 20 = 6.
                        double depth_temp = back.Depth;
                        for (int j = 0; j < back.Components.Length; j++)
                        {
                            UpHoleComponent component = back.Components[back.Components.Length - j - 1];
                            if (component.Type == UpHoleComponent.Types.Cylindrical)
                            {
                                depth_temp = component.Depth;
                                break;
                            }
                        }
                        back.Height2 += Math.Abs(depth_temp) - Math.Abs(back.Depth);
                    }
                }
                return true;
            }
            internal Body Body { get; }
            internal Component OwningComponent { get; }
            internal Part OwningPart { get; }
            /// <summary>
            /// The manager uses this to drop bodies without holes.
            /// </summary>
            internal int Count => _theHoles.Count;
            /// <summary>
            /// Returns a copy, so callers cannot change the list.
            /// </summary>
            internal BodyHole[] Holes => _theHoles.ToArray();
            internal string Icon => "hole_geom";
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
            public IEnumerator<BodyHole> GetEnumerator()
            {
                foreach (var feature in _theHoles)
                {
                    yield return feature;
                }
            }
            /// <summary>
            /// Uses the body name, or the journal identifier when the name is blank, prefixed with
            /// the component's display name for occurrences.
            /// </summary>
            public override string ToString()
            {
                string name = Body.Name;
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = Body.JournalIdentifier;
                }
                if (OwningComponent != null)
                {
                    name = $"{OwningComponent.DisplayName} {name}";
                }
                return name;
            }
        }
        /// <summary>
        /// One recognized hole, with its assembly-space placement, a label for display, and the
        /// standards assigned by the manager.
        /// </summary>
        internal class BodyHole : IComparable
        {
            /// <summary>
            /// Two separate try blocks: a failure in the first leaves the later geometry properties
            /// at their defaults. If it fails before ProgressHole is set, the read of ProgressHole
            /// in the second block throws and is caught there, so the hole keeps its default Icon
            /// and Text.
            /// </summary>
            internal BodyHole(int id, UpDetailDefine detailDefine, Body body, Part owningPart, Component owningComponent, CSys transform, ref List<HoleInstructionTypeCache> caches)
            {
                try
                {
                    ID = id;
                    ProgressHole = new ProgressHole(detailDefine);

                    IsPerforated = detailDefine.IsPerforated;
                    Body = body;
                    OwningPart = owningPart;
                    OwningComponent = owningComponent;

                    // Faces are mapped to their occurrences in the component. Results that are not
                    // a Face are dropped by OfType, so Faces can be shorter than
                    // detailDefine.Faces. The hole frame is carried from the prototype into the
                    // component's placement.
                    if (owningComponent != null && transform != null)
                    {
                        Faces = detailDefine.Faces.Select(obj => owningComponent.FindOccurrence(obj))
                            .OfType<Face>().ToArray();

                        CSys cSys = detailDefine.Hole.Position.Transform(new CSys(), transform);

                        Position = cSys.Origin;
                        Orientation = cSys.Orientation;
                    }
                    else
                    {
                        // Without a component, the recognized faces and frame are already in the
                        // body's own space.
                        Faces = detailDefine.Faces;
                        Position = detailDefine.Hole.Position.Origin;
                        Orientation = detailDefine.Hole.Position.Orientation;
                    }
                }
                catch (Exception ee)
                {
                    UpGlobal.WriteInformationWindow(UFTextEx.TranslateString2("There is a problem with a hole, please check it!"));
                    ee.Data.Clear();
                }
                try
                {
                    // Pockets get depth in the label while through holes do not; the counterbore
                    // size is read from the first step.
                    UpFeatureHole upFeatureHole = ProgressHole.DetailDefine.FeatureHole;
                    // A hole without a feature keeps the default icon and label.
                    if (upFeatureHole == null)
                    {
                        return;
                    }
                    // Label examples: a single-step pocket with diameter 5 and total depth 12
                    // gives "D5.00 * 12.00", and a single-step non-pocket hole with diameter 6.6
                    // gives "D6.60".
                    bool isOnlyOneStep = upFeatureHole.HoleSteps.Length == 1;
                    if (upFeatureHole.IsPocket)
                    {
                        if (isOnlyOneStep)
                        {
                            Icon = "hole_simple";
                            Text = string.Format("D{0:0.00} * {1:0.00}",
                                upFeatureHole.Diameter,
                                upFeatureHole.TotalDepth
                                );
                        }
                        else
                        {
                            Icon = "hole_counterbored";
                            Text = string.Format("D{0:0.00} * {1:0.00} 沉{2:0.00}*{3:0.00}",
                                upFeatureHole.Diameter,
                                upFeatureHole.TotalDepth,
                                upFeatureHole.HoleSteps[0].Diameter,
                                upFeatureHole.HoleSteps[0].Depth
                                );
                        }
                    }
                    else if (isOnlyOneStep)
                    {
                        Icon = "hole_screw_clearance_simple";
                        Text = string.Format("D{0:0.00}",
                            upFeatureHole.Diameter
                            );
                    }
                    else
                    {
                        Icon = "hole_screw_clearance_counterbored";
                        Text = string.Format("D{0:0.00} 沉{1:0.00}*{2:0.00}",
                            upFeatureHole.Diameter,
                            upFeatureHole.HoleSteps[0].Diameter,
                            upFeatureHole.HoleSteps[0].Depth
                            );
                    }
                }
                catch (Exception ee)
                {
                    UpGlobal.WriteInformationWindow(UFTextEx.TranslateString2("There is a problem with a hole, please check it!"));
                    ee.Data.Clear();
                }
            }

            /// <summary>
            /// Applies a default format when none is given: F2 for double, so 3.14159 gives "3.14",
            /// and D for int. Other types use ToString, which throws on a null obj.
            /// </summary>
            private string FormatString(object obj, string format)
            {
                if (obj is double d)
                {
                    return d.ToString(string.IsNullOrEmpty(format) ? "F2" : format);
                }
                if (obj is int n)
                {
                    return n.ToString(string.IsNullOrEmpty(format) ? "D" : format);
                }
                if (obj is bool b)
                {
                    return b.ToString();
                }
                if (obj is string s)
                {
                    return s;
                }
                return obj.ToString();
            }

            internal int ID { get; }
            internal bool IsPerforated { get; }
            internal ProgressHole ProgressHole { get; }
            internal Component OwningComponent { get; }
            internal Part OwningPart { get; }
            internal Body Body { get; }
            internal Face[] Faces { get; }
            internal Point3 Position { get; }
            internal Matrix3 Orientation { get; }
            /// <summary>
            /// These defaults remain when the label block returns early or fails.
            /// </summary>
            internal string Icon { get; private set; } = "blank";
            internal string Text { get; private set; } = "Unkown";
            internal ScrewClearanceHole ScrewClearanceStandard { get; set; }
            internal ThreadedHole ThreadedStandard { get; set; }
            internal bool IsDowel { get; set; }
            internal bool IsMatch { get; set; }

            /// <summary>
            /// A hole never matches one on its own body, and both hole axes must compare equal as
            /// Axis3 values. Facing holes match when their origins coincide within 0.01, or when
            /// both are through holes and the origins are as far apart as their depths summed.
            /// Holes pointing the same way need the rear hole to be a through hole whose depth
            /// equals the gap.
            /// </summary>
            internal bool MatchTo(BodyHole other)
            {
                if (Body.Equals(other.Body))
                {
                    return false;
                }
                Axis3 axis = new Axis3(Position, Orientation.ZAxis);
                Axis3 otherAxis = new Axis3(other.Position, other.Orientation.ZAxis);
                if (!Equals(axis, otherAxis))
                {
                    return false;
                }
                UpFeatureHole feature = ProgressHole.DetailDefine.FeatureHole;
                UpFeatureHole otherFeature = other.ProgressHole.DetailDefine.FeatureHole;
                bool isOpposite = axis.Axis.IsNegated(otherAxis.Axis);
                Vector3 offset = axis.Position - otherAxis.Position;
                double distance = offset.Magnitude;
                if (isOpposite)
                {
                    if (distance < 0.01)
                    {
                        return true;
                    }
                    if (!feature.IsPocket && !otherFeature.IsPocket)
                    {
                        return Math.Abs(distance - (feature.TotalDepth + otherFeature.TotalDepth)) < 0.01;
                    }
                }
                else
                {
                    // offset runs from the other origin to this one. If it points against this
                    // axis, the other hole lies ahead along the axis and must span the gap. For
                    // example, this hole at z=0 and the other at z=10, both along +Z, match when
                    // the other is a through hole with TotalDepth 10.
                    if (offset.IsNegated(axis.Axis))
                    {
                        return !otherFeature.IsPocket && Math.Abs(distance - otherFeature.TotalDepth) < 0.01;
                    }
                    return !feature.IsPocket && Math.Abs(distance - feature.TotalDepth) < 0.01;
                }
                // Reached only for facing holes that are apart and where at least one is a pocket.
                return false;
            }

            public override string ToString()
            {
                return Text;
            }

            /// <summary>
            /// Delegates to the feature comparison. Holes without a feature sort before those with
            /// one and compare equal to each other, and an obj that is not a BodyHole is compared
            /// as a null target.
            /// </summary>
            public int CompareTo(object obj)
            {
                UpFeatureHole @this = ProgressHole.DetailDefine?.FeatureHole;
                UpFeatureHole target = (obj as BodyHole)?.ProgressHole.DetailDefine?.FeatureHole;
                if (@this == null)
                {
                    if (target != null) return -1;
                    return 0;
                }
                return @this.CompareTo(target);
            }

            /// <summary>
            /// Finds, on the body's bounding box in a frame whose Z is recVector, the largest
            /// planar faces lying on the bottom and top planes. Each scale is that face's box
            /// footprint divided by the body's footprint. For example, a 100x50 box with an 80x50
            /// top face gives a ToopFaceScale of 0.8.
            /// </summary>
            internal class HoleInstructionTypeCache
            {
                internal HoleInstructionTypeCache(Body body, Vector3 recVector)
                {
                    Point3 origin = new Point3(new double[3]);
                    Matrix3 matrix = Matrix3.UF_MTX3_initialize_z(recVector);
                    Box = new BoundingBox(new[] { body }, new CSys(origin, matrix));
                    Face[] faces = body.GetFaces().Where(obj => obj.SolidFaceType == Face.FaceType.Planar).ToArray();
                    double toopFaceScale = 0;
                    double bottomFaceScale = 0;
                    Face toopface = default;
                    Face bottomface = default;
                    double zTolerance = 0.001;
                    Point3 spt = Box.AskMinCorner();
                    Point3 ept = Box.AskMaxCorner();
                    foreach (Face face in faces)
                    {
                        FaceProps props = face.AskFaceProps2();
                        // Only faces whose normal is parallel to the direction are candidates for
                        // the top and bottom planes.
                        if (props.UnitFaceNormal.IsParallel(recVector))
                        {
                            double bottomDistance = props.Point.DistanceToPlane(spt, recVector);
                            double topDistance = props.Point.DistanceToPlane(ept, recVector);
                            // A face counts as bottom or top when its point lies within zTolerance
                            // of the min or max corner's plane. Only a flat box lets one face be
                            // both.
                            if (Math.Abs(bottomDistance) < zTolerance)
                            {
                                BoundingBox Box1 = new BoundingBox(new[] { face }, new CSys(origin, matrix));
                                // Footprint size is the face's bounding box length times width in
                                // the same frame, and a strictly larger value is needed to replace
                                // the current pick.
                                double areaScale1 = Box1.Length * Box1.Width;
                                if (areaScale1 > bottomFaceScale)
                                {
                                    bottomFaceScale = areaScale1;
                                    bottomface = face;
                                }
                            }
                            if (Math.Abs(topDistance) < zTolerance)
                            {
                                BoundingBox Box2 = new BoundingBox(new[] { face }, new CSys(origin, matrix));
                                double areaScale2 = Box2.Length * Box2.Width;
                                if (areaScale2 > toopFaceScale)
                                {
                                    toopFaceScale = areaScale2;
                                    toopface = face;
                                }
                                continue;
                            }
                        }
                    }
                    ToopFace = toopface;
                    // The scale is 0 when no face was found on that plane.
                    ToopFaceScale = toopface == null ? 0 : toopFaceScale / (Box.Length * Box.Width);
                    BottomFace = bottomface;
                    BottomFaceScale = bottomface == null ? 0 : bottomFaceScale / (Box.Length * Box.Width);
                    Entity = body;
                }
                internal BoundingBox Box { get; }
                internal Body Entity { get; }
                internal Vector3 Vector3 => Box.Orientation.ZAxis;
                internal Face ToopFace { get; }
                internal double ToopFaceScale { get; }
                internal Face BottomFace { get; }
                internal double BottomFaceScale { get; }
            }
        }
        /// <summary>
        /// Pairs a recognized detail define with fields that callers fill in after recognition.
        /// </summary>
        internal class ProgressHole
        {
            internal ProgressHole(UpDetailDefine detailDefine)
            {
                DetailDefine = detailDefine;
            }
            /// <summary>
            /// NC加工
            /// </summary>
            internal string MachiningInstruction { get; set; }
            /// <summary>
            /// 报板字母
            /// </summary>
            internal string Letter { get; set; }
            /// <summary>
            /// 接头ID
            /// </summary>
            internal int ID { get; set; }
            internal UpDetailDefine DetailDefine;
        }

        /// <summary>
        /// 孔联系类型
        /// </summary>
        internal enum HoleLinked
        {
            ScrewClearanceCounterboredBroken = 3,//沉头+间隙+断+断

            ScrewClearanceCounterbored = 4,//沉头+间隙

            ScrewClearanceCountersunkBroken = 5,//间隙+断+断

            ScrewClearanceCountersunk = 6,//间隙

            ScrewClearanceSimpleBroken = 7,//直孔+间隙+断+断

            ScrewClearanceSimple = 8,//直孔+间隙

            ScrewThreadedBroken = 9,//螺纹+断孔

            ScrewThreaded = 10,//螺纹

        }
    }
}
