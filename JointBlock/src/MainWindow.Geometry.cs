using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using SolveTor;
using TunnelProfilerModel;

namespace JointBlock
{
    /// <summary>
    /// Excavation geometry (003's actions): a tunnel profile (its parameters in the property window) placed across a drawn
    /// axis, a drawn path below the picked profile, the solid the picked profile sweeps along its path, and the volumes
    /// divided by the joint surfaces.
    /// </summary>
    public partial class MainWindow
    {
        private void AddGeometryItems()
        {
            Item(GeometryMenu, "Tunnel Profile...", () => DrawPolyline(axis =>
            {
                var parameters = EditProperties("Tunnel Profile", new[] { new TunnelProfileParameters() }, typeof(TunnelProfileParameters));
                if (parameters != null)
                    Do(new TunnelProfileAction(Project.GeomGraph, Project.ExcavatedMaterialOb(), new TunnelProfileModel((TunnelProfileParameters)parameters[0]),
                        new LinearDirection { DirectionType = LinearDirectionType.CUSTOM_VECTOR, Vector = new Vector3D(axis[0], axis[1]) }, new Point3D(0, 0, 0), axis[0]));
            }));
            Item(GeometryMenu, "Path of Picked Tunnel Profile...", () =>
            {
                var profile = Picked<GeometryNode>("tunnel profile", IsTunnelProfile);
                if (profile != null)
                    DrawPolyline(path => Do(new PathGeomAction(Project.GeomGraph, profile, new LinearPath(path), profile.Name + " Path")));
            });
            Item(GeometryMenu, "Reprofile Picked Tunnel Profile along Its Path", () => DoOnPicked<GeometryNode>("tunnel profile with a path",
                profile => new ReprofileGeomAction(Project.GeomGraph, profile, Geometer.Sweep((Curve)profile.CleanEntity, ((LinearPath)profile.Children.OfType<PathNode>().First().CleanEntity).Vertices)),
                profile => IsTunnelProfile(profile) && profile.Children.OfType<PathNode>().Any()));
            Item(GeometryMenu, "Divide Volumes by Joint Surfaces", () => Do(new JointSurfacePartitionExternalAction(Project.GeomGraph)));
        }

        /// <summary>A profile TunnelProfileAction added: the primitive node holding a polyline (read from a file, it holds the role "Geology").</summary>
        private static bool IsTunnelProfile(GeometryNode node) => node is PrimitiveGeomNode && node.CleanEntity is LinearPath;

        /// <summary>
        /// A polyline drawn in the view as for a synthetic joint set (clicks, then Edit > Done), its points then given in model coordinates
        /// in the coordinates window, as the set's Edit Locations does (the view places clicks at screen coordinates); drawn gets them on OK
        /// when there are two or more.
        /// </summary>
        private void DrawPolyline(Action<IList<Point3D>> drawn)
        {
            var draw = new DrawPolylineVM((s, e) =>
            {
                var polyline = (DrawPolylineVM)s;
                if (polyline.editorCanceled)
                    return;
                var coordinates = new EditCoordinatesWindow(polyline.polylinePoints.ToList(), Project.GetUnits()) { Owner = this };
                coordinates.ShowDialog();
                if (coordinates.ModelessResult && coordinates.GetFinalPoints().Count >= 2)
                    drawn(coordinates.GetFinalPoints());
            });
            draw.StartDrawPolyline(Project, new PolylineEditor(Workspace, Workspace.PolylineCommandList, Document.CADProjectViewContext.CADViewContext),
                PolylineTypeEnum.Polyline, CAD3DGraph.CONSTRUCTION_ROLE, false, false);
        }
    }
}
