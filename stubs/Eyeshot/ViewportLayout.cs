// Stand-in for devDept.Eyeshot.ViewportLayout of the Eyeshot CAD component (not served): it holds
// entities for the file writers and draws nothing.
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot
{
    public partial class ViewportLayout
    {
        public List<Entity> Entities { get; } = new List<Entity>();
    }
}
