using System.Collections.Generic;
using System.Linq;

namespace SolveTor
{
    /// <summary>
    /// Wraps a set of picker options and forwards every call to whichever one is selected.
    /// </summary>
    public class DynamicallySelectedFromASetOfPickerModel : IPickerModel
    {
        #region Public Fields

        public IEnumerable<IPickerModel> allPickerOptions;

        public IPickerModel SelectedPicker;

        #endregion Public Fields

        #region Constructors

        /// <summary>
        /// Throws if allPickerOptions is empty and no selection is given, because First needs at
        /// least one element.
        /// </summary>
        public DynamicallySelectedFromASetOfPickerModel(IEnumerable<IPickerModel> allPickerOptions, IPickerModel selected = null)
        {
            this.allPickerOptions = allPickerOptions;
            // By default we select the first pick option if one is not already given (cloning) or set
            SelectedPicker = selected ?? allPickerOptions.First();
        }

        #endregion Constructors

        #region Public Properties

        public string NameOfBlockList => SelectedPicker.NameOfBlockList;

        public string NameOfPickerMethod => SelectedPicker.NameOfPickerMethod;

        #endregion Public Properties

        #region Public Methods

        public IEnumerable<ComputedBlock> GetBlocksFromResult(StagedComputedResultsBase result)
        {
            return SelectedPicker.GetBlocksFromResult(result);
        }

        // Should copy props from other over to current. Clone already copys props to the currently returned value so you don't have to worry about using this function on them only. Should be able to use it on just a default instance.
        public void CopyFromOther(IPickerModel other)
        {
            // Options are paired by position; Zip stops at the shorter list, so both sets must be
            // in the same order. Selection is matched by NameOfPickerMethod, which must be unique
            // and present here or First throws.
            if (other is DynamicallySelectedFromASetOfPickerModel otherCasted)
            {
                foreach (var opts in allPickerOptions.Zip(otherCasted.allPickerOptions, (a, b) => (a, b)))
                {
                    opts.a.CopyFromOther(opts.b);
                }

                SelectedPicker = allPickerOptions.First(x => x.NameOfPickerMethod == otherCasted.SelectedPicker.NameOfPickerMethod);
            }
        }

        public IPickerModel Clone()
        {
            // Each option is cloned first so the copy owns its own pickers, then CopyFromOther
            // restores the selection on the copy.
            var cop = new DynamicallySelectedFromASetOfPickerModel(allPickerOptions.Select(x => x.Clone()).ToList());
            cop.CopyFromOther(this);

            return cop;
        }

        #endregion Public Methods
    }
}
