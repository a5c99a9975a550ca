/*
 * Makes replacing the bolt provider's list of user-defined support functions an undoable step. The
 * first Do saves a snapshot of the current functions. After that, Do and Undo each pass a whole
 * list to UpdateUserDefinedSupportFunctions.
 */
using JointBlock_Model;
using RFC;
using RFC.UserDefSupport;

using System.Collections.Generic;
using System.Linq;

namespace JointBlock_UI.CommandEvents
{
    public class DefineUserDefinedSupportFunctionsAction : UndoableAction
    {
        private IBoltActionProvider _boltProvider;
        private IList<UserDefinedSupport> _userDefinedSupportFunctions;
        private IList<UserDefinedSupport> _oldUserDefinedSupportFunctions;

        public DefineUserDefinedSupportFunctionsAction(IBoltActionProvider boltProvider, IList<UserDefinedSupport> userDefinedSupportFunctions)
            : base("Define User-defined Support Functions")
        {
            Affects.Add("Results", true);
            _boltProvider = boltProvider;
            // The caller's list is kept by reference, and every Do hands this same instance to the
            // provider.
            _userDefinedSupportFunctions = userDefinedSupportFunctions;
        }

        /// <summary>
        /// Executes the define user-defined support functions command.
        /// </summary>
        public override bool Do()
        {
            // The snapshot is taken only on the first Do, so a redo after an undo still restores
            // the list that existed before this action ran, not the list it installed.
            if(_oldUserDefinedSupportFunctions == null)
            {
                _oldUserDefinedSupportFunctions = new List<UserDefinedSupport>(_boltProvider.UserDefinedSupportFunctions.Count());

                // Each saved entry is a new UserDefinedSupport built from the current item, not
                // the item reference itself.
                foreach (var item in _boltProvider.UserDefinedSupportFunctions)
                    _oldUserDefinedSupportFunctions.Add(new UserDefinedSupport(item));

            }

            _boltProvider.UpdateUserDefinedSupportFunctions(_userDefinedSupportFunctions);



            return true;
        }

        /// <summary>
        /// Undoes a define user-defined support functions command.
        /// </summary>
        public override bool Undo()
        {
            _boltProvider.UpdateUserDefinedSupportFunctions(_oldUserDefinedSupportFunctions);

            return true;
        }
    }
}
