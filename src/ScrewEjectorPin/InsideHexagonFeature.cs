using System;
using System.Collections.Generic;
using System.Linq;
using MyNX.Numerics;
using NXOpen;

namespace OBRELIN.BOM.ScrewEjectorPin
{
	/// <summary>
	/// A hexagon socket in a body: six planar walls round an axis, opening on a planar face, with the floor of a
	/// blind socket. A new feature is the one not found (IsSuccess false).
	/// </summary>
	internal class InsideHexagonFeature
	{
		internal bool IsSuccess { get; private set; }

		/// <summary>
		/// A blind socket, which has a floor.
		/// </summary>
		internal bool IsInside { get { return this.BottomFace != null; } }

		internal Face BottomFace { get; private set; }

		internal Face[] WallFaceFace { get; private set; } = new Face[0];

		/// <summary>
		/// The socket's axis, pointing out of its opening.
		/// </summary>
		internal Vector3 Axis { get; private set; }

		/// <summary>
		/// The centre of the hexagon in the face the socket opens on.
		/// </summary>
		internal Point3 Center { get; private set; }

		/// <summary>
		/// The body's first hexagon socket: six planar walls, each meeting the next along a concave edge with its
		/// normal turned by 60°, opposite walls the same distance apart (across flats) to <paramref name="decimals"/>
		/// decimals, opening on a planar face across the axis.
		/// </summary>
		internal static InsideHexagonFeature Find(Body body, int decimals)
		{
			var planes = body.GetFaces().Where(obj => obj.SolidFaceType == Face.FaceType.Planar).ToDictionary(obj => obj, obj => FaceEx.AskFaceProps2(obj));
			Func<Face, Face, bool> concave = (a, b) => a.AskSharedEdges(b).Any(obj => obj.AskConvexity(0.5) == EdgeConvexity.Concave);
			foreach (var first in planes.Keys)
			{
				var walls = new List<Face> { first };
				bool closed = false;
				while (walls.Count <= 6)
				{
					var last = walls[walls.Count - 1];
					var previous = walls.Count > 1 ? walls[walls.Count - 2] : null;
					var next = last.AskAdjacFaces().FirstOrDefault(obj => obj != previous && planes.ContainsKey(obj) && concave(last, obj)
						&& Math.Abs(planes[last].UnitFaceNormal.Dot(planes[obj].UnitFaceNormal) - 0.5) < 1e-6);
					if (next == null || walls.Contains(next))
					{
						closed = next == first && walls.Count == 6;
						break;
					}
					walls.Add(next);
				}
				if (!closed)
					continue;

				var normals = walls.Select(obj => planes[obj].UnitFaceNormal).ToArray();
				var axis = normals[0].Cross(normals[1]).Unitize();
				var flats = Enumerable.Range(0, 3).Select(k => Math.Round((planes[walls[k + 3]].Point - planes[walls[k]].Point).Dot(normals[k]), decimals)).ToArray();
				if (normals.Any(obj => Math.Abs(obj.Dot(axis)) > 1e-6) || flats.Any(obj => obj <= 0 || obj != flats[0]))
					continue;

				// The floor meets the walls along concave edges, the face the socket opens on along convex ones.
				var across = walls.SelectMany(obj => obj.AskAdjacFaces()).Distinct().Where(obj => planes.ContainsKey(obj) && planes[obj].UnitFaceNormal.IsParallel(axis)).ToArray();
				var entry = across.FirstOrDefault(obj => !walls.Any(wall => concave(wall, obj)));
				if (entry == null)
					continue;
				var onAxis = walls.Select((obj, k) => planes[obj].Point + normals[k] * (flats[0] / 2)).ToArray();
				var middle = new Point3(onAxis.Average(obj => obj.X), onAxis.Average(obj => obj.Y), onAxis.Average(obj => obj.Z));
				var feature = new InsideHexagonFeature { IsSuccess = true, WallFaceFace = walls.ToArray() };
				feature.Axis = planes[entry].UnitFaceNormal;
				feature.BottomFace = across.FirstOrDefault(obj => walls.All(wall => concave(wall, obj)));
				feature.Center = middle + feature.Axis * planes[entry].Point.AskDistance(middle, feature.Axis);
				return feature;
			}
			return new InsideHexagonFeature();
		}
	}

	internal static class InsideHexagonFeatureEx
	{
		internal static InsideHexagonFeature FindInsideHexagon(this Body body, int decimals)
		{
			return InsideHexagonFeature.Find(body, decimals);
		}
	}
}
