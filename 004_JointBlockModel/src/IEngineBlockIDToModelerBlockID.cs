
/*
 * Maps engine block ID strings to integer modeler block IDs, with a try-style lookup.
 */
namespace JointBlock_Model
{
    public interface IEngineBlockIDToModelerBlockID
    {
        bool GetModelerBlockID(string engineID, out int returnVal);
        void SetModelerBlockID(string engineID, int modelerID);
    }
}
