/*
 * Drives a WPF control that edits one bolt's properties. The selected BoltDataLE is the hub:
 * assigning it, or changing its bolt type, rebuilds four property generators (general,
 * pullout/stripping, shear, design factors). Each generator refills its own grid collection and
 * tells the view which tabs to show. The class also keeps a working list of user-defined support
 * functions taken from the bolt library provider, and a per-type flag that says whether a
 * manufacturer library may be opened. Commands load or clear a manufacturer common type and edit
 * the user-defined supports. The two helper classes at the end give the manufacturer dialog an
 * anchor view model whose tree shows only capacity and plate capacity.
 */
using CSharpFunctionalExtensions;
using JointBlock_Model;
using RFC;
using RFC.GenericViewModel;
using RFC.Manufacturer.SupportLibraries;
using RFC.UserInterface;
using UserDefSupport = RFC.UserDefSupport;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace JointBlock_UI.ViewModel
{

    /// <summary>
    /// Exposes the selected bolt and the derived grids, tab flags and images for binding, and
    /// re-raises change notifications by property name after each edit that affects them.
    /// </summary>
    public class BoltPropertyUCVM : ViewModelBase, IGeneratedUserControlViewModel, ICanValidateWithError
    {

        #region Functional items

       

        #region Accounting (lists)
        /// <summary>
        /// Used in the constructor to seed UserDefSupports from the library's user-defined support
        /// functions.
        /// </summary>
        private IBoltPropertiesLibraryProvider _boltPropertiesLibraryProvider;
        protected IMaterialsLibraryProvider _materialsLibraryProvider;
        #endregion
        #region Datacontext items
        /// <summary>
        /// Supplies the units for every grid and the context for building each property tree; it
        /// must be set before selectedItem is assigned, because the setter builds generators that
        /// read units from it.
        /// </summary>
        private RFC.CAD3DProject _project;
        /// <summary>
        /// Fixed at construction; the only thing it changes is the text DesignFactorTabHeader
        /// returns.
        /// </summary>
        private bool _designStandardInUse;
        private BoltDataLE _selectedItem;

        /// <summary>
        /// Backing fields for the tab selection flags; UpdateTabsAndProperties resets to the
        /// general tab when the selected tab is no longer shown.
        /// </summary>
        private bool generalTabSelected_;
        private bool pulloutTabSelected_;
        private bool designTabSelected_;

        /// <summary>
        /// This item will enable/disable the MFR tab based on the selection of the type
        /// </summary>
        protected Dictionary<BoltType, bool> BoltTypeManufacturerLibraryVisibility = new Dictionary<BoltType, bool>();

        /// <summary>
        /// Text held for binding; nothing in this class parses or checks these values.
        /// </summary>
        private string _tensileMinText;
        private string _tensileMaxText;

        /// <summary>
        /// window reference to set as parent for dialogues 
        /// </summary>
        private Window _parent;

        /// <summary>
        /// Hashset of bolt IDs that are already in-use (to prevent duplication of bolts)
        /// </summary>
        private HashSet<string> inUseBoltIDs;
        
        /// <summary>
        /// User Defined support functions
        /// </summary>
        private bool isUserDefinedEnabled_;
        /// <summary>
        /// Working list of user-defined support functions. OpenUserDefinedSupportDialog replaces it
        /// as a whole when its dialog is confirmed.
        /// </summary>
        private ObservableCollection<UserDefSupport.UserDefinedSupport> _userDefSupports;
      
        #endregion
        #endregion
        #region Functional Properties


        /// <summary>
        /// The bolt being edited. Every grid, tab flag and image is derived from it.
        /// </summary>
        public BoltDataLE selectedItem
        {
            get
            {
                return _selectedItem;
            }

            // When the value is null, only the notifications and the user-defined flag refresh
            // run; the generators and grids keep whatever they last built.
            set
            {
                _selectedItem = value;
                
                NotifyPropertyChanged("isSupportTypeComboEnabled");
                NotifyPropertyChanged("selectedBoltType");
                // Recomputes isUserDefinedEnabled from the current UserDefSupports; while the list
                // is still null (early in the constructor) this yields false.
                RefreshFilteredBoltTypes();

                // The four generators are rebuilt for the new bolt because each one captures the
                // bolt and the parent window when it is created.
                if (value != null)
                {
                    if (!string.IsNullOrEmpty(selectedItem?.GetUserDefinedBolt?.UserDefSupportID))
                    {
                        NotifyPropertyChanged("UserDefSupportID");
                    }
                    #region Generate functions that are tied to a specific BoltData type.
                    // Each Instantiate call also regenerates its grid at once, so the grids are
                    // filled before UpdateTabsAndProperties decides which tabs stay selected.
                    InstantiateGeneralPropertyGenerator();
                    InstantiatePulloutStrippingPropertyGenerator();
                    InstantiateShearPropertyGenerator();
                    InstantiateDesignPropertyGenerator();

                    #endregion

                    UpdateTabsAndProperties();
                }
            }
        }
        /// <summary>
        /// The getter reads straight from selectedItem, so it requires a non-null selectedItem.
        /// showUserDefined, showManufacturerLibrary and boltTypeImageSource all depend on it.
        /// </summary>
        public BoltType selectedBoltType
        {
            get
            {
                return selectedItem.BoltType;
            }
            // Changing the type switches which sub-bolt GetBoltByType returns, so all four
            // generators and grids are rebuilt afterwards and the view returns to the general tab.
            set
            {
                selectedItem.BoltType = value;
                // A user-defined bolt must point at a support function that exists. If its stored
                // ID matches no UUID in UserDefSupports, it is reset to the first entry. For
                // example, with UUIDs a and b and a stored ID c, the ID becomes a. With an empty
                // list the stored ID is left unchanged.
                if (selectedItem.BoltType == BoltType.USER_DEFINED_BOLT)
                {
                    string selected = ((UserDefinedBolt)selectedItem.GetBoltByType(BoltType.USER_DEFINED_BOLT)).UserDefSupportID;
                    bool exists = false;
                    // Linear scan by UUID that stops at the first match.
                    for (int i = 0; i < UserDefSupports.Count; i++)
                    {
                        if (UserDefSupports[i].UUID == selected)
                        {
                            exists = true;
                            break;
                        }
                    }

                    if (!exists && UserDefSupports.Count > 0)
                    {
                        ((UserDefinedBolt)selectedItem.GetBoltByType(BoltType.USER_DEFINED_BOLT)).UserDefSupportID = UserDefSupports[0].UUID;
                    }


                }
                // Forces the general tab, since the pullout or design tab may not exist for the
                // new type.
                generalTabSelected = true;
                InstantiateGeneralPropertyGenerator();
                InstantiatePulloutStrippingPropertyGenerator();
                InstantiateShearPropertyGenerator();
                InstantiateDesignPropertyGenerator();
                UpdateTabsAndProperties();

                NotifyPropertyChanged("selectedBoltType");
                NotifyPropertyChanged("showManufacturerLibrary");
                NotifyPropertyChanged("showUserDefined");
                NotifyPropertyChanged("boltTypeImageSource");
            }
        }


        /// <summary>
        /// True only when the selected bolt's type is USER_DEFINED_BOLT; it is re-notified from the
        /// selectedBoltType setter.
        /// </summary>
        public bool showUserDefined
        {
            get
            {
                return selectedBoltType == BoltType.USER_DEFINED_BOLT;
            }
        }

        /// <summary>
        /// Types missing from the visibility map are treated as having no manufacturer library. The
        /// constructor seeds every default type as false before deciding which ones to enable.
        /// </summary>
        public bool showManufacturerLibrary
        {
            get
            {
                if (BoltTypeManufacturerLibraryVisibility.TryGetValue(selectedBoltType, out bool result))
                {
                    return result;
                }
                else
                {
                    return false;
                }

            }
        }

        /// <summary>
        /// Raises change notifications for all three tab flags together, so a bound tab control
        /// re-reads the whole selection state.
        /// </summary>
        private void NotifyTabSelected()
        {
            NotifyPropertyChanged("generalTabSelected");
            NotifyPropertyChanged("pulloutTabSelected");
            NotifyPropertyChanged("designTabSelected");
        }

        /// <summary>
        /// Setting any one flag does not clear the others; the bound view is relied on to keep only
        /// one tab selected.
        /// </summary>
        public bool generalTabSelected
        {
            get
            {
                return generalTabSelected_;
            }
            set
            {

                generalTabSelected_ = value;
                NotifyTabSelected();
            }
        }

        public bool pulloutTabSelected
        {
            get
            {
                return pulloutTabSelected_;
            }
            set
            {
                pulloutTabSelected_ = value;
                NotifyTabSelected();
            }
        }

        /// <summary>
        /// Unlike the other two tab flags, this setter raises no change notification.
        /// </summary>
        public bool designTabSelected
        {
            get
            {
                return designTabSelected_;
            }
            set
            {
                designTabSelected_ = value;
            }
        }

        /// <summary>
        /// Maps each bolt type to the icon shown beside the type selector. It is virtual so
        /// subclasses can remap the images; the constructor calls it once.
        /// </summary>
        public virtual void setupImageDictionary()
        {
            image_dictionary[BoltType.FRICTION_BOLT] = "pack://application:,,,/JointBlock_UI;component/Icons/bolts/support_end_anchored.png";
            image_dictionary[BoltType.GROUTED_TIEBACK] = "pack://application:,,,/JointBlock_UI;component/Icons/bolts/support_grouted.png";
            image_dictionary[BoltType.GROUTED_TIEBACK_SOIL_NAIL] = "pack://application:,,,/JointBlock_UI;component/Icons/bolts/support_soil_nail.png";
            image_dictionary[BoltType.ROCTUBE] = "pack://application:,,,/JointBlock_UI;component/Icons/bolts/support_soil_nail.png";
            image_dictionary[BoltType.SQUARE_TURN_BAR] = "pack://application:,,,/JointBlock_UI;component/Icons/bolts/support_soil_nail.png";
            image_dictionary[BoltType.PIPE_CANOPY] = "pack://application:,,,/JointBlock_UI;component/Icons/bolts/support_micropile.png";
            image_dictionary[BoltType.USER_DEFINED_BOLT] = "pack://application:,,,/JointBlock_UI;component/Icons/bolts/support_user_defined.png";
        }

        /// <summary>
        /// Filled by setupImageDictionary; read only through boltTypeImageSource.
        /// </summary>
        protected Dictionary<BoltType, string> image_dictionary { get; set; } = new Dictionary<BoltType, string>();


        /// <summary>
        /// Looks up the icon for the current bolt type and falls back to a generic icon for types
        /// with no entry.
        /// </summary>
        public string boltTypeImageSource
        {
            get
            {

                if (image_dictionary.TryGetValue(selectedBoltType, out string value))
                {
                    return value;
                }
                else
                {
                    return "pack://application:,,,/RFCUserInterface;component/Icons/null.ico";
                }
            }
        }

        public string TensileMinText
        {
            get
            {
                return _tensileMinText;
            }

            set
            {
                _tensileMinText = value;
                NotifyPropertyChanged("TensileMinText");
            }
        }
        public string TensileMaxText
        {
            get
            {
                return _tensileMaxText;
            }

            set
            {
                _tensileMaxText = value;
                NotifyPropertyChanged("TensileMaxText");
            }
        }

        /// <summary>
        /// Enables the clear command only while the bolt has a manufacturer common type set,
        /// meaning one that is not an empty value, an empty string or null.
        /// </summary>
        public bool ClearManufacturerEnabled
        {
            get
            {
                return !CommonTypesDefinitions.isEmptyValueOrEmptyStringOrNull(selectedItem?.BoltTypeProps.CommonType);
            }
        }

        /// <summary>
        /// The header text depends only on the constructor flag, not on the bolt;
        /// RegenerateDesignGrid and UpdateTabsAndProperties re-notify it anyway.
        /// </summary>
        public virtual string DesignFactorTabHeader
        {
            get
            {
                if (_designStandardInUse)
                {
                  
                    return "Design Factors (Applied)";
                }
                else
                {
              
                    return "Design Factors (None)";
                }
            }
        }

        /// <summary>
        /// The design tab exists only when the sub-bolt for the current type implements
        /// IDesignFactors. The matching Regenerate method uses the same test before it fills its
        /// grid.
        /// </summary>
        public bool ShowDesignTab
        {
            get
            {
                return selectedItem is not null && selectedItem.GetBoltByType(selectedItem.BoltType) is IDesignFactors;
            }
        }

        /// <summary>
        /// Same rule as ShowDesignTab, but for IPulloutStripping.
        /// </summary>
        public bool ShowPulloutStrippingTab => selectedItem is not null && selectedItem.GetBoltByType(selectedItem.BoltType) is IPulloutStripping;

        /// <summary>
        /// Each generator is created with its Regenerate method as a callback, so it can refresh
        /// its own grid when linked values change.
        /// </summary>
        protected RFCPropertyGenerator _generalPropertyGenerator { get; set; } // Generates general property grid
        protected RFCPropertyGenerator _shearPropertyGenerator { get; set; } // Generates shear property grid
        protected RFCPropertyGenerator _pulloutPropertyGenerator { get; set; } // Generates pullout property grid
        protected RFCPropertyGenerator _designPropertyGenerator { get; set; } // Generates design factor tab

        /// <summary>
        /// The parent window is also the owner of every sub-dialog the generators open.
        /// </summary>
        public Window parent
        {
            get
            {
                return _parent;
            }
            // Assigning selectedItem to null and then back forces its setter to run again, which
            // rebuilds the generators so their dialog launchers use the new window. In the
            // constructor, selectedItem is still null at this point, so the round trip only
            // refreshes notifications.
            set
            {
                _parent = value;
                BoltDataLE temp = selectedItem;
                selectedItem = null;
                selectedItem = temp;
            }
        }

        #endregion
        #region Constructor
        //single item
        public BoltPropertyUCVM(Window _parent,
                                RFC.CAD3DProject proj,
                                IMaterialsLibraryProvider materialProvider,
                                IBoltPropertiesLibraryProvider boltPropertiesLibraryProvider,
                                bool designStandardInUse,
                                ICollectionView inUseBolts,
                                BoltDataLE selectedItem_ )
        {
            // Runs the parent setter before the project and providers are stored; with
            // selectedItem still null, that setter builds no generators.
            parent = _parent;
            inUseBoltIDs = new HashSet<string>();
            _project = proj;
            _materialsLibraryProvider = materialProvider;
            _boltPropertiesLibraryProvider = boltPropertiesLibraryProvider;
            _designStandardInUse = designStandardInUse;
            // To show all or specific common types.
            RFCApp rfcapp = System.Windows.Application.Current as RFCApp; // type convertor

            // This first assignment builds the generators before UserDefSupports exists, so
            // isUserDefinedEnabled comes out false here.
            selectedItem = selectedItem_;
            // The bolt type list is filled with the enum description text of each default type,
            // taken from a throwaway BlockJointBoltData; the view binds to these strings.
            FilteredBoltTypes.Clear(); 
            foreach (BoltDataLE bolt_types in inUseBolts.OfType<BoltDataLE>())
            {
                inUseBoltIDs.Add(bolt_types.ID);
            }
            foreach (BoltType type in new BlockJointBoltData(null).DefaultBoltTypes())
            {
                //to get the items to show up we need to initialize with them already.
                FilteredBoltTypes.Add(RFC.EnumViewConverter.GetEnumDescription(type));
                BoltTypeManufacturerLibraryVisibility[type] = false;
            }
            // The same in-use IDs are added a second time; the HashSet keeps one copy of each.
            foreach (BoltDataLE bolt_types in inUseBolts.OfType<BoltDataLE>())
            {
                inUseBoltIDs.Add(bolt_types.ID);
            }

            // Builds the working support list from the provider before the second assignment
            // below.
            _userDefSupports = new ObservableCollection<UserDefSupport.UserDefinedSupport>(_boltPropertiesLibraryProvider.UserDefinedSupportFunctions);

            // This second assignment runs the setter again now that UserDefSupports is populated,
            // so isUserDefinedEnabled reflects the provider's list.
            selectedItem = selectedItem_;
            // set default support type
            if (selectedItem is not null)
            {
                // A user-defined sub-bolt with a null, empty or whitespace support ID gets the
                // first available function's UUID. If no functions exist, the ID is left blank,
                // and ValidateParameters may then reject it.
                if (string.IsNullOrWhiteSpace((selectedItem as BlockJointBoltData)?.GetUserDefinedBolt?.UserDefSupportID))
                {
                    if (_userDefSupports.Any())
                    {
                        (selectedItem as BlockJointBoltData).GetUserDefinedBolt.UserDefSupportID = _userDefSupports.FirstOrDefault().UUID;
                    }
                }
            }

            #region Image source setup
            // The image map is filled only after both selectedItem assignments, so no image lookup
            // is needed before this point.
            setupImageDictionary();
            #endregion


            // Default view or all common types view
            if (!rfcapp.ShowAllCommonTypes)
            {
                // Without the show-all setting, only types whose description appears among the
                // enabled manufacturer common types get a manufacturer library.
                GetEnabledCommonTypes();
            }
            else
            {
                // Show all common types
                foreach (var type in BoltTypeManufacturerLibraryVisibility.Keys.ToList())
                {
                    // The keys are copied with ToList because the loop writes back into the same
                    // dictionary.
                    BoltTypeManufacturerLibraryVisibility[type] = true;
                }
            }


            // Opens the control on the general tab.
            generalTabSelected = true;
        }



        #endregion
        public bool isUserDefinedEnabled
        {
            get
            {
                return isUserDefinedEnabled_;
            }
            set
            {
                isUserDefinedEnabled_ = value;
                NotifyPropertyChanged("isUserDefinedEnabled");
            }
        }

        /// <summary>
        /// Despite its name, this only updates isUserDefinedEnabled; FilteredBoltTypes is not
        /// modified here. A null or empty support list gives false.
        /// </summary>
        private void RefreshFilteredBoltTypes()
        {
            
            // Hide or show user defined or other based on user functions defined.
            
            bool userDefinedNotExist = UserDefSupports == null ? true : !UserDefSupports.Any();
            isUserDefinedEnabled = !userDefinedNotExist;
            
          
        }

        /// <summary>
        /// Descriptions of the default bolt types, filled once by the constructor.
        /// </summary>
        public DelayedObservableCollection<string> FilteredBoltTypes { get; private set; } = new DelayedObservableCollection<string>();


        /// <summary>
        /// User Defined bolt supports.
        /// </summary>
        public ObservableCollection<UserDefSupport.UserDefinedSupport> UserDefSupports
        {
            get
            {
                return _userDefSupports;
            }
            set
            {
                _userDefSupports = value;
                NotifyPropertyChanged("UserDefSupports");
            }
        }

        #region Grid data setup
        /// <summary>
        /// Each grid collection is replaced as a whole on regeneration rather than edited in place,
        /// so bindings pick up a new instance with each change notification.
        /// </summary>
        public DelayedObservableCollection<DataGridDisplayProperty> generalPropertyGridItems
        {
            get;
            set;
        }

        public DelayedObservableCollection<DataGridDisplayProperty> pulloutStrippingPropertyGridItems
        {
            get;
            set;
        }

        public DelayedObservableCollection<DataGridDisplayProperty> shearPropertyGridItems
        {
            get;
            set;
        }
        public DelayedObservableCollection<DataGridDisplayProperty> designFactorGridItems
        {
            get;
            set;
        }

        /// <summary>
        /// Creates the general property generator
        /// </summary>
        private void InstantiateGeneralPropertyGenerator()
        {
            // Each grid uses a separate generator, but all four wrap the same bolt object and use
            // the USER filter.
            var bolt = selectedItem as BlockJointBoltData;
            _generalPropertyGenerator = new RFC3DPropertyGenerator((IRFCProperty)bolt,
                                                                 units,
                                                                 RegenerateGeneralGrid,
                                                                 new BoltPropertySubDialogLauncher(parent, _project, bolt, _materialsLibraryProvider),
                                                                 _project,
                                                                 true,
                                                                 RFC.eRFCPropertyTreeFilters.USER);


            // generate the grid
            RegenerateGeneralGrid();
        }

        /// <summary>
        /// When the link parameters change we need to update the grid
        /// </summary>
        public void RegenerateGeneralGrid()
        {
            // Unlike the other Regenerate methods, this one has no bolt-type condition, because
            // every bolt type has general properties.
            var bolt = selectedItem;
            if (_generalPropertyGenerator != null)
            {
                // The property tree is rebuilt from the bolt each time, so the grid reflects the
                // bolt's current values.
                var gridItems = _generalPropertyGenerator.GenerateDataGrid(bolt.buildGeneralTree(_project));
                // The property is cleared first and then given a fresh collection, so the old rows
                // are never mixed with the new ones.
                generalPropertyGridItems = null;
                generalPropertyGridItems = new DelayedObservableCollection<DataGridDisplayProperty>();
                generalPropertyGridItems.AddRange(gridItems);
                NotifyPropertyChanged("generalPropertyGridItems");
            }
        }

        /// <summary>
        /// Creates the pullout/stripping property generator
        /// </summary>
        private void InstantiatePulloutStrippingPropertyGenerator()
        {
            var bolt = selectedItem as BlockJointBoltData;
            _pulloutPropertyGenerator = new RFC3DPropertyGenerator(bolt,
                                                                 units,
                                                                 RegeneratePulloutStrippingGrid,
                                                                 new BoltPropertySubDialogLauncher(parent, _project, bolt, _materialsLibraryProvider), 
                                                                 _project,
                                                                 true,
                                                                 RFC.eRFCPropertyTreeFilters.USER);


            // generate the grid
            RegeneratePulloutStrippingGrid();
        }

        /// <summary>
        /// When the link parameters change we need to update the grid
        /// </summary>
        public void RegeneratePulloutStrippingGrid()
        {
            var bolt = selectedItem as BlockJointBoltData;
            // When the current sub-bolt does not implement IPulloutStripping, the previous grid
            // collection is left as it was; ShowPulloutStrippingTab hides the tab in that case.
            if (_pulloutPropertyGenerator != null && bolt.GetBoltByType(bolt.BoltType) is IPulloutStripping)
            {
                var gridItems = _pulloutPropertyGenerator.GenerateDataGrid(bolt.buildPulloutStrippingTree(_project));
                pulloutStrippingPropertyGridItems = null;
                pulloutStrippingPropertyGridItems = new DelayedObservableCollection<DataGridDisplayProperty>();
                pulloutStrippingPropertyGridItems.AddRange(gridItems);
                NotifyPropertyChanged("pulloutStrippingPropertyGridItems");
            }
        }

        /// <summary>
        /// Creates the shear property generator
        /// </summary>
        private void InstantiateShearPropertyGenerator()
        {
            var bolt = selectedItem as BlockJointBoltData;
            _shearPropertyGenerator = new RFC3DPropertyGenerator(bolt,
                                                                 units,
                                                                 RegenerateShearGrid,
                                                                 new BoltPropertySubDialogLauncher(parent, _project, bolt, _materialsLibraryProvider), 
                                                                 _project,
                                                                 true,
                                                                 RFC.eRFCPropertyTreeFilters.USER);


            // generate the grid
            RegenerateShearGrid();
        }

        /// <summary>
        /// When the link parameters change we need to update the grid
        /// </summary>
        public void RegenerateShearGrid()
        {
            var bolt = selectedItem as BlockJointBoltData;
            // Filled only for sub-bolts that implement IShearBolt; otherwise the last shear grid
            // stays in place.
            if (_shearPropertyGenerator != null && bolt.GetBoltByType(bolt.BoltType) is IShearBolt)
            {
                var gridItems = _shearPropertyGenerator.GenerateDataGrid(bolt.buildShearTree(_project));
                shearPropertyGridItems = null;
                shearPropertyGridItems = new DelayedObservableCollection<DataGridDisplayProperty>();
                shearPropertyGridItems.AddRange(gridItems);
                NotifyPropertyChanged("shearPropertyGridItems");
            }
        }

        /// <summary>
        /// Generates the property generator for the design factors frame.
        /// </summary>
        private void InstantiateDesignPropertyGenerator()
        {
            // Unlike the other three, this generator is reused while it still wraps the same bolt
            // object, and it is created with no sub-dialog launcher.
            var bolt = selectedItem as BlockJointBoltData;
            if (_designPropertyGenerator is null || _designPropertyGenerator.Property != bolt)
            {
                _designPropertyGenerator = new RFC3DPropertyGenerator((IRFCProperty)bolt,
                                                                 units,
                                                                 RegenerateDesignGrid,
                                                                 null, _project,
                                                                 true,
                                                                 RFC.eRFCPropertyTreeFilters.USER);
            }

            // Regenerates even when the generator is reused, because the bolt type may have
            // changed.
            RegenerateDesignGrid();
        }

        /// <summary>
        /// Fills the design grid only for IDesignFactors sub-bolts, but always re-notifies the tab
        /// header.
        /// </summary>
        public void RegenerateDesignGrid()
        {
            var bolt = selectedItem as BlockJointBoltData;
            if (_designPropertyGenerator != null && bolt.GetBoltByType(bolt.BoltType) is IDesignFactors)
            {
                var gridItems = _designPropertyGenerator.GenerateDataGrid(bolt.buildDesignFactorTree(_project));
                designFactorGridItems = null;
                designFactorGridItems = new DelayedObservableCollection<DataGridDisplayProperty>();
                designFactorGridItems.AddRange(gridItems);
                NotifyPropertyChanged("designFactorGridItems");
            }
            NotifyPropertyChanged("DesignFactorTabHeader");
        }
        #endregion
       
        /// <summary>
        /// Read from the project on every access, so the grids follow the project's current unit
        /// setting.
        /// </summary>
        public Units units
        {
            get
            {
                return _project.GetUnits();
            }
        }

        /// <summary>
        /// Always false, so the bound support type combo stays disabled.
        /// </summary>
        public bool isSupportTypeComboEnabled
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// The dialog edits clones of the support functions. The live list changes only when the
        /// dialog reports a positive ModelessResult; if it is cancelled, all edits are dropped.
        /// </summary>
        private void OpenUserDefinedSupportDialog(bool edit)
        {
            var temp_functions = new ObservableCollection<UserDefSupport.UserDefinedSupport>();
            foreach (var item in UserDefSupports)
            {
                temp_functions.Add(item.clone() as UserDefSupport.UserDefinedSupport);
            }
            
            string selected;
            // Only a user-defined bolt passes its current support ID as the preselection; every
            // other type passes an empty string.
            if (selectedItem.BoltType == BoltType.USER_DEFINED_BOLT)
            {
                selected = ((UserDefinedBolt)selectedItem.GetBoltByType(BoltType.USER_DEFINED_BOLT)).UserDefSupportID;
            }
            else
            {
                selected = "";
            }
      
            UserDefinedSupportWindow dialog = new UserDefinedSupportWindow(parent, temp_functions, selected, units, edit);
            dialog.ShowDialog();
            // ShowDialog blocks until the window closes, so the result is read after the user has
            // finished.
            if (dialog.ModelessResult)
            {
                // On confirmation, the edited clones replace the list, the chosen function is
                // stored on the user-defined sub-bolt, and the bolt type is switched to
                // user-defined. Only the general grid is regenerated afterwards.
                UserDefSupports = temp_functions;
                RefreshFilteredBoltTypes();
                ((UserDefinedBolt)selectedItem.GetBoltByType(BoltType.USER_DEFINED_BOLT)).UserDefSupportID = dialog.SelectedFunctionID;
                selectedItem.BoltType = BoltType.USER_DEFINED_BOLT;
                RegenerateGeneralGrid();

            }
        }

        /// <summary>
        /// Re-notifies every property that depends on the bolt type, then moves the selection to
        /// the general tab if the tab currently selected has just been hidden.
        /// </summary>
        private void UpdateTabsAndProperties()
        {
            NotifyPropertyChanged("ClearManufacturerEnabled");
            NotifyPropertyChanged("ShowPulloutStrippingTab");
            NotifyPropertyChanged("ShowDesignTab");
            NotifyPropertyChanged("DesignFactorTabHeader");
            if ((!ShowPulloutStrippingTab && pulloutTabSelected) || (!ShowDesignTab && designTabSelected))
            {
                generalTabSelected = true;
            }
        }
        #region Manufacturer
        /// <summary>
        /// Compares the enum description of each bolt type with the enabled common type strings. A
        /// type whose description is null keeps its current flag.
        /// </summary>
        private void GetEnabledCommonTypes()
        {
            // The library is initialized before the collection is created and queried.
            EnabledManufacturersCollection.InitializeLibrary();
            EnabledManufacturersCollection enabledmanufac = new EnabledManufacturersCollection();
            var commontypes = enabledmanufac.GetCommonTypesEnabled();

            foreach (var type in BoltTypeManufacturerLibraryVisibility.Keys.ToList())
            {
                string desc = RFC.EnumViewConverter.GetEnumDescription(type);
                if (desc != null)
                {
                    BoltTypeManufacturerLibraryVisibility[type] = commontypes.Any(x => x == desc);
                }
            }
        }

        #endregion
        #region ICanValidateWithErrors Interface Implementation
        /// <summary>
        /// Rejects only a user-defined bolt whose support ID equals the empty string; any other
        /// bolt passes with an empty message.
        /// </summary>
        public bool ValidateParameters(out string errorMsg)
        {
            errorMsg = "";

            // if its a user defined bolt, must force user to select an actual user defined bolt type.
            if (selectedItem is BlockJointBoltData && (selectedItem as BlockJointBoltData).BoltType == BoltType.USER_DEFINED_BOLT && (selectedItem as BlockJointBoltData).GetUserDefinedBolt.UserDefSupportID == string.Empty)
            {
                errorMsg = "User defined function not defined";
                return false;
            }


            return true;
        }
        #endregion
        #region IGeneratedUserControlViewModel Interface Implementation
        /// <summary>
        /// Run once right after constructor (in view.xaml before UC is shown)
        /// </summary>
        /// <param name="args"></param>
        public void Initialize(object[] args)
        {
            // Each BoltDataLE argument replaces the selection and triggers a full property
            // refresh, so the last such argument wins. Arguments of other types are ignored.
            foreach (var arg in args)
            {
                if (arg is BoltDataLE)
                {
                    selectedItem = arg as BoltDataLE;
                    NotifyAllPropertiesChanged();
                }
            }

        }

        #endregion

        #region Commands
        #region LoadManufacturer
        /// <summary>
        /// The command is created on first access and cached, so bindings always get the same
        /// instance.
        /// </summary>
        private RelayCommand _LoadManufacturerCommand;
        /// <summary>
        /// Load the manufacturer library
        /// </summary>
        public ICommand LoadManufacturerCommand
        {
            get
            {
                return _LoadManufacturerCommand ?? (_LoadManufacturerCommand = new RelayCommand(p => OnLoadManufacturer()));
            }
        }
        /// <summary>
        /// Opens the manufacturer library for the bolt's type and copies the chosen anchor's values
        /// into the bolt. Whatever the outcome, all grids and tabs are refreshed afterwards.
        /// </summary>
        private void OnLoadManufacturer()
        {
            var selectedBolt = selectedItem as BlockJointBoltData;
            // select bolt from library

            bool? showdialog; // nullable type.  Null means the user closed the window, false means that the user canceled, true means that the user clicked ok. 
            // Only grouted tieback and square turn bar bolts open a library; every other type
            // falls through and changes nothing.
            switch (selectedBolt.BoltType)
            {
                case BoltType.GROUTED_TIEBACK:
                case BoltType.SQUARE_TURN_BAR:

                    // The dialog box
                    SolveTorGroutedTiebackSoilNailManufacturerLibraryViewModel libraryViewModel = new SolveTorGroutedTiebackSoilNailManufacturerLibraryViewModel(_project, selectedBolt.BoltTypeProps.CommonType);
                    // The library view model starts from the bolt's current common type, so the
                    // dialog can open on the existing selection.
                    ManufacturerLibraryWindow manufacdialog = new ManufacturerLibraryWindow(parent, EnumViewConverter.GetEnumDescription(selectedBolt.BoltType), libraryViewModel, 630);
                    showdialog = manufacdialog.ShowDialog();

                    // Values are copied only when the dialog returned a value, its ModelessResult
                    // is true and the chosen anchor has a designation.
                    if (showdialog.HasValue && manufacdialog.ModelessResult && libraryViewModel.CurrentAnchor.Designation != null)
                    {
                        // update the bolt type with the newly selected values        
                        selectedBolt.BoltTypeProps.CommonType = libraryViewModel.CurrentAnchor.GUID; // the selected common type
                        selectedBolt.BoltTypeProps.ShortCommonType = libraryViewModel.CurrentAnchor.Designation; // the selected common type
                        selectedBolt.BoltTypeProps.CommonTypeTooltip = $"{libraryViewModel.SelectedManufacturer.ItemText} - {libraryViewModel.CurrentAnchor.Type} - {libraryViewModel.CurrentAnchor.Designation}";

                        // Tensile and plate capacity are copied only when the sub-bolt implements
                        // the matching interface.
                        ITensileCapacity tensileBoltTypeProps = selectedBolt.BoltTypeProps as ITensileCapacity;
                        if (tensileBoltTypeProps != null)
                        {
                            // double.Parse uses the current culture and throws on text it cannot
                            // parse.
                            tensileBoltTypeProps.TensileCapacity = double.Parse(libraryViewModel.CurrentGroutedTieback.Capacity);
                        }

                        IPlateCapacity plateCapacityBoltTypeProps = selectedBolt.BoltTypeProps as IPlateCapacity;
                        if (plateCapacityBoltTypeProps != null)
                        {
                            plateCapacityBoltTypeProps.PlateCapacity = libraryViewModel.resultingPlateCapacity;
                        }
                    }
                    break;
                default:
                    break; //no library for cablebolt so break and store what the user typed in.
            }
            // Refreshing happens even when the dialog was cancelled or the type has no library.
            NotifyPropertyChanged("ClearManufacturerEnabled");
            RegenerateGeneralGrid();
            RegeneratePulloutStrippingGrid();
            RegenerateShearGrid();
            RegenerateDesignGrid();
            UpdateTabsAndProperties();
        }

        #endregion

        #region Clear Manufacturer
        /// <summary>
        /// Lazily created and cached, like the other commands.
        /// </summary>
        private RelayCommand _ClearManufacturerCommand;
        /// <summary>
        /// Clear the manufacturer library
        /// </summary>
        public ICommand ClearManufacturerCommand
        {
            get
            {
                return _ClearManufacturerCommand ?? (_ClearManufacturerCommand = new RelayCommand(p => OnClearManufacturer()));
            }
        }
        /// <summary>
        /// Resets the three common type fields to NONE_SELECTED, which turns
        /// ClearManufacturerEnabled false again.
        /// </summary>
        private void OnClearManufacturer()
        {
            // Acts on the sub-bolt for the current bolt type only; the sub-bolts of other types
            // keep their common types.
            var bolt = selectedItem.GetBoltByType(selectedItem.BoltType);
            bolt.CommonType = CommonTypesDefinitions.NONE_SELECTED;
            bolt.ShortCommonType = CommonTypesDefinitions.NONE_SELECTED;
            bolt.CommonTypeTooltip = CommonTypesDefinitions.NONE_SELECTED;
            NotifyPropertyChanged("ClearManufacturerEnabled");
        }

        #endregion

        #region Edit User Defined Support
        /// <summary>
        /// Opens the support function dialog in edit mode; it is cached like the other commands.
        /// </summary>
        private RelayCommand _EditUserDefSupportCommand;
        public ICommand EditUserDefSupportCommand
        {
            get
            {
                return _EditUserDefSupportCommand ?? (_EditUserDefSupportCommand = new RelayCommand(p => OnEditSupportType()));
            }
        }

        private void OnEditSupportType()
        {
            OpenUserDefinedSupportDialog(true);
        }

        #endregion
        #endregion
    }
    #region Classes required for this

    /// <summary>
    /// Property view model that overrides what the tree looks like
    /// </summary>
    public class SolveTorGroutedTiebackSoilNailPropertyViewModel : GroutedTiebackSoilNailPropertyViewModel
    {
        /// <summary>
        /// Adds no state of its own; it passes the template and collection straight to the base
        /// class.
        /// </summary>
        public SolveTorGroutedTiebackSoilNailPropertyViewModel(GroutedTiebackSoilNailPropertiesLibraryTemplate other, GroutedTiebackSoilNailPropertiesCollection properties)
            : base(other, properties)
        {
        }
        /// <summary>
        /// Builds a tree with only two root nodes, both under the SYSTEM filter, so the
        /// manufacturer dialog shows capacity and plate capacity for the chosen anchor.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(Capacity), RFC.eRFCPropertyTreeFilters.SYSTEM);
            tree.AddNodeToRoot(nameof(PlateCapacity), RFC.eRFCPropertyTreeFilters.SYSTEM);
            return tree;
        }
    }
    /// <summary>
    /// So we can override what type of property viewmodel is created
    /// so that users can't edit data in the library via this.
    /// </summary>
    public class SolveTorGroutedTiebackSoilNailManufacturerLibraryViewModel : GroutedTiebackSoilNailManufacturerLibraryViewModel
    {
        /// <summary>
        /// Passes false and two empty strings to the base constructor along with the project and
        /// the starting common type.
        /// </summary>
        public SolveTorGroutedTiebackSoilNailManufacturerLibraryViewModel(IStagedProject proj, string commonType) : base(proj, false, commonType, string.Empty, string.Empty) { }
        /// <summary>
        /// Substitutes the reduced property view model when the anchor is built from a common type.
        /// </summary>
        protected override void SetCurrentAnchorFromCommonType()
        {
            // With no common type, CurrentAnchor is left as it was.
            if (common_type != null)
            {
                CurrentAnchor = new SolveTorGroutedTiebackSoilNailPropertyViewModel(propertyCol.GetTemplate(common_type), propertyCol);
            }
        }
    }
    #endregion
}
