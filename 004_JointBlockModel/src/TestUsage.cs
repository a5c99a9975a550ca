/*
 * Declares four operations and pairs each with the static function that does the work: importing a
 * 3GSM point cloud, importing an OBJ mesh, reconstructing a surface from a point cloud, and
 * extruding a surface downward and cutting it. Each operation is an OperationDescriptor that names
 * its inputs and outputs and attaches defaults, range checks and file filters as metadata. The
 * 3GSM import stores each point's normal in a PointRGBNormal. SurfaceReconFunc reads those normals
 * back and passes points and normals to SurfaceReconstructionHelper. The resulting Mesh can then
 * feed ExtrudeAndCut, which builds the volume through RFCExtrude.
 */
using System;

namespace JointBlock_Model 
{
    using static _3gsmReader;
    using CM2Util;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using devDept.Eyeshot.Translators;
    using static OperationFramework.CommonValueTypeDescriptors;
    using OperationFramework.MetaData;
    using OperationFramework.OperationDescriptors;
    using RFC;
    using static ValueTypeDescriptors;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;


    public class TestUsage
    {
        public DescriptionWithFuncPairHelper<string, PointCloud> importFunction;
        public DescriptionWithFuncPairHelper<string, Mesh> importObjFunction;
        /// <summary>
        /// The type arguments follow the descriptor's input order (point cloud, voxel density,
        /// buffer voxel count), then the output mesh.
        /// </summary>
        public DescriptionWithFuncPairHelper<PointCloud, int, int, Mesh> SurfaceReconstructionPair;

        public DescriptionWithFuncPairHelper<Mesh, double, Mesh> ExtrudeAndCutPair;

        public TestUsage()
        {
            // FileExtensionMetaData limits the file input to the 3grs extension, and the output
            // uses TgsmFileValueDescription, the same description the reconstruction input
            // expects.
            var importDescription = new OperationDescriptor<OperationInOutDescriptorSet<string>, OperationInOutDescriptorSet<PointCloud>>(
                name: "Import3GSM",
                input: new OperationInOutDescriptorSet<string>(
                    new OperationInOutDescriptorImpl<string>(
                        "3gsm file name",
                        fileHandleValueDescription,
                        new IMetaData[] {
                        new FileExtensionMetaData(
                            new FileExtensionMetaData.FilterOption("3grs file", "3grs")
                            )
                        })
                    ),
                output: new OperationInOutDescriptorSet<PointCloud>(new OperationInOutDescriptorImpl<PointCloud>("3gsm file", TgsmFileValueDescription))
            );
            var importObjDescription = new OperationDescriptor<OperationInOutDescriptorSet<string>, OperationInOutDescriptorSet<Mesh>>(
                name: "ImportOBJ",
                input: new OperationInOutDescriptorSet<string>(
                    new OperationInOutDescriptorImpl<string>(
                        "OBJ file name",
                        fileHandleValueDescription,
                        new IMetaData[] {
                        new FileExtensionMetaData(
                            new FileExtensionMetaData.FilterOption("obj file", "obj")
                            )
                        })
                    ),
                output: new OperationInOutDescriptorSet<Mesh>(new OperationInOutDescriptorImpl<Mesh>("Imported mesh", MeshValueDescription))
            );


            // Density defaults to 100 and is validated to 5–500 inclusive. Buffer voxels default
            // to 1 and are validated to 0–20.
            var surfaceReconstructionDescription = new OperationDescriptor<OperationInOutDescriptorSet<PointCloud, int, int>, OperationInOutDescriptorSet<Mesh>>(
              name: "Surface3gsm",
              input: new OperationInOutDescriptorSet<PointCloud, int, int>(
                  new OperationInOutDescriptorImpl<PointCloud>(
                      "Point Cloud", TgsmFileValueDescription),
                   new OperationInOutDescriptorImpl<int>(
                            "Density of Voxels", intValueDescription,
                            new IMetaData[] {
                                new ConstantDefaultValueMetaData<int>(100),
                                new NumericRangeValidation<int>(NumericRange.GreaterThanEqualTo<int>(5).LessThanEqualTo(500))
                            }
                        ),

                   new OperationInOutDescriptorImpl<int>(
                            "Number of Buffer Voxels", intValueDescription,
                            new IMetaData[] {
                                new ConstantDefaultValueMetaData<int>(1),
                                new NumericRangeValidation<int>(NumericRange.GreaterThanEqualTo<int>(0).LessThanEqualTo(20))
                            }
                        )
                   ),
              output: new OperationInOutDescriptorSet<Mesh>(new OperationInOutDescriptorImpl<Mesh>("Surface reconstructed from point cloud", MeshValueDescription))
         );
            // Extrusion depth defaults to 5 and must be zero or greater.
            var extrudeSurfaceDescription = new OperationDescriptor<OperationInOutDescriptorSet<Mesh, double>, OperationInOutDescriptorSet<Mesh>>(
              name: "Extrude Surface down and cut",
              input: new OperationInOutDescriptorSet<Mesh, double>(
                  new OperationInOutDescriptorImpl<Mesh>(
                      "Surface mesh", MeshValueDescription),
                   new OperationInOutDescriptorImpl<double>(
                            "Depth of Extrusion", RealValueDescription,
                            new IMetaData[] {
                                new ConstantDefaultValueMetaData<double>(5),
                                new NumericRangeValidation<double>(NumericRange.GreaterThanEqualTo<double>(0))
                            }
                        )),
              output: new OperationInOutDescriptorSet<Mesh>(new OperationInOutDescriptorImpl<Mesh>("Extruded Volume", MeshValueDescription))
         );


            importFunction = new DescriptionWithFuncPairHelper<string, PointCloud>(importDescription, ImportFunc);
            importObjFunction = new DescriptionWithFuncPairHelper<string, Mesh>(importObjDescription, ImportObjFunc);
            // The pair's function takes no token, so the lambda supplies CancellationToken.None,
            // and a reconstruction started through this pair cannot be cancelled.
            SurfaceReconstructionPair = new DescriptionWithFuncPairHelper<PointCloud, int, int, Mesh>(surfaceReconstructionDescription, (pc, density, buffer) => SurfaceReconFunc(pc, density, buffer, CancellationToken.None));
            ExtrudeAndCutPair = new DescriptionWithFuncPairHelper<Mesh, double, Mesh>(extrudeSurfaceDescription, ExtrudeAndCut);
        }


