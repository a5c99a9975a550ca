using devDept.Geometry;
using RFC;

namespace JointBlock_Model
{
}
