/*
 * Builds and holds the compute objects that external forces on blocks are taken from: water
 * surfaces, 2D and 3D water pressure grids, Ru pore pressure, area, line and point loads, bolts,
 * shotcrete and support pressures, along with the seismic load and design standards. Each Setup
 * method replaces its own collection with one built from the input data. Most Setup methods report
 * progress to an optional background worker and stop early when it asks to cancel. SetupBolts
 * reads the geology volumes stored by SetGeologyVolumes, so that call must come first. Bolt
 * results are kept in a set keyed by block ID.
 */
using KinematicEngine;
using KinematicEngine.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using KinematicEngine.ExternalForces;
using KinematicEngine.ExternalForces.Supports;
using RFC;
using CM2Util;
using BlockGenerator;

namespace BlockKinematicEngine
{
    /// <summary>
    /// Compute class that computes external forces for blocks.
    /// </summary>
    public class ExternalForceCompute : ExternalForceComputeBase
    {
        /// <summary>
        /// Two BlockBoltResults count as equal when their blockID matches. Through this comparer,
        /// the set keeps at most one entry per block, and HashSet.Add ignores a later entry with
        /// the same blockID.
        /// </summary>
        private class BlockBoltResultsEqualityComparer : IEqualityComparer<BlockBoltResults>
        {
            public bool Equals(BlockBoltResults x, BlockBoltResults y)
            {
                return x.blockID == y.blockID;
            }
            public int GetHashCode(BlockBoltResults obj)
            {
                return obj.blockID.GetHashCode();
            }
        }
        /// <summary>
        /// Public and mutable, so callers add results directly; the comparer keys it on blockID.
        /// </summary>
        public HashSet<BlockBoltResults> blockBoltResults = new HashSet<BlockBoltResults>(new BlockBoltResultsEqualityComparer());
        public ISeismicLoad SeismicLoad { get; protected set; }
        public Dictionary<string, WaterSurfaceCompute> WaterSurfaceID2Computes { get; protected set; }
        public Dictionary<string, WaterPressureGridCompute> WaterGridID2Computes { get; protected set; }
        public WaterRUCompute WaterRuCompute { get; protected set; }

        public Dictionary<NonUniformTractionSurfaceCompute, eDesignFactor> TractionSurfaceCompute2Factors { get; protected set; }
        public Dictionary<LineLoad, eDesignFactor> LineLoad2Factors { get; protected set; }
        public Dictionary<PointLoad, eDesignFactor> PointLoad2Factors { get; protected set; }

        public List<BoltCompute> BoltComputes { get; protected set; }

        public List<ShotcreteSurfaceCompute> ShotcreteComputes { get; protected set; }

        public List<SupportPressureSurfaceCompute> SupportPressureComputes { get; protected set; }

        public DesignStandards DesignStandards { get; protected set; }
        private IEnumerable<GeologyVolume> _geologyVolumes;

        /// <summary>
        /// Only the design standards and an empty WaterPressureResults are set here. Every other
        /// collection stays null until its Setup method runs.
        /// </summary>
        public ExternalForceCompute(DesignStandards designStandards)
        {
            this.DesignStandards = designStandards;
            WaterPressureResults = new WaterPressureResults();
        }
        /// <summary>
        /// Each read wraps the current result set in a new BoltResultsV2.
        /// </summary>
        public BoltResultsV2 BoltResults
        {
            get
            {
                return new BoltResultsV2(blockBoltResults);
            }
        }

        public WaterPressureResults WaterPressureResults { get; }

        /// <summary>
        /// Only the reference is stored; the sequence is not enumerated until SetupBolts calls
        /// ToList.
        /// </summary>
        public void SetGeologyVolumes(IEnumerable<GeologyVolume> geologyVolumes)
        {
            _geologyVolumes = geologyVolumes;
        }

        public void SetSeismicLoading(ISeismicLoad seismicLoad)
        {
            SeismicLoad = seismicLoad;
        }

