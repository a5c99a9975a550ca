/*
 * Models one joint plane of a block, made of one or more material face meshes, for the water
 * pressure, support pressure, shear strength and normal force computations of the kinematic
 * engine. SetupAdjacencies must run first. It marks the faces whose adjacent block has failed as
 * free (excavation) faces. When results are recorded, it also creates BlockJoint result objects
 * for the contact part and for the free part. The other members split the meshes by that marking
 * and write into whichever result objects exist. The free mesh id list and both result objects are
 * reset on every setup call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BlockGenerator;
using devDept.Geometry;
using KinematicEngine;
using devDept.Eyeshot.Entities;

namespace BlockKinematicEngine
{

    public class KinematicsJoint<T> : IJointForWaterComp<BlockFace, JointWaterPressure>, IJointForSuppPressComp<BlockFace, MaterialDependentJointProperty, IJointShearStrength>, IJointForShearComp<BlockFace, MaterialDependentJointProperty, IJointShearStrength>, IJointForNormalForceComp, IJointNormal
    {
        /// <summary>
        /// All faces of the joint; the contact and free subsets are filtered from this list by
        /// MeshID against freeFaceMeshIds.
        /// </summary>
        protected List<BlockFace> materialMeshes;
        protected BlockJoint jointFaceResults;
        protected BlockJoint freeFaceResults;
        /// <summary>
        /// Mesh ids of faces whose neighbouring block is in the failed list; only SetupAdjacencies
        /// fills it.
        /// </summary>
        protected List<string> freeFaceMeshIds = new List<string>();

        public KinematicsJoint(string joint_id, Vector3D plane_eqn, List<BlockFace> mat_meshes, MaterialDependentJointProperty shearJointStrengthJointProperty)
        {
            JointID = joint_id;
            materialMeshes = mat_meshes;
            var joint_faces = mat_meshes.Select(m => m.Mesh);
            // One inward normal for the whole joint, from the plane equation and every face mesh;
            // it is fixed for the object's lifetime.
            InwardNormal = JointFace.GetInwardNormal(plane_eqn, joint_faces);
            ShearStrengthJointProperty = shearJointStrengthJointProperty;
            // Water pressure settings come from the strength property rather than from a separate
            // argument.
            WaterPressureJointProperty = shearJointStrengthJointProperty.WaterPressure;
        }

        public string JointID { get; protected set; }

        /// <summary>
        /// Example: with three meshes and one adjacent entry whose block failed, one mesh id
        /// becomes free, IsFreeFace is false, and with record_results both result objects are made.
        /// If all three failed, only the free result is made. With a null adjacency list nothing is
        /// free, and the joint result gets an empty block list.
        /// </summary>
        public void SetupAdjacencies(out BlockJoint newJointToAdd, out BlockJoint newFreeJointToAdd, bool record_results, IEnumerable<AdjacentBlockJointID> adjacent_blocks, List<string> failed_block_ids)
        {
            newJointToAdd = null;
            newFreeJointToAdd = null;
            jointFaceResults = null;
            freeFaceResults = null;
            freeFaceMeshIds.Clear();

            var failed_bkids = new List<string>();
            var block_ids = new List<string>();
            if (adjacent_blocks != null)
            {
                foreach (var j in adjacent_blocks)
                {
                    // A null failed list means no neighbour is treated as failed.
                    if (failed_block_ids != null && failed_block_ids.Contains(j.BlockID))
                    {
                        freeFaceMeshIds.Add(j.AdjacentMaterialMeshID);
                        failed_bkids.Add(j.BlockID);
                    }
                    else
                    {
                        block_ids.Add(j.BlockID);
                    }
                }
            }

            // IsFreeFace is read only after the loop because it depends on the ids collected just
            // above.
            if (record_results && !IsFreeFace)
            {
                jointFaceResults = new BlockJoint(JointID);
                jointFaceResults.NormalUnitVector = InwardNormal;
                jointFaceResults.IsExcavationFace = false;
                jointFaceResults.AdjacentBlockIds = block_ids;
                newJointToAdd = jointFaceResults;
            }

            if (record_results && freeFaceMeshIds.Count > 0)
            {
                freeFaceResults = new BlockJoint(JointID);
                freeFaceResults.NormalUnitVector = InwardNormal;
                freeFaceResults.IsExcavationFace = true;
                freeFaceResults.AdjacentBlockIds = failed_bkids;
                newFreeJointToAdd = freeFaceResults;
            }
        }

        /// <summary>
        /// True when every mesh is free; an empty mesh list also gives true, because 0 equals 0.
        /// </summary>
        public bool IsFreeFace => freeFaceMeshIds.Count == materialMeshes.Count;

        public Vector3D InwardNormal { get; protected set; } = null;

        public IEnumerable<BlockFace> JointFaceMeshes => materialMeshes.Where(m => !freeFaceMeshIds.Contains(m.MeshID)); /* keep non-freeface meshes */

        public IEnumerable<BlockFace> FreeFaceMeshes => materialMeshes.Where(m => freeFaceMeshIds.Contains(m.MeshID)); /* keep freeface meshes */
        public MaterialDependentJointProperty ShearStrengthJointProperty { get; }
        public JointWaterPressure WaterPressureJointProperty { get; }

        public double Area
        {
            get
            {
                // Once a joint result exists, its stored area is returned, which is what
                // ComputeAndRecordGeometricProperties wrote. Otherwise the area of the contact
                // meshes is recomputed on each call.
                if (jointFaceResults != null)
                    return jointFaceResults.Area;
                var joint_meshes = JointFaceMeshes.Select(m => m.Mesh);
                return JointFace.ComputeArea(joint_meshes);
            }
        }

        public void RecordWaterPressureResults(double water_force)
        {
            if (jointFaceResults != null && !IsFreeFace)
            {
                // The recorded area divides the total water force, so the geometric properties
                // need to be recorded before this call.
                jointFaceResults.WaterPressure = JointFace.ComputeWaterPressure(water_force, jointFaceResults.Area);
            }
        }

        /// <summary>
        /// Sums the per-face strength results and force over the joint faces, free ones excluded, and
        /// then turns the two totals into a stress.
        /// </summary>
        public double ComputeShearStrength(double normalStress, IDesignStandards designStandards)
        {
            double ds = 0;
            double shearForce = 0;
            foreach (var mesh in JointFaceMeshes)
            {
                // The joint-wide model is the default; a model keyed by the face's MaterialID
                // overrides it for that face only.
                var strengthModel = ShearStrengthJointProperty.ShearStrength;
                if (ShearStrengthJointProperty.MaterialID2JointShearStrength != null)
                    if (ShearStrengthJointProperty.MaterialID2JointShearStrength.TryGetValue(mesh.MaterialID, out IJointShearStrength jointStrengths))
                        strengthModel = jointStrengths;
                ds += JointFace.ComputeShearStrength(normalStress, mesh.Mesh, strengthModel, designStandards, out double meshShearForce);
                shearForce += meshShearForce;
            }

            // With no contact meshes both sums stay 0 before the conversion.
            return JointFace.ForcePerArea(ds, shearForce);
        }

        public double ComputeWavinessStrength(double normalStress, IDesignStandards designStandards)
        {
            // Waviness is one joint-wide value, not looked up per material.
            return ShearStrengthCompute.ComputeWavinessStrength(normalStress, ShearStrengthJointProperty.Waviness, designStandards);
        }
        
        public Vector3D ComputeSupportPressureForceVector(double supportPressureMagnitude)
        {
            // Support pressure acts on the free faces only.
            return KinematicEngine.ExternalForces.Supports.SupportPressureCompute.ComputeSupportPressureForceVector(supportPressureMagnitude, FreeFaceMeshes.Select(m => m.Mesh));
        }

        public bool RecordShearStrengthResults(double normal_force, double shear_strength, double waviness_strength)
        {
            if (jointFaceResults != null)
            {
                jointFaceResults.NormalForce = normal_force;
                jointFaceResults.ShearStrength = shear_strength;
                jointFaceResults.ShearStrengthWaviness = waviness_strength;
            }
            // Tells the caller whether anything was stored; it is false when recording was off or
            // the whole joint is free.
            return jointFaceResults != null;
        }

        public void ComputeAndRecordGeometricProperties(IEnumerable<Mesh> freeFaceMeshes)
        {
            if (jointFaceResults != null)
            {
                var joint_meshes = JointFaceMeshes.Select(m => m.Mesh);
                jointFaceResults.Area = JointFace.ComputeArea(joint_meshes);
                // Trace length is 0 when no free face meshes are passed in.
                jointFaceResults.TraceLength = freeFaceMeshes == null ? 0 : JointFace.ComputeTraceLength(joint_meshes, freeFaceMeshes);
                jointFaceResults.Persistence = JointFace.ComputePersistence(joint_meshes);
            }
            if (freeFaceResults != null)
            {
                var free_meshes = FreeFaceMeshes.Select(m => m.Mesh);
                freeFaceResults.Area = JointFace.ComputeArea(free_meshes);
                // The free part is measured the same way, so its area and persistence cover only
                // the meshes next to failed blocks.
                freeFaceResults.TraceLength = freeFaceMeshes == null ? 0 : JointFace.ComputeTraceLength(free_meshes, freeFaceMeshes);
                freeFaceResults.Persistence = JointFace.ComputePersistence(free_meshes);
            }
        }
    }

}
