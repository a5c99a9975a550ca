/*
 * Renders a preview of bolts as coloured line segments with a point at each bolt head. The
 * constructor checks that vertices come in pairs, with one colour per vertex and one head per
 * pair, copies the inputs, and calls FinalizeDrawers, which packs the segments not marked with
 * InvalidColor into compact render arrays. Draw then sends those arrays and the head points to the
 * render context with a set line width and point size. Calling FinalizeDrawers again after
 * changing VertexColors rebuilds the packed arrays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using devDept.Graphics;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Serialization;
using devDept.Eyeshot;
using OpenGL;

namespace JointBlock_UI.ViewModel.ImportBoltsFromCSVFile
{
	/** 
	 * @brief An eyeshot entity used for previewing bolts to be imported.
	 */
	public class PreviewedSnapBoltsCollectionEntity : Entity
	{
		/// <summary>
		/// A segment whose first vertex has this colour is left out of the render arrays.
		/// </summary>
		public static readonly Color InvalidColor = Color.Transparent;
		public static readonly Color HighlightColor = Color.Red;

		private static readonly float BOLT_SHAFT_LINE_WIDTH = 4.0f;
		private static readonly float BOLT_HEAD_POINT_SIZE = 10.0f;

		/// <summary>
		/// Vertices per bolt shaft: each segment is one start point and one end point.
		/// </summary>
		public const int LINE_VERTEX_NUM = 2;

		/// The vertices to be rendered.
		private Point3D[] _renderableVertices;

		/// The vertex colors to be rendered.
		/// Same length as <see cref="_renderableVertices"/>.
		private Color[] _renderableVertexColors;

		/// <summary>
		/// One head per segment; not filtered by colour, so heads of left-out segments are still
		/// drawn.
		/// </summary>
		private readonly PointRGB[] _renderableBoltHeadsRGB;

		public Color[] VertexColors { get; set; }

		protected List<Drawer> Drawers { get; } = new List<Drawer>();

		public PreviewedSnapBoltsCollectionEntity(Point3D[] vertices, Color[] vertexColors, PointRGB[] boltHeads)
			: base(entityNatureType.Point)
		{
			if (vertices == null)
			{
				throw new ArgumentNullException("vertices");
			}
			if (vertices.Length % LINE_VERTEX_NUM != 0)
			{
				throw new ArgumentException("The size of vertices cannot be odd number.", "vertices");
			}
			if (vertexColors == null)
			{
				throw new ArgumentNullException("vertexColors");
			}
			if (vertices.Length != vertexColors.Length)
			{
				throw new ArgumentException("The size of vertices and vertices color does not match.");
			}
			if (boltHeads == null)
			{
				throw new ArgumentNullException("boltHeads");
			}
			// For example, 6 vertices describe 3 segments and need exactly 3 heads.
			if (boltHeads.Length != vertices.Length / LINE_VERTEX_NUM)
			{
				throw new ArgumentException("The size of bolt heads and vertices does not match.");
			}

			Vertices = new Point3D[vertices.Length];
			vertices.CopyTo(Vertices, 0);

			VertexColors = new Color[vertexColors.Length];
			vertexColors.CopyTo(VertexColors, 0);

			_renderableBoltHeadsRGB = new PointRGB[boltHeads.Length];
			boltHeads.CopyTo(_renderableBoltHeadsRGB, 0);

			FinalizeDrawers();
		}

		protected override void Draw(DrawParams data)
		{
            // Line width and point size are set right before each draw call, since they apply to
            // the drawing that follows.
            OpenGL.gl.LineWidth(BOLT_SHAFT_LINE_WIDTH);
			data.RenderContext.DrawLines(_renderableVertices, _renderableVertexColors);
            OpenGL.gl.PointSize(BOLT_HEAD_POINT_SIZE);
            data.RenderContext.DrawPointsRGB(_renderableBoltHeadsRGB);
        }

		public override object Clone()
		{
			// Clone goes through the constructor, so the copy re-validates, copies the arrays and
			// rebuilds its own packed data.
			return new PreviewedSnapBoltsCollectionEntity(Vertices, VertexColors, _renderableBoltHeadsRGB);	
		}


		public override EntitySurrogate ConvertToSurrogate() { return new EntitySurrogate(this); }


		public override Point3D[] EstimateBoundingBox(BlockKeyedCollection blocks, LayerKeyedCollection layers)
		{
			// The bounding box is computed only when it is missing.
			if (BoxMax == null || BoxMin == null) { UpdateBoundingBox(null); }
			return new Point3D[2] { BoxMin, BoxMax };
		}


		//The finalization data is based on this.Vertices and this.VertexColors
		public void FinalizeDrawers()
		{
			Drawers.Clear();
			Drawer drawer = null;
			int vertexCount = 0;
			// Steps one segment at a time and checks only the colour of each segment's first
			// vertex. Runs of valid segments merge into one Drawer; e.g. colours valid, valid,
			// invalid, valid give Drawers (0, 4) and (6, 2) and a vertexCount of 6.
			for (int i = 0; i < VertexColors.Length; i += LINE_VERTEX_NUM)
			{
				if (VertexColors[i] != InvalidColor)
				{
					if (drawer == null)
					{
						drawer = new Drawer(i, LINE_VERTEX_NUM);
						Drawers.Add(drawer);
					}
					else //draw in batch
					{
						drawer.DrawCount += LINE_VERTEX_NUM;
					}
					vertexCount += LINE_VERTEX_NUM;
				}
				else if (drawer != null) //ends the current batch
				{
					drawer = null;
				}
			}

			_renderableVertices = new Point3D[vertexCount];
			_renderableVertexColors = new Color[vertexCount];
			int dstIndex = 0;
			// Copies each run into the packed arrays back to back, so the render arrays start at
			// the first valid vertex.
			foreach (var unifiedDrawer in Drawers)
			{
				Array.Copy(Vertices, unifiedDrawer.FirstDrawIndex,
					_renderableVertices, dstIndex, unifiedDrawer.DrawCount);
				Array.Copy(VertexColors, unifiedDrawer.FirstDrawIndex,
					_renderableVertexColors, dstIndex, unifiedDrawer.DrawCount);
				dstIndex += unifiedDrawer.DrawCount;
			}
		}

		/// <summary>
		/// A run of consecutive valid vertices: its start index into Vertices and its number of
		/// vertices.
		/// </summary>
		protected class Drawer
		{
			public int FirstDrawIndex { get; set; }
			public int DrawCount { get; set; }

			public Drawer(int firstDrawIndex, int drawCount)
			{
				FirstDrawIndex = firstDrawIndex;
				DrawCount = drawCount;
			}
		}
	}

}
