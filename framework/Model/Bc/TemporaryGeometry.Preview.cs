using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace RFC
{
    /// <summary>The preview an interactive operation shows (entities with their names, properties and labels) until it ends.</summary>
    public partial class TemporaryGeometry
    {
        private List<Tuple<Entity, string, PropertyData, LabelModel>> _preview = new List<Tuple<Entity, string, PropertyData, LabelModel>>();

        public IReadOnlyList<Tuple<Entity, string, PropertyData, LabelModel>> Preview => _preview;

        /// <summary>Raised when the preview is set or ended (the view redraws it).</summary>
        public event EventHandler PreviewChanged;

        /// <summary>
        /// Shows the entities instead of the previous preview. The other arguments are drawing options
        /// (selection, colours, transparency, line weight) for the viewport.
        /// </summary>
        public void SetPreview(IEnumerable<Tuple<Entity, string, PropertyData, LabelModel>> preview, bool option1 = false, bool option2 = false, object option3 = null,
            bool option4 = false, object option5 = null, bool option6 = false, bool option7 = false, double transparency = 0, bool option8 = false, double lineWeight = 1)
        {
            _preview = preview?.ToList() ?? new List<Tuple<Entity, string, PropertyData, LabelModel>>();
            PreviewChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The preview of a load on the selected pieces (its arrows).</summary>
        public void SetLoadForSelectedPreview(IEnumerable<Tuple<Entity, string, PropertyData, LabelModel>> preview) => SetPreview(preview);

        public void EndPreview() => SetPreview(null);
    }
}