        /// <summary>
        /// Builds one PointRGBNormal per row of the 3GSM file, carrying position, normal and
        /// colour.
        /// </summary>
        public static PointCloud ImportFunc(string fileName)
        {
            var tgsmFile = new TgsmFile(fileName);
            List<Point3D> pointsList = new List<Point3D>();
            foreach (var row in tgsmFile.rows)
            {
                // Normals are narrowed to float to match the PointRGBNormal fields, while
                // coordinates stay double.
                pointsList.Add(new PointRGBNormal(row.xEasting, row.yNorthing, row.zUp, (float)row.nX, (float)row.nY, (float)row.nZ, row.red, row.green, row.blue));
            }
            return new PointCloud(pointsList, 6);

        }
        public static Mesh ImportObjFunc(string fileName)
        {
            ReadOBJ objRead = new ReadOBJ(fileName);
            objRead.DoWork();
            var meshes = objRead.Entities.OfType<Mesh>().ToList();
            // A single mesh is returned as it is. Otherwise Misc.Concat merges all of them into
            // one vertex array and one triangle array.
            if (meshes.Count == 1) return meshes[0];

            Misc.Concat(meshes, out var indexTriangles, out var combinedVertices);
            return new Mesh(combinedVertices, indexTriangles);
        }
        public static Mesh SurfaceReconFunc(PointCloud pointCloud, int density, int numBufferVoxels, CancellationToken cancel)
        {
            var points = pointCloud.Vertices.Select(x => (x.X, x.Y, x.Z));
            // OfType keeps only PointRGBNormal points. In a cloud built by ImportFunc every point
            // qualifies, so points and normals line up one to one.
            var normals = pointCloud.Vertices.OfType<PointRGBNormal>().Select(pn => (pn.nx, pn.ny, pn.nz));
            return SurfaceReconstructionHelper.Reconstruct(points, normals, density, numBufferVoxels, cancel);
        }
        /// <summary>
        /// Regen(0) runs before BoxMin and BoxMax are read. The cut origin sits below the bounding
        /// box centre by the given depth, e.g. a box (0,0,2)–(10,20,8) with depth 5 gives origin
        /// (5,10,-3).
        /// </summary>
        public static Mesh ExtrudeAndCut(Mesh surface, double depth)
        {
            surface.Regen(0);
            var centreTopSurface = (surface.BoxMin + surface.BoxMax) / 2.0;
            var origin = new Point3D(centreTopSurface.X, centreTopSurface.Y, surface.BoxMin.Z - depth);
            // Extrudes along -Z from that origin. Only extrudeMeshCutupper is returned;
            // mapForNotCutTriangles is not used here.
            RFC.RFCExtrude.ExtrudeSurfaceAndCut(surface
                , origin
                , -1.0 * Vector3D.AxisZ
                , out var extrudeMeshCutupper
                , out var mapForNotCutTriangles
                , true
                );
            return extrudeMeshCutupper;
        }

    }
    /// <summary>
    /// Extends PointRGB with float normal components, so normals travel through a PointCloud with
    /// each point's colour.
    /// </summary>
    public class PointRGBNormal : PointRGB
    {
        public float nx;
        public float ny;
        public float nz;
        public PointRGBNormal(double x, double y, double z, float nx, float ny, float nz, byte red, byte green, byte blue) : base(x, y, z, red, green, blue)
        {
            this.nx = nx;
            this.ny = ny;
            this.nz = nz;
        }
    }

}