        public void SetupWaterSurfaces(IEnumerable<WaterSurface> waterSurfaces,RFCBackgroundWorker bw)
        {
            // The count sizes the dictionary and is the divisor for progress.
            int waterSurfaceCount = waterSurfaces.Count();

            WaterSurfaceID2Computes = new Dictionary<string, WaterSurfaceCompute>(waterSurfaceCount);
            var count = 0;
            foreach(var waterSurface in waterSurfaces)
            {
                // The indexer is used, so a later surface with the same ID replaces an earlier
                // one.
                WaterSurfaceID2Computes[waterSurface.ID] = 
                    new WaterSurfaceCompute(waterSurface.Mesh.Triangles, waterSurface.Mesh.Vertices, waterSurface.WaterUnitWeight, waterSurface.IsWaterTable);
                // The check runs after the current surface is stored, so a cancelled run keeps
                // every surface processed up to that point.
                if (bw != null)
                    if (bw.CancellationPending)
                        break;
                // count++ is post-increment, so with 4 surfaces the reports are 0, 25, 50 and 75.
                // With zero surfaces the loop never runs, so no division by zero happens.
                if (bw != null)
                    bw.ReportProgress((count++ * 100) / waterSurfaceCount, "Setting up water surfaces");
            }



        }

        public void SetupWaterPressureGrids(IEnumerable<IWaterPressureGrid2D> waterPressureGrid2Ds, IEnumerable<IWaterPressureGrid3D> waterPressureGrid3Ds, RFCBackgroundWorker bw)
        {
            // The count covers both grid kinds, so progress runs on across the two loops. For
            // example, two 2D grids and two 3D grids report 0 and 25, then 50 and 75.
            int waterPressureGridCount = waterPressureGrid2Ds.Count() + waterPressureGrid3Ds.Count();

            WaterGridID2Computes = new Dictionary<string, WaterPressureGridCompute>(waterPressureGridCount);
            var count = 0;
            foreach (var waterPressureGrid in waterPressureGrid2Ds)
            {
                var waterPressureGridCompute = new WaterPressureGridCompute(waterPressureGrid.PorePressureType,waterPressureGrid.WaterUnitWeight);
                // Locations are split into separate X and Y lists, and the values are copied into
                // a list in the same order, so index i refers to the same point in every list.
                waterPressureGridCompute.Initialize2D(waterPressureGrid.InterpolationType,waterPressureGrid.Plane2DType, 
                    waterPressureGrid.Locations.Select(pt => pt.X).ToList(), waterPressureGrid.Locations.Select(pt => pt.Y).ToList(), 
                    waterPressureGrid.Values.ToList());// need to make copies because thats how the plane2dchaedness receiving functions are structured
                WaterGridID2Computes[waterPressureGrid.ID] = waterPressureGridCompute;
                // Cancelling here returns from the method, so no 3D grid is set up.
                if (bw != null)
                    if (bw.CancellationPending)
                        return;
                if (bw != null)
                    bw.ReportProgress((count++ * 100) / waterPressureGridCount,"Setting up 2D water pressure grids");
            }

            foreach (var waterPressureGrid in waterPressureGrid3Ds)
            {
                var waterPressureGridCompute = new WaterPressureGridCompute(waterPressureGrid.PorePressureType, waterPressureGrid.WaterUnitWeight);
                // The 3D form takes a Z list as well and no plane type.
                waterPressureGridCompute.Initialize3D(waterPressureGrid.InterpolationType,
                    waterPressureGrid.Locations.Select(pt => pt.X).ToList(), waterPressureGrid.Locations.Select(pt => pt.Y).ToList(),
                    waterPressureGrid.Locations.Select(pt => pt.Z).ToList(),
                    waterPressureGrid.Values.ToList());// need to make copies because thats how the plane2dchaedness receiving functions are structured
                // 3D grids go into the same ID-keyed dictionary as 2D grids, so a 3D grid whose ID
                // matches a 2D grid replaces it.
                WaterGridID2Computes[waterPressureGrid.ID] = waterPressureGridCompute;

                if (bw != null)
                    if (bw.CancellationPending)
                        break;
                if (bw != null)
                    bw.ReportProgress((count++ * 100) / waterPressureGridCount, "Setting up 3D water pressure grids");
            }
        }

