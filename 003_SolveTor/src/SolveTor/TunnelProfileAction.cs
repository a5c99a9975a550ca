/*
 * Places a tunnel profile into a 3D model graph as excavation geometry, as one undoable step.
 * Static helpers take the profile's outer and top-heading curves and turn them into entities with
 * ConvertCurveEntity. Each entity is rotated about a start point so the profile faces a given
 * direction, then shifted so the start point lands on a target location. The helpers return the
 * two results as a pair, with null for any curve the profile lacks. Do calls the linear-path
 * variant once, adds one or two primitive nodes and keeps them, so a redo or Undo only adds or
 * removes those nodes.
 */
using System;
using System.Collections.Generic;

using devDept.Eyeshot.Entities;
using JointBlock_Model;
using RFC;

using devDept.Geometry;
using TunnelProfilerModel;

namespace SolveTor
{
    public partial class TunnelProfileAction : RFC.UndoableAction
    {
        private CAD3DGraph _graph;
        private PropertyData _appliedProperty;
        /// <summary>
        /// The direction the profile is turned to face. The rotation maps the +Y axis onto it.
        /// </summary>
        private LinearDirection orientation_ ;
        /// <summary>
        /// Pivot for the rotation. After translation, this point lands on translation_.
        /// </summary>
        private Point3D start_point_ ;
        private Point3D translation_ ;
        private TunnelProfileModel _profile;


