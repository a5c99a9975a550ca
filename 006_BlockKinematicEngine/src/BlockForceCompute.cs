/*
 * Sums the force vectors acting on one block, using the loads, water, bolts and supports held by a
 * shared ExternalForceCompute. ComputeActiveForces adds weight, joint water, ponded water,
 * known-direction seismic, tractions, active support pressure and shotcrete weight.
 * ComputePassiveForces adds shotcrete shear, passive bolts and passive support pressure. The two
 * water steps fill one BlockWaterPressureContour builder, which is built and stored in
 * WaterPressureResults; both bolt paths replace this block's entry in blockBoltResults. The
 * sliding-direction seismic force and the active bolt force are separate public calls that need a
 * SlidingInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSharpFunctionalExtensions;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using KinematicEngine;
using KinematicEngine.Data;
using KinematicEngine.ExternalForces;
using KinematicEngine.ExternalForces.Supports;

namespace BlockKinematicEngine
{
	/// <summary>
	/// Similar to BlockForceModelCompute2D, this computes the active and passive forces on a block.It will encapsulate more methods as we
	/// develop a common API for 2D/3D.
	/// </summary>
	public class BlockForceCompute
	{
		/// <summary>
		/// Set only in the constructor, by unit system. Both bounds go, with the fixed fraction,
		/// into the bolt intersection tolerance used by the active and passive bolt paths.
		/// </summary>
		private readonly double BOLT_INTERSECTION_MIN_EPS;
		private readonly double BOLT_INTERSECTION_MAX_EPS;
		/// <summary>
		/// Used as the fraction in both tolerance objects, and also as the metric minimum bound.
		/// </summary>
		private const double BOLT_INTERSECTION_EPS_FRACTION = 0.01;

		/// <summary>
		/// Identifies this block to the bolt helper and keys the water pressure contour builder.
		/// </summary>
		private string _blockID;
		private ExternalForceCompute _externalForceCompute;
		/// <summary>
		/// May be null; the ponded water step checks for null before using it.
		/// </summary>
		private HashSet<string> _excludePondedWaterFreeFaceIDs;
		/// <summary>
		/// Passed unchanged to the bolt helper for both active and passive bolts.
		/// </summary>
		private HashSet<string> _excludeBoltIntersectFreeFaceIDs;

		#region Constructor
		/// <summary>
		/// Keeps references to the given hash sets and force context rather than copies, so later
		/// changes the caller makes to them are seen here.
		/// </summary>
		public BlockForceCompute(string blockID
			                    ,ExternalForceCompute externalForceCompute
			                    ,HashSet<string> excludePondedWaterFreeFaceIDs
			                    ,HashSet<string> excludeBoltIntersectFreeFaceIDs
			                    ,bool isMetric)
		{
			_blockID = blockID;
			_externalForceCompute = externalForceCompute;
			_excludePondedWaterFreeFaceIDs = excludePondedWaterFreeFaceIDs;
			_excludeBoltIntersectFreeFaceIDs = excludeBoltIntersectFreeFaceIDs;
			if(isMetric)
			{
				// Metric bounds: a minimum of 0.01 and a maximum of 0.1.
				this.BOLT_INTERSECTION_MIN_EPS = BOLT_INTERSECTION_EPS_FRACTION;
				this.BOLT_INTERSECTION_MAX_EPS = 0.1;
			}
			else
			{
				// Imperial bounds are the metric ones scaled by the same factor: 0.01 × 3.28084 =
				// 0.0328084 for the minimum, and 0.1 × 3.28084 ≈ 0.328 for the maximum.
				this.BOLT_INTERSECTION_MIN_EPS = 0.0328084;
				
				this.BOLT_INTERSECTION_MAX_EPS = 0.1 * 3.28084;
			}
		}
		#endregion Constructor

		#region Public Computations
		/// <summary>
		/// Computes the seismic force vector along the sliding direction.
		/// </summary>
		public Vector3D ComputeSeismicForceVectorAlongSlidingDirection(double weight,SlidingInfo slidingInfo)
		{
			// Only direction-unknown seismic loads are resolved along the sliding direction here.
			// Direction-known loads are summed through ComputeSeismicForceVector inside
			// ComputeActiveForces instead.
			if(_externalForceCompute.SeismicLoad is ISeismicLoadDirectionUnknown seismicLoad)
			{
				return BlockForceComputeHelper.ComputeSeismicForceVectorAlongSlidingDirection(weight
				                                                                             ,slidingInfo
				                                                                             ,seismicLoad
				                                                                             ,_externalForceCompute.DesignStandards);
			}
			return new Vector3D(0.0,0.0,0.0);
		}

		/// <summary>
		/// Computes the bolt force vector.
		/// </summary>
		public Vector3D ComputeActiveBoltForceVector(SlidingInfo slidingInfo
		                                            ,BlockSurface3D blockSurface)
		{
			// A fresh tolerance object is built on each call from the unit-dependent bounds.
			var tolerances = new BlockForceComputeHelper.FractionalBoltLengthIntersectionTolerance (
				                 BOLT_INTERSECTION_EPS_FRACTION
				                ,BOLT_INTERSECTION_MIN_EPS
				                ,BOLT_INTERSECTION_MAX_EPS);
										        
			// Keeps only the active bolts. The passive path filters the same BoltComputes list
			// with GetPassiveBoltComputes.
			var boltComputes = BlockForceComputeHelper.GetActiveBoltComputes(_externalForceCompute.BoltComputes);
			Maybe<BlockBoltResults> blkResults = BlockForceComputeHelper.ComputeBlockBoltInteraction (_blockID
			                                                                                         ,slidingInfo
			                                                                                         ,blockSurface
			                                                                                         ,_externalForceCompute.DesignStandards
			                                                                                         ,_excludeBoltIntersectFreeFaceIDs
			                                                                                         ,tolerances
			                                                                                         ,boltComputes);
			// When the helper yields no result, the bolt force is zero and blockBoltResults is
			// left unchanged.
			var forceVector = blkResults.Map (b => b.totalBoltForce).GetValueOrDefault (new Vector3D(0.0,0.0,0.0)); 
			blkResults.Execute (x =>
			                        {
				                        // Remove then Add replaces any earlier entry equal to this
				                        // result, so repeated calls for the same block leave one
				                        // current entry in blockBoltResults instead of piling up
				                        // duplicates.
				                        _externalForceCompute.blockBoltResults.Remove(x);
				                        _externalForceCompute.blockBoltResults.Add(x);
			});
			return forceVector;										   
		}

		/// <summary>
		/// Computes the active forces.
		/// </summary>
		public Vector3D ComputeActiveForces(double weight
		                                   ,IEnumerable<KinematicsJoint<IJointShearStrength>> joints
		                                   ,KeyedList<string, BlockFace> freeFaceID2MaterialMeshes
		                                   ,BlockSurface3D blockSurface
		                                   ,Dictionary<string, GroundwaterMaterialProperty> materialPropertyID2MaterialProperties)
		{
			// The order matters for the water data. Both water steps must add their faces to the
			// builder before Build is called. Weight comes first only by convention, because
			// vector addition does not depend on order.
			var result = new Vector3D(0.0,0.0,0.0);
			result += ComputeWeightVector(weight: weight);
			// A new builder on each call means each call stores a fresh contour set for this
			// block's joints and free faces.
			var waterBlockBuilder = new BlockWaterPressureContour.Builder(_blockID);
			result += ComputeJointWaterForceVector(joints,materialPropertyID2MaterialProperties,waterBlockBuilder);
			result += ComputePondedWaterForceVector(freeFaceID2MaterialMeshes,waterBlockBuilder);
			var blockPressure = waterBlockBuilder.Build();
			// Stores the result on every call, so repeated calls each add data for this block.
			_externalForceCompute.WaterPressureResults.AddFaceWaterPressureData(blockPressure);
			result += ComputeSeismicForceVector(weight);
			result += ComputeTractionForceVector(freeFaceID2MaterialMeshes, blockSurface);
			result += ComputeActiveSupportPressureForceVector(freeFaceID2MaterialMeshes);
			result += ComputeShotcreteWeightVector(freeFaceID2MaterialMeshes);
			return result;
		}

		/// <summary>
		/// Computes the weight vector of the block
		/// </summary>
		protected Vector3D ComputeWeightVector(double weight)
		{
			// Scales the gravity direction by the weight. For example, a weight of 100 with a
			// direction of (0,0,-1) gives (0,0,-100).
			return weight * _externalForceCompute.GravityDirection;
		}

		/// <summary>
		/// Computes the water force normal to each joint surface
		/// </summary>
		protected Vector3D ComputeJointWaterForceVector (IEnumerable<KinematicsJoint<IJointShearStrength>> joints
		                                                ,Dictionary<string, GroundwaterMaterialProperty> materialPropertyID2MaterialProperties
		                                                ,BlockWaterPressureContour.Builder waterBlockBuilder)
		{
			var result = new Vector3D(0.0,0.0,0.0);
			foreach(KinematicsJoint<IJointShearStrength> joint in joints)
			{
				Vector3D jointForceVector = ComputeWaterForceOnJoint(joint: joint,materialPropertyID2MaterialProperties,waterBlockBuilder);
				// The joint receives only the magnitude of its water force, not its direction. For
				// a user-provided normal force this is 0.
				joint.RecordWaterPressureResults(jointForceVector.Length);
				result += jointForceVector;
			}
			return result;
		}

		/// <summary>
		///Computes the water force vector on all ponded water surfaces
		/// </summary>
		protected Vector3D ComputePondedWaterForceVector (KeyedList<string, BlockFace> daylightFaceID2MaterialMeshes
		                                                 ,BlockWaterPressureContour.Builder waterBlockBuilder)
		{
			var result = new Vector3D (0.0, 0.0, 0.0);
			// A null map adds no contours to the builder and contributes no force.
			if(daylightFaceID2MaterialMeshes == null)
			{
				return result;
			}
			// Only the first water surface flagged as a water table is used. If there is none, the
			// fallback below gives every free face a zero-pressure contour.
			WaterSurfaceCompute water = _externalForceCompute.WaterSurfaceID2Computes.Values.Where(n => n.IsWaterTable == true).FirstOrDefault();
			bool isPondedWater = false;
			if(water != null)
			{
				// create FaceWaterPressureContour for each free face mesh
				foreach(var daylightID2Meshes in daylightFaceID2MaterialMeshes)
				{
					var freeFaceID = daylightID2Meshes.Key;

					// Excluded faces are skipped entirely here, with no force and no contour.
					if(_excludePondedWaterFreeFaceIDs != null
						&& _excludePondedWaterFreeFaceIDs.Contains(freeFaceID) == true)
					{
						continue;
					}
					var fWater = new FaceWaterPressureContour (freeFaceID);
					foreach(var mesh in daylightID2Meshes.Value)
					{
						// The force from each mesh is summed, and its contour data is stored under
						// that mesh's MeshID within the face contour.
						result += water.ComputeWaterForceVector(mesh: mesh.Mesh,hu: 1.0,out var data,double.MaxValue);
						fWater.AddMeshWaterPressureData(mesh.MeshID,data);
					}
					waterBlockBuilder.AddJointPressure(fWater);
					// Becomes true once a water table exists and at least one face is not
					// excluded.
					isPondedWater = true;
				}
			}
						
			// Fallback for when there is no water table, or when every face was excluded. It then
			// adds zero-pressure contours for all faces, including the excluded ones. An empty map
			// adds nothing.
			if(isPondedWater == false)
			{
				foreach(var daylightID2Meshes in daylightFaceID2MaterialMeshes)
				{
					var fWater = new FaceWaterPressureContour (daylightID2Meshes.Key);
					foreach(var mesh in daylightID2Meshes.Value)
					{
						fWater.AddMeshWaterPressureData(mesh.MeshID,new MeshWaterPressureContourData(mesh.Mesh,pressure:0.0));
					}
					waterBlockBuilder.AddJointPressure(fWater);
				}
			}
			return result;
		}

		/// <summary>
		/// Computes the seismic half sine vector from the solution parameters
		/// </summary>
		protected Vector3D ComputeSeismicForceVector(double weight)
		{
			// Only direction-known loads apply here; any other seismic load contributes zero to
			// the active sum.
			if(_externalForceCompute.SeismicLoad is ISeismicLoadDirectionKnown seismicLoad)
			{
				return BlockForceComputeHelper.ComputeSeismicForceVector(weight,seismicLoad,_externalForceCompute.DesignStandards);
			}
			return new Vector3D(0.0,0.0,0.0);
		}

		/// <summary>
		/// Computes the traction force vector on free surface using the 
		/// user provided length of block free surface along which tractions are applied.
		/// </summary>
		protected Vector3D ComputeTractionForceVector(KeyedList<string, BlockFace> freeFaceId2MaterialMeshes,BlockSurface3D blockSurface)
		{
			// With no free-face meshes, the result is zero even for line and point loads, although
			// those use blockSurface rather than the meshes.
			if(freeFaceId2MaterialMeshes == null || freeFaceId2MaterialMeshes.Any() != true)
			{
				return new Vector3D (0.0, 0.0, 0.0);
			}
			// Adds the surface, line and point traction contributions, each factored per load by
			// DesignStandards.
			return ComputeTractionSurfaceForceVector(freeFaceId2MaterialMeshes.Values.SelectMany(l => l)
			                                                                          .Select(m => m.Mesh))
				   +ComputeTractionLineForceVector(blockSurface)
				   +ComputeTractionPointForceVector(blockSurface);
		}

		/// <summary>
		/// Computes the active support pressure force vector.
		/// </summary>
		protected Vector3D ComputeActiveSupportPressureForceVector(KeyedList<string, BlockFace> freeFaceId2MaterialMeshes)
		{
			var result = new Vector3D (0.0, 0.0, 0.0);
			if(freeFaceId2MaterialMeshes == null || freeFaceId2MaterialMeshes.Any() != true)
			{
				return result;
			}
			// Each active support pressure surface is applied to every mesh of every free face.
			// For example, 2 surfaces and 3 meshes give 6 summed vectors.
			foreach (var supportPressureSurface in _externalForceCompute.SupportPressureComputes.Where(s => s.ForceApplication == eForceApplication.Active))
			{
				foreach (var mesh in freeFaceId2MaterialMeshes.Values.SelectMany(l => l))
				{
					result += supportPressureSurface.ComputeLoadForceVector(mesh.Mesh);
				}
			}

			return result;
		}

		/// <summary>
		/// Multiplies each shotcrete compute's weight over all free-face meshes by the gravity
		/// direction, then sums the results.
		/// </summary>
		protected Vector3D ComputeShotcreteWeightVector(KeyedList<string, BlockFace> freeFaceId2MaterialMeshes)
		{
			var result = new Vector3D (0.0, 0.0, 0.0);
			if(freeFaceId2MaterialMeshes == null || freeFaceId2MaterialMeshes.Any() != true)
			{
				return result;
			}
			foreach (var shotcrete in _externalForceCompute.ShotcreteComputes)
			{
				result += shotcrete.ComputeShotcreteWeight(meshes:freeFaceId2MaterialMeshes.Values.SelectMany(l => l)
				                                                                                 .Select(m => m.Mesh))
				                   * _externalForceCompute.GravityDirection;
			}

			return result;
		}
		#endregion Public Computations

		#region Force Computations
		private Vector3D ComputeTractionSurfaceForceVector(IEnumerable<Mesh> freeFaceMeshes)
		{
			var result = new Vector3D(0.0,0.0,0.0);
			// Each traction surface is evaluated on every free-face mesh, and each mesh's vector
			// is factored with that surface's design factor before it is summed.
			foreach(var kvp in _externalForceCompute.TractionSurfaceCompute2Factors)
			{
				NonUniformTractionSurfaceCompute nonUniform = kvp.Key;
				eDesignFactor factor = kvp.Value;
				foreach(Mesh mesh in freeFaceMeshes)
				{
					Vector3D forceVectorOfTraction = nonUniform.ComputeLoadForceVector(mesh);
					result += _externalForceCompute.DesignStandards.GetFactoredVector(designFactor: factor,forceVector: forceVectorOfTraction);
				}
			}
			return result;
		}

		private Vector3D ComputeTractionLineForceVector(BlockSurface3D blockSurface)
		{
			var result = new Vector3D (0.0, 0.0, 0.0);
			// One TractionLineCompute, built from blockSurface, is reused for every line load.
			var tractionLineCompute = new TractionLineCompute (blockSurface);
			foreach (var kvp in _externalForceCompute.LineLoad2Factors)
			{
				var lineLoad = kvp.Key;
				var factor = kvp.Value;
				var forceVector = tractionLineCompute.ComputeLineLoadForceVector (lineLoad.Locations, lineLoad.Tractions);
				result += _externalForceCompute.DesignStandards.GetFactoredVector(factor, forceVector);
			}
			return result;
		}

		private Vector3D ComputeTractionPointForceVector(BlockSurface3D blockSurface)
		{
			var result = new Vector3D (0.0, 0.0, 0.0);
			// One TractionPointCompute, built from blockSurface, is reused for every point load.
			var tractionPointCompute = new TractionPointCompute (blockSurface);
			foreach (var kvp in _externalForceCompute.PointLoad2Factors)
			{
				var pointLoad = kvp.Key;
				var factor = kvp.Value;
				Vector3D forceVector = tractionPointCompute.ComputePointLoadForceVector(pointLoad.Location,pointLoad.Traction);
				result += _externalForceCompute.DesignStandards.GetFactoredVector(factor, forceVector);
			}
			return result;
		}

		private Vector3D ComputeWaterForceOnJoint(KinematicsJoint<IJointShearStrength> joint
		                                         ,Dictionary<string, GroundwaterMaterialProperty>materialPropertyID2MaterialProperties
		                                         ,in BlockWaterPressureContour.Builder blockPressureBuilder)
		{
			// Collects one contour per joint, keyed by JointID, with one entry for each joint face
			// mesh.
			var ret = new FaceWaterPressureContour (joint.JointID);
			Vector3D forceVector = new Vector3D (0.0, 0.0, 0.0);
			foreach (var materialMesh in joint.JointFaceMeshes)
			{
				MeshWaterPressureContourData data = null;
				var mesh = materialMesh.Mesh;
				// Normals are computed on demand, which updates the mesh object owned by the
				// joint.
				if (mesh.Normals == null)
				{
					mesh.UpdateNormals();
				}
				JointWaterPressure waterPressureProperty = joint.WaterPressureJointProperty;
				switch(waterPressureProperty.WaterPressureMethod)
				{
					// Records a zero-pressure contour and adds no force here.
					case eWaterPressureMethod.UserProvidedNormalForce:
						data = new MeshWaterPressureContourData (mesh,pressure:0.0);
						break;

					case eWaterPressureMethod.ConstantWaterPressureNormalForce:
						// The same constant pressure is used both for the contour and for the
						// normal force on the mesh.
						data = new MeshWaterPressureContourData(mesh,pressure:waterPressureProperty.ConstantWaterPressure);
						forceVector += ConstantPressureCompute.ComputeConstantPressureNormalForceVector(waterPressureProperty.ConstantWaterPressure,mesh);
						break;

					case eWaterPressureMethod.GroundwaterSurface:
						{
							WaterSurfaceCompute waterSurface;
							// When the water surface ID is not found, no force is added and data
							// stays null.
							if (_externalForceCompute.WaterSurfaceID2Computes.TryGetValue (waterPressureProperty.WaterSurfaceID, out waterSurface))
							{
								forceVector += waterSurface.ComputeWaterForceVector (mesh, waterPressureProperty.Hu, out data);
							}
						}
						break;

					case eWaterPressureMethod.WaterPressureGrid:
						{
							WaterPressureGridCompute gridCompute;
							// When the grid ID is not found, no force is added and data stays
							// null.
							if(_externalForceCompute.WaterGridID2Computes.TryGetValue(waterPressureProperty.WaterGridID,out gridCompute))
							{
								forceVector += gridCompute.ComputeWaterForceVector(mesh, out data);
							}
						}
						break;
                    case eWaterPressureMethod.MaterialDependent:
                        // Resolves the method from the mesh's material. See
                        // ComputeMaterialDependentWaterForceVector.
                        forceVector += ComputeMaterialDependentWaterForceVector(materialPropertyID2MaterialProperties
                                                                                                  ,materialMesh
                                                                                                  ,out data);
                        break;
                }
				// An entry is added for every mesh, whatever its pressure method, with data left
				// null by any lookup that failed.
				ret.AddMeshWaterPressureData(materialMesh.MeshID,data);
			}
			// Each joint adds exactly one contour to the shared builder, even when its force is
			// zero.
			blockPressureBuilder.AddJointPressure(ret);
			return forceVector;
		}

		protected Vector3D ComputeMaterialDependentWaterForceVector (Dictionary<string,GroundwaterMaterialProperty> materialPropertyID2MaterialProperties
		                                                            ,BlockFace materialMesh
		                                                            ,out MeshWaterPressureContourData meshWaterPressureContourData)
		{
			meshWaterPressureContourData = null;
			// The dictionary indexer throws KeyNotFoundException if the mesh's MaterialID is
			// missing from the map.
			GroundwaterMaterialProperty materialProperty = materialPropertyID2MaterialProperties[materialMesh.MaterialID];
			switch(materialProperty.GroundwaterMethod)
			{
				case eGroundwaterMethod.Groundwater:
					WaterSurfaceCompute waterSurface;
					if (_externalForceCompute.WaterSurfaceID2Computes.TryGetValue (materialProperty.WaterSurfaceID, out waterSurface))
					{
						// Returns directly, using the material's Hu value with the looked-up water
						// surface.
						return waterSurface.ComputeWaterForceVector(materialMesh.Mesh,materialProperty.Hu,out meshWaterPressureContourData);
					}
					break;

				case eGroundwaterMethod.Ru:
						DepthSumVectorByMaterial depthSumVectorsByMaterial;
						// The depth-sum output from the Ru compute is received here but not used
						// by this class.
						return _externalForceCompute.WaterRuCompute.ComputeWaterForceVector(mesh: materialMesh.Mesh
						                                                        ,materialPropertyID2Materials: materialPropertyID2MaterialProperties
						                                                        ,out meshWaterPressureContourData
						                                                        ,depthSumVectorsByMaterial: out depthSumVectorsByMaterial);

				case eGroundwaterMethod.PressureGrid:
					WaterPressureGridCompute gridCompute;
					if (_externalForceCompute.WaterGridID2Computes.TryGetValue(materialProperty.WaterGridID, out gridCompute))
					{
						return gridCompute.ComputeWaterForceVector(materialMesh.Mesh,out meshWaterPressureContourData);
					}
					break;

				case eGroundwaterMethod.Dry:
					// A dry material yields a zero-pressure contour and no force.
					meshWaterPressureContourData = new MeshWaterPressureContourData (materialMesh.Mesh, pressure: 0.0);
					return new Vector3D (0.0, 0.0, 0.0);
			}
			// Reached when a Groundwater surface ID or pressure grid ID is not found, or for a method not handled
			// above; the caller then adds this zero result to its sum.
			return new Vector3D (0.0, 0.0, 0.0);
		}
		#endregion Force Computations
		// Warning: must sum entire Mesh in BlockFace.MeshID
		#region Passive
		public Vector3D ComputePassiveForces(KeyedList<string,BlockFace>freeFaceId2MaterialMeshes
		                                    ,SlidingInfo slidingInfo
		                                    ,BlockSurface3D blockSurface)
		{
			// Sums the passive contributions. These are kept apart from the active forces returned
			// by ComputeActiveForces.
			var result = new Vector3D(0.0,0.0,0.0);
			result += ComputeShotcreteShearForceVector(freeFaceId2MaterialMeshes);
			result += ComputePassiveBoltForceVector(slidingInfo,blockSurface,_externalForceCompute.BoltComputes);
			result += ComputePassiveSupportPressureForceVector(freeFaceId2MaterialMeshes);
			return result;
		}

		protected Vector3D ComputeShotcreteShearForceVector(KeyedList<string, BlockFace> freeFaceId2MaterialMeshes)
		{
			var result = new Vector3D (0.0, 0.0, 0.0);
			// A null or empty map gives no shotcrete shear.
			if(freeFaceId2MaterialMeshes == null || freeFaceId2MaterialMeshes.Any() != true)
			{
				return result;
			}
			foreach (var shotcrete in _externalForceCompute.ShotcreteComputes)
			{
				// Each shotcrete compute receives the flattened mesh list of all free faces.
				result += shotcrete.ComputeShotcreteShearForceVector(freeFaceId2MaterialMeshes.Values.SelectMany(l => l)
				                                                                                      .Select(m => m.Mesh));
			}

			return result;
		}
		/// <summary>
		/// ComputePassiveForces passes the full bolt list; only the passive bolts are kept, at the
		/// filtering step below.
		/// </summary>
		protected Vector3D ComputePassiveBoltForceVector (SlidingInfo slidingInfo
		                                                 ,BlockSurface3D blockSurface
		                                                 ,IEnumerable<BoltCompute> boltComputes)
		{
			// Uses the same unit-dependent tolerances as the active bolt path.
			var tolerances = new BlockForceComputeHelper.FractionalBoltLengthIntersectionTolerance (
				                 BOLT_INTERSECTION_EPS_FRACTION
				                ,BOLT_INTERSECTION_MIN_EPS
				                ,BOLT_INTERSECTION_MAX_EPS);
			var passiveBoltComputes = BlockForceComputeHelper.GetPassiveBoltComputes(boltComputes);
			Maybe<BlockBoltResults> blkResults = BlockForceComputeHelper.ComputeBlockBoltInteraction (_blockID
			                                                                                         ,slidingInfo
			                                                                                         ,blockSurface
			                                                                                         ,_externalForceCompute.DesignStandards
			                                                                                         ,_excludeBoltIntersectFreeFaceIDs
			                                                                                         ,tolerances
			                                                                                         ,passiveBoltComputes);
			// When the helper yields no result, the force is zero and blockBoltResults is
			// unchanged.
			var forceVector = blkResults.Map (b => b.totalBoltForce).GetValueOrDefault (new Vector3D (0.0, 0.0 ,0.0));
			blkResults.Execute (x =>
			                        {
				                        // This uses the same remove-then-add replacement as the
				                        // active bolt path, on the same shared list.
				                        _externalForceCompute.blockBoltResults.Remove(x);
				                        _externalForceCompute.blockBoltResults.Add(x);
				});
			return forceVector;
		}
		protected Vector3D ComputePassiveSupportPressureForceVector(KeyedList<string,BlockFace> freeFaceId2MaterialMeshes)
		{
			var result = new Vector3D (0.0, 0.0, 0.0);
			// A null or empty map gives no passive support force.
			if(freeFaceId2MaterialMeshes == null || freeFaceId2MaterialMeshes.Any() != true)
			{
				return result;
			}
			// The same surface-times-mesh summation as the active support path, but only for
			// surfaces marked Passive.
			foreach (var supportPressureSurface in _externalForceCompute.SupportPressureComputes.Where(s => s.ForceApplication == eForceApplication.Passive))
			{
				foreach (var mesh in freeFaceId2MaterialMeshes.Values.SelectMany(l => l))
				{
					result += supportPressureSurface.ComputeLoadForceVector(mesh.Mesh);
				}
			}

			return result;
		}
		#endregion Passive
	}
}