        /// <summary>
        /// The mesh list and the material list are built in parallel, so index i of each comes from
        /// the same geology volume. This method takes its volumes as an argument rather than
        /// reading _geologyVolumes, and it neither reports progress nor checks for cancellation.
        /// </summary>
        public void SetupRuWaterPressure(IEnumerable<GeologyVolume> geologyVolumes)
        {
            var meshes = new List<devDept.Eyeshot.Entities.Mesh>(geologyVolumes.Count());
            var materialIds = new List<string>(geologyVolumes.Count());
            foreach (var geologyVolume in geologyVolumes)
            {
                meshes.Add(geologyVolume.Mesh);
                materialIds.Add(geologyVolume.MaterialID);
            }
            WaterRuCompute = new WaterRUCompute(meshes, materialIds);

        }

        public void SetupTractions(
            IEnumerable<Tuple<AreaLoad, eDesignFactor>> nonUniformLoads,
            IEnumerable<Tuple<LineLoad, eDesignFactor>> lineLoads,
            IEnumerable<Tuple<PointLoad, eDesignFactor>> pointLoads,
            RFCBackgroundWorker bw)
        {

            // Only area loads report progress; this count is their divisor.
            var numSurfaceCompute = nonUniformLoads.Count();
            TractionSurfaceCompute2Factors = new Dictionary<NonUniformTractionSurfaceCompute, eDesignFactor>(numSurfaceCompute);
            var counter = 0;
            foreach (var surface in nonUniformLoads)
            {
                var nonUniformTractions = surface.Item1.Tractions;
                var surfaceCompute = new NonUniformTractionSurfaceCompute(surface.Item1.Mesh.Triangles, surface.Item1.Mesh.Vertices, nonUniformTractions);
                // The key is the new compute object, and its design factor travels with it as the
                // value.
                TractionSurfaceCompute2Factors.Add(surfaceCompute, surface.Item2);

                // Returning here skips the line and point load setup below, so those two
                // dictionaries are not rebuilt by this call.
                if (bw != null)
                    if (bw.CancellationPending)
                        return;
                if (bw != null)
                    bw.ReportProgress((counter++ * 100) / numSurfaceCompute, "Setting up area loads");
            }

            // Dictionary.Add throws ArgumentException if the same LineLoad key appears twice; the
            // point loads below follow the same rule.
            LineLoad2Factors = new Dictionary<LineLoad, eDesignFactor>(lineLoads.Count());
            foreach (var lineLoad in lineLoads)
            {
                LineLoad2Factors.Add(lineLoad.Item1, lineLoad.Item2);
            }

            PointLoad2Factors = new Dictionary<PointLoad, eDesignFactor>(pointLoads.Count());
            foreach (var pointLoad in pointLoads)
            {
                PointLoad2Factors.Add(pointLoad.Item1, pointLoad.Item2);
            }




        }

