/*
 * Builds whole-model meshes from volumes with three independent helpers, each returning false with
 * a short reason in log when a step fails. GetExternalSkin concatenates the volumes' input meshes,
 * checks that they conform, unions them and requires exactly one piece. GetAutoNonTerrainSurface
 * keeps the non-terrain triangles of a skin, cleans them into a new mesh and can trim that mesh
 * against exclusion volumes. GetConformalMergedDisjointShell wraps the merged disjoint pieces in a
 * Shell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BlockEngineGeometry;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using CM2Util;
using static CM2Util.Misc;
using RFC;
using EntityOperators;
using Boolean = CM2Util.Boolean;

namespace BlockGenerator
{
	public static class VolumeHelper
	{
		public static bool GetExternalSkin(IEnumerable<VolumeGeometryObject> externalVolumes, out Mesh skin, out string log)
		{
			log = null;
			skin = null;
			// An empty sequence fails the same way as null.
			if (externalVolumes == null || !externalVolumes.Any())
			{
				log = "Null input volumes";
				return false;
			}
			// Conformity is checked on all volumes' triangles together, so touching volumes must
			// already share vertices before the union.
			Concat(externalVolumes.Select(ign => ign?.Sub?.Mesh?.Input), out List<IndexTriangle> external_ts, out List<Point3D> external_vs);
			if(!Geometer.CheckConformity(external_ts, external_vs, out _))
			{
				log = "Non-conformal input volumes";
				return false;
			}
			// Only meshes with both Ts and Vs are unioned; two separate volumes give two pieces
			// and fail below.
			var outer = Boolean.Conformal.Union(externalVolumes.Select(ign => ign?.Sub?.Mesh).Where(cm => cm?.Ts != null && cm?.Vs != null).Select(cm => cm.Input), false);
			if (outer == null)
			{
				log = "Null conformal unioned pieces";
				return false;
			}
			if(outer.Count != 1)
			{
				log = "More than 1 conformal unioned pieces";
				return false;
			}
			skin = outer.First();
			// Normals are corrected in place on the skin with the coarse 0.001 tolerance.
			if (!MeshUtility.FixNormal(skin, SurfaceCheck.EPS_INTERSECTION_BIG))
			{
				log = "Could not fix normals of skin";
				return false;
			}
			return skin != null;
		}

		public static bool GetAutoNonTerrainSurface(Mesh externalSkin, out Mesh nonTerrainSurface, out string log, List<Mesh> exclusionVolumes = null, double angleTol = 0.1)
		{
			log = null;
			nonTerrainSurface = null;
			if(externalSkin is null)
			{
				log = "Null input skin";
				return false;
			}
			if(!Filter.FilterOutUnusedVertices(externalSkin.Triangles, externalSkin.Vertices, out List< IndexTriangle> ts, out List<Point3D> vs))
			{
				log = "Could not filter out unused vertices of input skin";
				return false;
			}
			if(!new NonTerrainFinder(ts, vs, angleTol).GetTriangleIndices(out var non_terrain_indices))
			{
				log = "Could not get triangle indices of non terrain surface";
				return false;
			}
			ts = externalSkin.Triangles.SubSet(non_terrain_indices);
			vs = null;
			EntityOperators.Map.KeyedHashset<int, int> map_v0_v1_old_to_new = null;
			// Vertices are cloned so the cleanup cannot move the caller's skin points.
			if(!Repair.BasicCleanUp(ts, ref ts, externalSkin.Vertices.Select(pt => pt.Clone() as Point3D).ToArray(), ref vs, null, ref map_v0_v1_old_to_new, null, true, true, true))
			{
				log = "Could not do basic cleanup on input skin vertices with a subset of non terrain triangles";
				return false;
			}

			nonTerrainSurface = new Mesh(vs, ts);

			if(exclusionVolumes != null && exclusionVolumes.Any())
			{
				// Each exclusion volume gets its own colour index, 0 to Count-1.
				var colrs = new HashSet<int>(exclusionVolumes.Count);
				for (int i = 0; i < exclusionVolumes.Count; i++)
				{
					colrs.Add(i);
				}
				var shell = new Shell { Meshes = exclusionVolumes, Colrs = colrs };
				List<Mesh> meshes = new List<Mesh>();
				meshes.AddRange(exclusionVolumes);
				// The surface is appended last, so its key in map_ns_to_nk is
				// exclusionVolumes.Count; with 2 exclusion volumes, it is key 2.
				meshes.Add(nonTerrainSurface);
				Concat(meshes, out var ns_to_ms, out var vs_to_ms, out var map_vs_km0_to_ms, 0, 0);
				if(!VolumeSkin.MergeAndTrim(shell, ns_to_ms, out var ns, vs_to_ms, out vs, map_vs_km0_to_ms, out var map_ns_to_nk, new IntersectSettings(), false, null))
				{
					log = "Could not merge and trim non terrain surface";
					return false;
				}
				// No entry means trimming removed the whole surface; this still returns true but
				// with a null surface, so callers must check for null.
				if (!map_ns_to_nk.TryGetValue(exclusionVolumes.Count, out var trimmed_non_terrain_inds))
				{
					nonTerrainSurface = null;
					return true;
				}
				if(!Filter.FilterOutUnusedVertices(ns.SubSet(trimmed_non_terrain_inds), vs, out var ts_other, out var vs_other))
				{
					log = "Could not filter out unused vertices of trimmed non terrain surface";
					return false;
				}
				nonTerrainSurface = new Mesh(vs_other, ts_other);
			}
			return true;
		}

		public static bool GetConformalMergedDisjointShell(IEnumerable<Mesh> vols, out Shell disjointShell, out string log)
		{
			log = null;
			disjointShell = null;
			if(vols is null || !vols.Any())
			{
				log = "No volumes";
				return false;
			}
			var disjoints = Boolean.Conformal.Merge(vols, true);
			if(disjoints is null || !disjoints.Any())
			{
				log = "Could not conformal merge volumes";
				return false;
			}
			// Unlike the exclusion shell above, Colrs is left unset here.
			disjointShell = new Shell { Meshes = disjoints };
			return true;
		}
	}
}
