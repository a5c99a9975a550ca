using devDept.Geometry;
using RFC;
using RFC.Slope;
using RFC.Support;
using RFC.Support.Bolt;

namespace JointBlock_Model
{
}
