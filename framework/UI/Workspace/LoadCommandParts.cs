// Parts of the maker's workspace framework that 002's load commands call.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.Integration;
using devDept.Eyeshot.Entities;
using Eyeshot3DView;

namespace RFC
{
    public abstract partial class CADLoadCommands
    {
        /// <summary>The pieces' geometry: a face piece as the mesh of its triangles, any other piece as its entity.</summary>
        protected static List<Entity> ConvertEntityPiecesToEntities(List<EntityPiece> pieces) =>
            Geometer.getEntityFromEntityPieces(pieces).Select(t => t.Item1).ToList();
    }

    public partial class CADDocumentViewModel
    {
        private EyeshotContainer _eyeshotContainer;

        /// <summary>The host of the document's 3D view.</summary>
        public EyeshotContainer EyeshotContainer => _eyeshotContainer ?? (_eyeshotContainer = new EyeshotContainer(new EyeshotUserControl(CADProjectViewContext.ViewportLayout.ViewportLayout)));
    }
}

namespace Eyeshot3DView
{
    /// <summary>The WinForms control showing a viewport layout.</summary>
    public class EyeshotUserControl : System.Windows.Forms.UserControl
    {
        public EyeshotUserControl(devDept.Eyeshot.ViewportLayout viewportLayout)
        {
            ViewportLayout = viewportLayout;
        }

        public devDept.Eyeshot.ViewportLayout ViewportLayout { get; }
    }

    /// <summary>Hosts the 3D view's control in WPF.</summary>
    public class EyeshotContainer
    {
        public EyeshotContainer(EyeshotUserControl control)
        {
            EyeshotHost = new WindowsFormsHost { Child = control };
        }

        public WindowsFormsHost EyeshotHost { get; }
    }
}