        public void SetupBolts(IEnumerable<IIntersectableBolt> bolts, IEnumerable<IBoltProperty> boltProperties)
        {
            // Properties are indexed by PropertyID, and a repeated ID throws on Add.
            var boltProperty2PropertiesDict = new Dictionary<string, IBoltProperty>(boltProperties.Count());
            foreach (var prop in boltProperties)
            {
                boltProperty2PropertiesDict.Add(prop.PropertyID, prop);
            }

            BoltComputes = new List<BoltCompute>(bolts.Count());


            // One intersector is built from the geology volumes and shared by every friction and
            // grouted bolt compute. It needs SetGeologyVolumes to have been called, because ToList
            // on a null sequence throws.
            var boltMaterialIntersector = new BoltMaterialIntersector(_geologyVolumes.ToList());
            foreach (var b in bolts)
            {
                // A BoltPropertyID that matches no property throws KeyNotFoundException.
                var bltProperty = boltProperty2PropertiesDict[b.BoltPropertyID];
                BoltCompute boltCompute = null;
                // GetType is compared exactly, so a subclass of one of these property types
                // matches no branch. When nothing matches, boltCompute stays null and that null is
                // still added, which keeps BoltComputes index-aligned with bolts.
                if (bltProperty.GetType() == typeof(EndAnchoredBoltProperty))
                {
                    boltCompute = new EndAnchoredBoltCompute(b, (EndAnchoredBoltProperty)bltProperty);
                }
                else if (bltProperty.GetType() == typeof(FrictionBoltProperty))
                {
                    // Friction and grouted bolts are the only kinds constructed with the material
                    // intersector.
                    boltCompute = new FrictionBoltCompute(b, (FrictionBoltProperty)bltProperty, boltMaterialIntersector);
                }
                else if (bltProperty.GetType() == typeof(GroutedBoltProperty))
                {
                    boltCompute = new GroutedBoltCompute(b, (GroutedBoltProperty)bltProperty, boltMaterialIntersector);
                }
                else if (bltProperty.GetType() == typeof(SimpleForceBoltProperty))
                {
                    boltCompute = new SimpleForceBoltCompute(b, (SimpleForceBoltProperty)bltProperty);
                }
                else if (bltProperty.GetType() == typeof(UserDefinedBoltProperty))
                {
                    boltCompute = new UserDefinedBoltCompute(b, (UserDefinedBoltProperty)bltProperty);
                }
            
                BoltComputes.Add(boltCompute);

            }
        }

        public void SetupShotcrete(IEnumerable<ShotcreteLayer> shotcreteLayers, IEnumerable<ShotcreteProperty> shotcreteProperties, RFCBackgroundWorker bw)
        {
            // A layer whose ShotcretePropertyID is not in this dictionary throws
            // KeyNotFoundException at the lookup below.
            var shotcreteProp2PropertiesDict = new Dictionary<string, ShotcreteProperty>(shotcreteProperties.Count());
            foreach (var prop in shotcreteProperties)
            {
                shotcreteProp2PropertiesDict.Add(prop.PropertyID, prop);
            }

            int shotcreteLayersCount = shotcreteLayers.Count();
            int shotcreteLayerCounter = 0;
            ShotcreteComputes = new List<ShotcreteSurfaceCompute>(shotcreteLayersCount);
            foreach (var layer in shotcreteLayers)
            {
                var property = shotcreteProp2PropertiesDict[layer.ShotcretePropertyID];
                // Only the property's thickness, shear strength and unit weight go to the compute,
                // together with the layer's mesh triangles and vertices.
                ShotcreteComputes.Add(new ShotcreteSurfaceCompute(layer.Mesh.Triangles, layer.Mesh.Vertices,
                    property.Thickness, property.ShearStrength, property.UnitWeight));

                // A cancelled run keeps the layers already added, so ShotcreteComputes may hold
                // fewer entries than there are layers.
                if (bw != null)
                    if (bw.CancellationPending)
                        break;
                if (bw != null)
                    bw.ReportProgress((shotcreteLayerCounter++ * 100) / shotcreteLayersCount, "Setting up shotcrete layers");
            }

        }

        public void SetupSupportPressures(IEnumerable<KinematicEngine.Data.SupportPressure> supportPressures, RFCBackgroundWorker bw)
        {
            // This count sizes the list and is the progress divisor. With zero pressures, the loop
            // never divides.
            int supportPressuresCount = supportPressures.Count();
            SupportPressureComputes = new List<SupportPressureSurfaceCompute>(supportPressuresCount);
            
            var supportPressureCounter = 0;
            foreach (var s in supportPressures)
            {
                // Each support pressure's tractions and force application type are passed through
                // together with its mesh.
                var sc = new SupportPressureSurfaceCompute(s.Mesh.Triangles, s.Mesh.Vertices, s.Tractions,s.ForceApplicationType);
                SupportPressureComputes.Add(sc);

                if (bw != null)
                    if (bw.CancellationPending)
                        break;
                if (bw != null)
                    bw.ReportProgress((supportPressureCounter++ * 100) / supportPressuresCount, "Setting up support pressures");
            }
        }

    }

    
}