        public TunnelProfileAction(CAD3DGraph graph, PropertyData appliedProperty, TunnelProfileModel profile, RFC.LinearDirection orientation, Point3D start_points, Point3D translation) : base("Add Tunnel Profile")
        {
            _graph = graph;
            _appliedProperty = appliedProperty;
            orientation_ = orientation;
            _profile = profile;
            _newNodes = null;

            start_point_ = start_points;
            translation_ = translation;

            Affects.Add("Mesh", true);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Builds LinearPath copies through the control points of the oriented curves. Item1 is the
        /// excavation (outer) profile and Item2 is the top heading; each is null when that curve is
        /// absent.
        /// </summary>
        public static Tuple<LinearPath, LinearPath> OrientProfileAsLinearPath(TunnelProfileModel _profile, LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            
            Tuple<Curve, Curve> oriented_profile = OrientProfileAsCurve(_profile, orientation_, start_point, translation);

            LinearPath excavation_profile = oriented_profile.Item1 != null ? new LinearPath(oriented_profile.Item1.ControlPoints) : null;
            LinearPath tunnel_profile = oriented_profile.Item2 != null ? new LinearPath(oriented_profile.Item2.ControlPoints) : null;

            return new Tuple<LinearPath, LinearPath>(excavation_profile, tunnel_profile);
        }

        /// <summary>
        /// Each curve is optional. An entity that is not a Curve after orientation also yields
        /// null, through the as cast.
        /// </summary>
        public static Tuple<Curve, Curve> OrientProfileAsCurve(TunnelProfileModel _profile, LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            Curve excavation_profile=null;
            if (_profile.OuterCurve != null)
            {
                Entity converted_entity = ConvertCurveEntity(_profile.OuterCurve);
                excavation_profile = OrientEntity(converted_entity, orientation_, start_point, translation) as Curve;

            }

            Curve tunnel_profile = null;
            if (_profile.TopHeadingCurve != null)
            {
                Entity converted_entity = ConvertCurveEntity(_profile.TopHeadingCurve);
                tunnel_profile = OrientEntity(converted_entity, orientation_, start_point, translation) as Curve;
            }

            return new Tuple<Curve, Curve>(excavation_profile, tunnel_profile);
        }




        /// <summary>
        /// Works like OrientProfileAsCurve, but reads the profile's composite curves and returns
        /// CompositeCurve results.
        /// </summary>
        public static Tuple<CompositeCurve, CompositeCurve> OrientProfileAsCompositeCurve(TunnelProfileModel _profile, LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            CompositeCurve excavation_profile = null;
            if (_profile.OuterCompositeCurve != null)
            {
                Entity converted_entity = ConvertCurveEntity(_profile.OuterCompositeCurve);
                excavation_profile = OrientEntity(converted_entity, orientation_, start_point, translation) as CompositeCurve;

            }

            CompositeCurve tunnel_profile = null;
            if (_profile.TopHeadingCompositeCurve != null)
            {
                Entity converted_entity = ConvertCurveEntity(_profile.TopHeadingCompositeCurve);
                tunnel_profile = OrientEntity(converted_entity, orientation_, start_point, translation) as CompositeCurve;

            }

            return new Tuple<CompositeCurve, CompositeCurve>(excavation_profile, tunnel_profile);
        }



        /// <summary>
        /// Returns a rotated and moved clone; e itself is not transformed. The rotation turns +Y
        /// onto the direction, about the axis Y × direction through start_point. Example: direction
        /// (1,0,0) gives a right angle about (0,0,-1).
        /// </summary>
        public static Entity OrientEntity(Entity e, LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            Entity cloned_entity = e.Clone() as Entity;

            // Rotation:
            double angle = 0;
            orientation_.Vector.Normalize();
            Vector3D orientation = new Vector3D(orientation_.Vector.X, orientation_.Vector.Y, orientation_.Vector.Z);
            angle = Vector3D.AngleBetween(orientation, new Vector3D(0, 1, 0));
            orientation = Vector3D.Cross(new Vector3D(0, 1, 0), orientation);
            // A zero cross product means the direction is parallel to Y. Any axis perpendicular to
            // Y works in that case, so Z is used: +Y gives no turn and -Y gives a half turn.
            if (orientation.X == 0 && orientation.Y == 0 && orientation.Z == 0)
                orientation = new Vector3D(0, 0, 1);
            // Rotating about start_point leaves that point fixed, so the following shift by
            // translation − start_point moves it exactly onto translation. Example: start (10,0,0)
            // and translation (15,5,0) shift everything by (5,5,0).
            cloned_entity.Rotate(angle, orientation, start_point);

            // Translation
            cloned_entity.Translate(translation.X - start_point.X, translation.Y - start_point.Y, translation.Z - start_point.Z);

            // Regenerates the clone with a 0.01 tolerance before it is returned.
            cloned_entity.RegenNoChanges(0.01);

            return cloned_entity;
        }

        /// <summary>
        /// Nodes added by the first Do, in the order they were added. Null until then, which is how
        /// Do tells a first run from a redo.
        /// </summary>
        IList<PrimitiveGeomNode> _newNodes;


        public override bool Do()
        {
            Log = "";
            bool result;
            if (_newNodes == null)
            {
                result = true;

                _newNodes = new List<PrimitiveGeomNode>();

                // The linear-path variant is used, so the nodes hold LinearPath entities built
                // through the curves' control points.
                Tuple<LinearPath, LinearPath> oriented_profile  = OrientProfileAsLinearPath(_profile, orientation_, start_point_, translation_);

                LinearPath excavation_profile = oriented_profile.Item1;
                // The outer curve becomes the primary excavation node, named after the profile. If
                // adding it fails, _newNodes stays empty and the top heading is skipped.
                PrimitiveGeomNode prodile_pimary_node = _graph.addPrimitive(excavation_profile, null, _profile.Parameters.Name + " Tunnel Profile", CAD3DGraph.EXCAVATION_ROLE, _appliedProperty, true, false);
                if (prodile_pimary_node == null)
                {
                    result = false;
                    Log = "Failed to add outer curve";
                }
                else
                    _newNodes.Add(prodile_pimary_node);

                Entity tunnel_profile = oriented_profile.Item2;

                // The top heading is optional. It is added only when the outer node succeeded.
                if (tunnel_profile != null && result)
                {
                    PrimitiveGeomNode profile_seondary_node = _graph.addPrimitive(tunnel_profile, null, _profile.Parameters.Name + " Tunnel Top Heading", CAD3DGraph.EXCAVATION_ROLE, _appliedProperty, true, false);
                    if (profile_seondary_node== null)
                    {
                        result= false;
                        Log = "Failed to add tunnel top heading";
                    }
                    else
                        _newNodes.Add(profile_seondary_node);
                }
 
            }
            else
            {
                result = true;
                Log = "";
                // A redo re-adds the stored nodes in order and stops at the first failure, which
                // leaves any later nodes out.
                foreach (PrimitiveGeomNode node in _newNodes)
                {
                    result &= _graph.addExistingNode(node);
                    if (!result)
                    {
                        Log = "Failed to add " + node.Name;
                        break;
                    }
                }
            }
            return result;
        }



        public override bool Undo()
        {
            bool result = true;
            Log = "";
            // Removes the nodes in the order they were added and stops at the first failure,
            // naming that node in Log. The list only holds nodes that the first Do managed to add.
            foreach (PrimitiveGeomNode node in _newNodes)
            {
                result &= _graph.removeSubTreeFromGraph(node);
                if (!result)
                {
                    Log = "Failed to remove " + node.Name;
                    break;
                }
            }
            return result;
        }
    }
}
