/*
 * Summarizes a CSV bolt import for a dialog: two count lines and a newline-joined list of row
 * errors capped at ErrorDisplayLimit, with a command to copy that list and one to close.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using RFC.GenericViewModel;
using RFC.UserInterface;

namespace JointBlock_UI.ViewModel.ImportBoltsFromCSVFile
{
    public class ImportSummaryVM : DialogViewModelBase
    {
        private RelayCommand _copyCommand;
        private RelayCommand _closeCommand;

        /// <summary>
        /// At most this many error messages are shown; any beyond it are replaced by a trailing
        /// "...".
        /// </summary>
        private const int ErrorDisplayLimit = 100;

        public string IssueDescriptionText { get; set; }
        public string SummaryOne { get; }
        /// <summary>
        /// Holds a formatted string although typed as object.
        /// </summary>
        public object SummaryTwo { get; }
        public override string DefaultTitle => "Import Summary";
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(OnClose, _ => true);
                }

                return _closeCommand;
            }
        }

        public RelayCommand CopyCommand
        {
            get
            {
                if (_copyCommand == null)
                {
                    _copyCommand = new RelayCommand(OnCopy, _ => true);
                }

                return _copyCommand;
            }
        }

        /// <summary>
        /// Example: 10 bolts, 7 valid gives "7 out of 10" and "3 out of 10 cannot be imported...".
        /// </summary>
        public ImportSummaryVM(int numOfBolts, int numOfValidBolts, List<string> errorMsgList)
        {
            SummaryOne = string.Format("{0} out of {1}", numOfValidBolts, numOfBolts);
            SummaryTwo = string.Format("{0} out of {1} cannot be imported. Please take notes and adjust your csv file accordingly.", (numOfBolts - numOfValidBolts), numOfBolts);
            IssueDescriptionText = string.Empty;

            int errorCount = errorMsgList.Count;
            var limit = Math.Min(errorCount, ErrorDisplayLimit);
            // Joins messages with "\n" and no trailing newline. With 150 errors the first 100 are
            // joined and "\n..." is appended; with 0 errors the text stays empty.
            for (int i = 0; i < limit; i++)
            {
                string errorMsg = errorMsgList[i];
                if (i < limit - 1)
                {
                    IssueDescriptionText += errorMsg + "\n";
                }
                else
                {
                    IssueDescriptionText += errorMsg;
                }
            }

            if (errorCount > ErrorDisplayLimit)
            {
                IssueDescriptionText += "\n...";
            }
        }

        /// <summary>
        /// Clipboard access can throw, for example when another process holds it; any failure is
        /// ignored so the copy button never crashes the dialog.
        /// </summary>
        private void OnCopy(object obj)
        {
            try
            {
                Clipboard.SetText(IssueDescriptionText);
            }
            catch (Exception)
            {
                // Do nothing.
            }
        }

        private void OnClose(object obj)
        {
            Close();
        }
    }
}
