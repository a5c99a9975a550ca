/*
 * View models for editing one synthetic joint set, listing generated joints, and importing joint
 * sets from Dips files. SyntheticJointDataUCVM exposes the fields of a single SyntheticJointData
 * held in data_ as bindable properties. Its setters write straight into that object, and it raises
 * change notices for the flags that depend on each field; statistics are edited in a modal dialog
 * and copied back only on confirm. SyntheticJointInfoListingVM wraps each JointDefinition with a
 * 1-based table ID, drives highlighting in a joints view as the selection moves, and clears it on
 * close. SyntheticJointsWindowVM.ImportFromDips reads a Dips file into set rows and shows a
 * selection dialog, and LoadDataFromDips turns the accepted rows into SyntheticJointData entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using RFC;
using JointBlock_Model;
using System.Windows;
using RFC.UserInterface;
using devDept.Geometry;
using System.Windows.Input;
using RFC.GenericViewModel;
using System.Reflection;
using JointBlock_UI.CommandEvents;
using Rocscience.DataSharing;
using DipsFileReader;
using DipsAPI;
using JointGenerator;
using DevExpress.Xpf.Spreadsheet;
using Microsoft.Win32;

namespace JointBlock_UI.ViewModel
{
    /// <summary>
    /// Every data-backed getter reads through data_, so data_ must hold a SyntheticJointData, given
    /// to the constructor or to Initialize, before the view binds to it.
    /// </summary>
    public class SyntheticJointDataUCVM : ViewModelBase, IGeneratedUserControlViewModel
    {
        /// <summary>
        /// Filled from the joint properties library; any library entry that is not a JointData
        /// becomes a null item through the as cast.
        /// </summary>
        public ObservableCollection<JointData> jointPropertyList { get; set; } = new ObservableCollection<JointData>();
        CAD3DProject proj_;
        bool isProbabilistic_;

        IJointActionProvider jointProvider_;
        SyntheticJointData data_ = null;
        Units units_;

        public SyntheticJointDataUCVM(CAD3DProject proj, IJointActionProvider jointProvider, bool isProbabilistic, PropertyData data, IJointPropertiesLibraryProvider jointPropertiesLibraryProvider)
        {
            proj_ = proj;
            units_ = proj.Units;
            jointProvider_ = jointProvider;
            isProbabilistic_ = isProbabilistic;
            if (data != null)
            {
                // The as cast leaves data_ null when the passed PropertyData is some other type.
                data_ = (data as SyntheticJointData);
            }

            foreach (PropertyData d in jointPropertiesLibraryProvider.JointPropertiesLibrary)
            {
                jointPropertyList.Add(d as JointData);
            }
        }

        public Units units { get { return units_; } }

        /// <summary>
        /// The getter returns the resolved property object, but the setter stores only its ID, so
        /// the model resolves JointProperty from JointPropertyID. A null value sets the ID to null,
        /// and assigning the current object raises no notice.
        /// </summary>
        public JointData selectedJointProperty
        {
            get
            {
                return data_.JointProperty;
            }
            set
            {
                if(data_.JointProperty != value)
                {
                    data_.JointPropertyID = value?.ID;
                    NotifyPropertyChanged("selectedJointProperty");
                }
            }
        }

        /// <summary>
        /// These labels embed the project's angle or length unit label, so they follow whatever
        /// unit system proj.Units holds.
        /// </summary>
        public string DipString { get => $"Mean Dip ({units.angle(Units.LabelLength.L)}):"; }
        public string DipDirectionString { get => $"Mean Dip Direction ({units.angle(Units.LabelLength.L)}):"; }
        public string RadiusString { get => $"Mean Radius ({units.length(Units.LabelLength.L)}):"; }
        public string SpacingString { get => $"Mean Spacing ({units.length(Units.LabelLength.L)}):"; }

        public SyntheticJointData.eSpacingOption spacingOption
        {
            get
            {
                return data_.SpacingOption;
            }
            set
            {
                data_.SpacingOption = value;
                NotifyPropertyChanged("spacingOption");
            }
        }

        /// <summary>
        /// isFisherKMethod, isFisherK and isFisherStdDev are computed from this value, so the
        /// setter must announce them too, or inputs bound to them would stay enabled or disabled
        /// wrongly.
        /// </summary>
        public SyntheticJointData.JointOrientationDistributionMethod jointOrientationDefMethod
        {
            get
            {
                return data_.jointOrientationDistributionMethod;
            }
            set
            {
                data_.jointOrientationDistributionMethod = value;
                NotifyPropertyChanged("jointOrientationDefMethod");
                NotifyPropertyChanged("isFisherKMethod");
                NotifyPropertyChanged("isFisherK");
                NotifyPropertyChanged("isFisherStdDev");
            }
        }

        /// <summary>
        /// Changing the Fisher option only affects the K and standard deviation flags, so
        /// isFisherKMethod is not re-announced here.
        /// </summary>
        public iFisherDistributionProperty.fisherDistOption fisherDistributionOption
        {
            get
            {
                return data_.FisherDistOption;
            }
            set
            {
                data_.FisherDistOption = value;
                NotifyPropertyChanged("fisherDistributionOption");
                NotifyPropertyChanged("isFisherK");
                NotifyPropertyChanged("isFisherStdDev");
            }
        }

        /// <summary>
        /// For a Fixed distribution the tooltip is only the edit hint; any other type appends a
        /// newline and the distribution's own tooltip text.
        /// </summary>
        private string FormatDistToolTip(StatsDistribution dist)
        {
            string ret = "Click to Edit Statistics";
            if (dist.dist != StatsDistribution.StatsDistributionType.Fixed)
            {
                ret += string.Format("\n{0}", dist.get_tooltip_string());
            }
            return ret;
        }

        public bool isFisherKMethod
        {
            get => jointOrientationDefMethod == SyntheticJointData.JointOrientationDistributionMethod.FISHER;
        }

        public bool isFisherK
        {
            // True only when both tests hold; for example FISHER with StandardDeviation gives
            // false here and true for isFisherStdDev, and any non-FISHER method makes both false.
            get => jointOrientationDefMethod == SyntheticJointData.JointOrientationDistributionMethod.FISHER && fisherDistributionOption == iFisherDistributionProperty.fisherDistOption.FisherK;
        }
        public bool isFisherStdDev
        {
            get => jointOrientationDefMethod == SyntheticJointData.JointOrientationDistributionMethod.FISHER && fisherDistributionOption == iFisherDistributionProperty.fisherDistOption.StandardDeviation;
        }

        public double fisherK
        {
            get =>  data_.FisherK;
            set
            {
                data_.FisherK = value;
                NotifyPropertyChanged("fisherK");
            }
        }

        public double fisherStdDev
        {
            get => data_.FisherStDv;
            set
            {
                data_.FisherStDv = value;
                NotifyPropertyChanged("fisherStdDev");
            }
        }

        /// <summary>
        /// Writes the mean into the same StatsDistribution object that DipStats returns, so the
        /// statistics dialog and this field always show the same value.
        /// </summary>
        public double meanDip
        {
            get => data_.DipStats.mean;
            set
            {
                data_.DipStats.mean = value;
                NotifyPropertyChanged("meanDip");
            }
        }

        /// <summary>
        /// No setter announces this or the tooltip; they are refreshed only through
        /// NotifyStatsChanged after the statistics dialog closes.
        /// </summary>
        public StatsDistribution.StatsDistributionType meanDipDist
        {
            get => DipStats.dist;
        }

        public string meanDipTooltip
        {
            get => FormatDistToolTip(DipStats);
        }

        public double meanDipDirection
        {
            get => data_.DipDirectionStats.mean;
            set
            {
                data_.DipDirectionStats.mean = value;
                NotifyPropertyChanged("meanDipDirection");
            }
        }

        public StatsDistribution.StatsDistributionType meanDipDirectionDist
        {
            get => DipDirectionStats.dist;
        }

        public string meanDipDirectionTooltip
        {
            get => FormatDistToolTip(DipDirectionStats);
        }

        public double meanRadius
        {
            get => data_.RadiusStats.mean;
            set
            {
                data_.RadiusStats.mean = value;
                NotifyPropertyChanged("meanRadius");
            }
        }

        public StatsDistribution.StatsDistributionType meanRadiusDist
        {
            get => RadiusStats.dist;
        }

        public string meanRadiusTooltip
        {
            get => FormatDistToolTip(RadiusStats);
        }

        public double meanSpacing
        {
            get => data_.SpacingStats.mean;
            set
            {
                data_.SpacingStats.mean = value;
                NotifyPropertyChanged("meanSpacing");
            }
        }

        public StatsDistribution.StatsDistributionType meanSpacingDist
        {
            get => SpacingStats.dist;
        }

        public string meanSpacingTooltip
        {
            get => FormatDistToolTip(SpacingStats);
        }

        public StatsDistribution DipStats { get => data_.DipStats; }
        public StatsDistribution DipDirectionStats { get => data_.DipDirectionStats; }
        public StatsDistribution SpacingStats { get => data_.SpacingStats; }
        public StatsDistribution RadiusStats { get => data_.RadiusStats; }

        /// <summary>
        /// Maps a statistics property name to its three dependent bindings. The name comes from
        /// stats.prop_name, so it must match these literals exactly; any other name raises nothing.
        /// </summary>
        private void NotifyStatsChanged(string name)
        {
            if (name == "DipStats")
            {
                NotifyPropertyChanged("meanDip");
                NotifyPropertyChanged("meanDipTooltip");
                NotifyPropertyChanged("meanDipDist");
            }
            else if (name == "DipDirectionStats")
            {
                NotifyPropertyChanged("meanDipDirection");
                NotifyPropertyChanged("meanDipDirectionTooltip");
                NotifyPropertyChanged("meanDipDirectionDist");
            }
            else if (name == "SpacingStats")
            {
                NotifyPropertyChanged("meanSpacing");
                NotifyPropertyChanged("meanSpacingTooltip");
                NotifyPropertyChanged("meanSpacingDist");
            }
            else if (name == "RadiusStats")
            {
                NotifyPropertyChanged("meanRadius");
                NotifyPropertyChanged("meanRadiusTooltip");
                NotifyPropertyChanged("meanRadiusDist");
            }
        }

        /// <summary>
        /// Looks up the statistics' own property on its backing object by reflection to get the
        /// allowed range, shows the edit dialog modally, and copies the edited values back only
        /// when the dialog was confirmed.
        /// </summary>
        public void LaunchStatsDialog(StatsDistribution stats, Point targetPoint)
        {
            // A null backing_class or an unknown prop_name gives a null PropertyInfo, and the
            // range limits are then left as they were.
            PropertyInfo prop_info = stats.backing_class?.GetType().GetProperty(stats.prop_name);

            if (prop_info != null)
            {
                DisplayPropertyAttribute dprop = prop_info.GetCustomAttribute<DisplayPropertyAttribute>();
                if (dprop != null)
                {
                    // The range string from the DisplayPropertyAttribute is parsed into min and
                    // max so the dialog can bound its inputs.
                    RFCDoubleValidation validation = new RFCDoubleValidation(dprop.rangeString, prop_info);
                    stats.rangeMin = validation.getMinValue();
                    stats.rangeMax = validation.getMaxValue();
                }
            }

            StatsVariableDefinitionViewModel svm = new StatsVariableDefinitionViewModel(stats, true);

            //Open Dialog
            StatsVariableDefinitionWindow win = new StatsVariableDefinitionWindow(Application.Current.MainWindow, svm, targetPoint);
            win.ShowDialog();

            if (win.ModelessResult) //If it was not cancelled, update the real stats, otherwise the stats will stay as their current values
            {
                stats.CopyFrom(svm.backupStats);
            }
            // Raised even after a cancel, so bindings re-read values that are unchanged in that
            // case.
            NotifyStatsChanged(stats.prop_name);
        }

        /** Command Pattern **/
        public void Initialize(object[] args)
        {
            foreach(object o in args)
            {
                SyntheticJointData s = o as SyntheticJointData;
                if(s != null)
                {
                    data_ = s;
                    NotifyAllPropertiesChanged();
                }
            }
        }


        /// <summary>
        /// The command is created on first access and reused afterwards.
        /// </summary>
        private RelayCommand _defineJointPropertiesCommand;
        public ICommand DefineJointPropertiesCommand
        {
            get
            {
                if (_defineJointPropertiesCommand == null)
                {
                    _defineJointPropertiesCommand = new RelayCommand(param => OnDefineJointProperties(param));
                }
                return _defineJointPropertiesCommand;
            }
        }
        /// <summary>
        /// Opens the joint property definition dialog with the current selection. When it reports a
        /// change, the bindable list is rebuilt from jointProvider_'s library and a selection is
        /// restored.
        /// </summary>
        private void OnDefineJointProperties(object parameter)
        {
            PropertyData newSelectedProp;
            // The call reports through its return value whether anything changed; on false the
            // list and the selection are left as they were.
            if (PropertyCommands.DefineJointProperties(proj_, jointProvider_, isProbabilistic_, Workspace.This, out newSelectedProp, null, selectedJointProperty))
            {
                var jointPropList = jointProvider_.JointPropertiesLibrary;
                jointPropertyList.Clear();
                foreach (PropertyData jData in jointPropList)
                {
                    jointPropertyList.Add(jData as JointData);
                }

                //maintain selected prop if it exists...
                if (newSelectedProp == null)
                {
                    // An empty library gives null here, which clears JointPropertyID through the
                    // setter.
                    selectedJointProperty = (JointData)jointPropList.FirstOrDefault(); //initializes to first prop if any exist...
                }
                else
                {
                    // First throws if no library entry has the returned property's ID.
                    selectedJointProperty = (JointData)jointPropList.First(x => x.ID == newSelectedProp.ID);
                }
            }
        }
    }

    /// <summary>
    /// Dialog view model that lists generated synthetic joints and keeps the selected one
    /// highlighted in a joints view.
    /// </summary>
    public class SyntheticJointInfoListingVM : DialogViewModelBase, IResizableDialogViewModel
    {
        public override string DefaultTitle { get { return "Synthetic Joint Information"; } }
        public IList<JointDefinitionWrapper> JointDefinitionWrap { get; private set; }
       
        public SyntheticJointInfoListingVM(IList<JointDefinition> _jointDefinitionList, Units _units, ISelectableSyntheticJointsView selectableJointsView, Vector3D globalOffset)
        {
            //Convert Joint Defintions to something that we can bind easily
            JointDefinitionWrap = new List<JointDefinitionWrapper>();
            // Table IDs start at 1 in list order, so three definitions become rows 1, 2 and 3;
            // these IDs are also what the joints view highlights.
            int tableID = 1;
            foreach(JointDefinition jDef in _jointDefinitionList)
            {
                JointDefinitionWrap.Add(new JointDefinitionWrapper(jDef, tableID, globalOffset));
                tableID++;
            }

            UnitString = string.Format("Radius ({0})", _units.length(Units.LabelLength.L));

            // The view must be stored before SelectedJoint is assigned below, because that setter
            // calls into it.
            _jointsView = selectableJointsView;
            _jointsView.IsSelected = false;

            // With no definitions, SelectedJoint stays null and nothing is highlighted.
            if(_jointDefinitionList.Count > 0)
            {
                SelectedJoint = JointDefinitionWrap[0]; //auto select the first one
            }
            
        }


        private JointDefinitionWrapper selectedJoint_ = null;
        public JointDefinitionWrapper SelectedJoint
        {
            get { return selectedJoint_; }
            set
            {
                // The view is given the old and new table IDs so it can un-highlight one and
                // highlight the other; moving from row 2 to row 5 calls
                // SetHighlightSyntheticJointID(2, 5), and the first selection passes -1 as the old
                // ID.
                int oldJointID = -1; // -1 represents that it is null.
                if(selectedJoint_ != null)
                {
                    oldJointID = selectedJoint_.TableID;
                }
                selectedJoint_ = value;
                NotifyPropertyChanged("SelectedJoint");
                _jointsView.SetHighlightSyntheticJointID(oldJointID, selectedJoint_.TableID);
            }
        }



        RelayCommand _copyButtonClick;
        public ICommand copyButtonClick
        {
            get
            {
                if (_copyButtonClick == null)
                {
                    _copyButtonClick = new RelayCommand(param => copyButtonClickHandler());
                }
                return _copyButtonClick;
            }
        }

        /// <summary>
        /// Builds comma-separated text with a header line and one line per joint in table order,
        /// then puts it on the clipboard. Values are written unquoted, the radius heading carries
        /// the unit label, and locations include the global offset.
        /// </summary>
        private void copyButtonClickHandler()
        {
            Clipboard.Clear();
            StringBuilder sBuilder = new StringBuilder();
            string formatString = "{0}, {1}, {2}, {3}, {4}, {5}, {6}" + "\n";
            sBuilder.AppendFormat(formatString, 
                "ID",
                "Dip (°)",
                "Dip Direction (°)",
                "Location X",
                "Location Y",
                "Location Z",
                UnitString);
            
            foreach(JointDefinitionWrapper joint in JointDefinitionWrap)
            {
                sBuilder.AppendFormat(formatString,
                    joint.TableID,
                    joint.Dip,
                    joint.DipDirection,
                    joint.XLocation,
                    joint.YLocation,
                    joint.ZLocation,
                    joint.Radius);
            }

            Clipboard.SetText(sBuilder.ToString());
        }

        /// <summary>
        /// Highlights are cleared before the base close so the view does not keep showing a
        /// selection from a closed dialog.
        /// </summary>
        public override void Close()
        {
            _jointsView.ClearHighlightedJointIDs();
            base.Close();
        }

        public string UnitString { get; private set; }
        private ISelectableSyntheticJointsView _jointsView {get; }

        /* Window Resizing */
        public bool isResizable { get { return true; } }
        public double DialogWidth { get { return 800; } }
        public double DialogHeight { get { return 450; } }
    }

    /// <summary>
    /// Read-only row wrapper over a JointDefinition; the location values are recomputed from the
    /// definition on each read.
    /// </summary>
    public class JointDefinitionWrapper
    {
        private JointDefinition jointDefinition;
        private Vector3D globalOffset_; 

        public JointDefinitionWrapper(JointDefinition _jointDefinition, int tableID, Vector3D globalOffset)
        {
            jointDefinition = _jointDefinition;
            TableID = tableID;
            globalOffset_ = globalOffset;
        }

        /* Derived Members */
        private Point3D getValWithGlobalOffset(Point3D input)
        {
            // With no offset the stored centre is used as is. Otherwise, for example, a centre of
            // (10, 0, 5) with an offset of (100, 200, 0) reads as X 110, Y 200, Z 5.
            if(globalOffset_ != null)
            {
                return input + globalOffset_;
            }
            return input;
        }

        public string JointID { get { return jointDefinition.JointID; } }

        public double Dip { get { return jointDefinition.Dip; } }

        public double DipDirection { get { return jointDefinition.DipDirection; } }

        public double Radius { get { return jointDefinition.Radius; } }

        public double XLocation { get { return getValWithGlobalOffset(jointDefinition.CenterPt).X; } }
        public double YLocation { get { return getValWithGlobalOffset(jointDefinition.CenterPt).Y; } }
        public double ZLocation { get { return getValWithGlobalOffset(jointDefinition.CenterPt).Z; } }

        public int TableID { get; private set; }
    }


    public static class SyntheticJointsWindowVM
    {
        /// <summary>
        /// Turns the Dips sets chosen in the import dialog into new SyntheticJointData entries and
        /// changes SyntheticJointList in place. It returns the first entry only when existing
        /// entries were overwritten, and null otherwise.
        /// </summary>
        public static PropertyData LoadDataFromDips(IStagedProject proj, ImportFromDipsSyntheticJointsVM sjVM, List<PropertyData> SyntheticJointList)
        {
            // Nothing to import yields null and leaves the list untouched.
            if (sjVM == null || sjVM.jointSetList == null || sjVM.jointSetList.Count == 0)
            {
                return null;
            }

            // Sets the starting colour index; appending to a list of 3 gives the new sets indices
            // 3, 4 and so on, while overwriting starts one lower at Count - 1.
            int index = sjVM.isOverwriteExisting ? SyntheticJointList.Count - 1 : SyntheticJointList.Count;
            List<SyntheticJointData> jointDataList = new List<SyntheticJointData>(sjVM.jointSetList.Count);
            // The isWeighted choice from the dialog picks the weighted or unweighted name, mean
            // orientation and Fisher K for every set.
            foreach (DipsSyntheticJointSet set in sjVM.jointSetList)
            {
                SyntheticJointData data = new SyntheticJointData(
                       proj,
                       sjVM.isWeighted ? set.propertyNameWeighted : set.propertyNameUnweighted,
                       PropertyList.getDefaultPropertyColor(index++, SyntheticJointData.DEFAULT_COLOURS, SyntheticJointData.BLEND_MAX_FACTOR, SyntheticJointData.BLEND_STEP_SIZE));

                // Imported sets always use the Fisher distribution, with K taken from the Dips
                // set.
                data.useFisherDistribution = true;
                data.DipDirectionMean = sjVM.isWeighted ? set.meanDipDirectionWeighted : set.meanDipDirectionUnweighted;
                data.DipMean = sjVM.isWeighted ? set.meanDipWeighted : set.meanDipUnweighted;
                data.FisherK = sjVM.isWeighted ? set.fisherKWeighted : set.fisherKUnweighted;


                jointDataList.Add(data);
            }

            // Overwriting replaces the whole list with the imported sets; appending keeps the
            // existing entries first.
            if (sjVM.isOverwriteExisting)
            {
                SyntheticJointList.Clear();
                SyntheticJointList.AddRange(jointDataList);
                return SyntheticJointList.FirstOrDefault();
            }
            else
            {
                SyntheticJointList.AddRange(jointDataList);
            }

            return null;
        }

        /// <summary>
        /// Asks for a Dips file, reads its joint sets into table rows, and shows the import dialog.
        /// The dialog's view model is returned only when the user confirms; cancel, unreadable
        /// files, files with no sets, or a declined dialog give null.
        /// </summary>
        public static ImportFromDipsSyntheticJointsVM ImportFromDips(Units units)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.FileName = "";
            openFileDialog.DefaultExt = ".dips8";
            openFileDialog.Filter = "Dips9 results files (*.dipsresults)|*.dipsresults|" +
                                           "Dips files (*.dip, *.dips6, *.dips7, *.dips8)|*.dip;*.dips6;*.dips7;*.dips8|" +
                                           "All Files (*.*)|*.*";

            openFileDialog.Multiselect = false;
            bool? result = openFileDialog.ShowDialog();
            if (!result.GetValueOrDefault())
                return null;

            string fileName = openFileDialog.FileName;
            // The extension is lowercased, so .DipsResults and .dipsresults both take the results
            // branch.
            if (System.IO.Path.GetExtension(fileName).ToLower() == ".dipsresults")
            {
                try
                {
                    // load the DipsResults file
                    DataSharingModule.Register<DipsResults>().Register();
                    DipsResults results = (DipsResults)DataSharingModule.LoadObject(fileName, typeof(DipsResults));
                    if (results != null)
                    {
                        Dips9ResultsHelper helper = new Dips9ResultsHelper(results, units);

                        ImportFromDipsSyntheticJointsModel model = new ImportFromDipsSyntheticJointsModel();
                        var sets = helper.GetSets();
                        // A null set collection makes the lifted comparison false, so it is
                        // reported the same as an empty file.
                        if (sets?.Count() > 0)
                        {
                            List<DipsSyntheticJointSet> tableItems = new List<DipsSyntheticJointSet>(sets.Count());
                            foreach (Dips9ResultsSetData set in sets)
                            {
                                // unpack doubles
                                double meanDipUnweighted = set.MeanPlaneUnweighted?.Dip ?? 0;
                                double meanDipDirectionUnweighted = set.MeanPlaneUnweighted?.DipDirection ?? 0;
                                double meanDipWeighted = set.MeanPlaneWeighted?.Dip ?? 0;
                                double meanDipDirectionWeighted = set.MeanPlaneWeighted?.DipDirection ?? 0;

                                DipsSyntheticJointSet item = new DipsSyntheticJointSet(set.SetID,
                                                                                       meanDipUnweighted,
                                                                                       meanDipDirectionUnweighted,
                                                                                       set.FisherKUnweighted,
                                                                                       meanDipWeighted,
                                                                                       meanDipDirectionWeighted,
                                                                                       set.FisherKWeighted);
                                tableItems.Add(item);
                            }

                            ImportFromDipsSyntheticJointsVM vm = new ImportFromDipsSyntheticJointsVM(model, tableItems, units);
                            // The dialog is modal, so DialogResult is final when it is read on the
                            // next line.
                            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm, true, false, Application.Current.MainWindow);
                            if (vm.DialogResult)
                            {
                                return vm;
                            }
                        }
                        else
                        {
                            MessageBox.Show("No sets are present in this Dips file");
                        }
                    }
                    else
                    {
                        MessageBox.Show("Could not read Dips results file");
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error loading dips results file: " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                // Older Dips files are read through DipsFile, and success is reported through the
                // return value.
                DipsData dipsData;
                if (DipsFile.LoadFile(fileName, out dipsData))
                {
                    DipsDataHelper helper = new DipsDataHelper(dipsData);

                    ImportFromDipsSyntheticJointsModel model = new ImportFromDipsSyntheticJointsModel();
                    var sets = helper.GetSets();
                    if (sets?.Count() > 0)
                    {
                        List<DipsSyntheticJointSet> tableItems = new List<DipsSyntheticJointSet>(sets.Count());
                        foreach (SetData set in sets)
                        {
                            double meanDipUnweighted = 0;
                            double meanDipDirectionUnweighted = 0;
                            double meanDipWeighted = 0;
                            double meanDipDirectionWeighted = 0;

                            // Mean set poles are stored as trend and plunge; they are converted
                            // with the POLE_RIGHT convention to dip and dip direction, separately
                            // for the unweighted and weighted means.
                            DipsUtility.ConvertToDipDipDirection(eDipsConvention.POLE_RIGHT, set.m_set_u.m_trend, set.m_set_u.m_plunge, out meanDipUnweighted, out meanDipDirectionUnweighted);
                            DipsUtility.ConvertToDipDipDirection(eDipsConvention.POLE_RIGHT, set.m_set_w.m_trend, set.m_set_w.m_plunge, out meanDipWeighted, out meanDipDirectionWeighted);

                            // The row uses the set's plane ID, the converted orientations, and the
                            // Fisher K of each mean.
                            DipsSyntheticJointSet item = new DipsSyntheticJointSet(set.m_plane_id, meanDipUnweighted, meanDipDirectionUnweighted, set.m_set_u.m_fisher_k, meanDipWeighted, meanDipDirectionWeighted, set.m_set_w.m_fisher_k);
                            tableItems.Add(item);
                        }

                        ImportFromDipsSyntheticJointsVM vm = new ImportFromDipsSyntheticJointsVM(model, tableItems, units);
                        RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm, true, false, Application.Current.MainWindow);
                        if (vm.DialogResult)
                        {
                            return vm;
                        }
                    }
                    else
                    {
                        MessageBox.Show("No sets are present in this Dips file");
                    }
                }
                else
                {
                    MessageBox.Show("Could not read Dips file");
                }
            }
            return null;
        }
    }
}
