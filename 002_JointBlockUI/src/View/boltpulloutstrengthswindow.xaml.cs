/*
 * Edits per-material pullout strength overrides for a bolt in a grid of copied rows, and writes
 * them back to the bolt only on a validated OK. The constructor builds a default message from
 * whichever strength interface the bolt implements, loads the material list, copies the bolt's
 * rows that can be matched to a material, and falls back to one default row. Grid columns are
 * filtered and relabelled as they are generated, and the material column becomes a combo box. OK
 * rejects duplicate materials, replaces the bolt's list with rows whose soil index syncs to a
 * material ID, then closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using JointBlock_Model;
using RFC;
using RFC.UserInterface;

namespace JointBlock_UI.View
{
    /// <summary>
    /// Interaction logic for BoltPulloutStrengthsWindow.xaml
    /// </summary>
    public partial class BoltPulloutStrengthsWindow : ModelessWindow
    {
        /// <summary>
        /// The bolt being edited; its anchor_pullout_strengths list is replaced only in
        /// customOkayButtonHandler.
        /// </summary>
        private BoltDataLE _bolt;
        private Units _units;
        /// <summary>
        /// Filled once from the materials library and used both as the combo box source and to map
        /// rows between soil index and material ID.
        /// </summary>
        private List<MaterialData> _materials;
        /// <summary>
        /// Registered as a dependency property so the grid binding updates when the collection
        /// instance is replaced.
        /// </summary>
        public static DependencyProperty PulloutStrengthsProperty = DependencyProperty.Register("PulloutStrengths", typeof(DelayedObservableCollection<AnchorPulloutStrength>), typeof(BoltPulloutStrengthsWindow));
        public BoltPulloutStrengthsWindow(Window parent, Units units, IMaterialsLibraryProvider materialsLibraryProvider, BoltDataLE bolt)
            :base(parent, true)
        {
            StringBuilder defaultsMessageBuilder = new StringBuilder();
            // IAdhesion is tested first, so a bolt implementing both interfaces gets the adhesion
            // wording. A bolt implementing neither gets only the trailing sentence.
            if (bolt is IAdhesion parameters)
            {
                defaultsMessageBuilder.AppendFormat("An adhesion of {0} {1} and a friction angle of {2} degrees",
                    parameters.Adhesion, units.pressure(), bolt.GetFrictionAngle());
            }
            else if (bolt is IBondStrength strengthParameters)
            {
                defaultsMessageBuilder.AppendFormat("A bond strength of {0} {1}/{2}", strengthParameters.BondStrength, units.force(), units.length());
            }
            defaultsMessageBuilder.Append(" (entered in previous dialog) will be used, except for the materials that are listed here");
            DefaultsMessage = defaultsMessageBuilder.ToString();
            this.DataContext = this;
            _units = units;
            _bolt = bolt;
            // Must run before the copy loop below, which looks up Materials to sync each row's ID
            // with its soil index.
            initComboBoxSources(materialsLibraryProvider);

            PulloutStrengths = new DelayedObservableCollection<AnchorPulloutStrength>();
            foreach (var boltPulloutStrength in bolt.anchor_pullout_strengths)
            {
                // The rows are copies, so edits reach the bolt only through OK.
                var pulloutStrength = new AnchorPulloutStrength(boltPulloutStrength.BondStrength, boltPulloutStrength.Adhesion, boltPulloutStrength.FrictionAngle,
                    boltPulloutStrength.soil_index, boltPulloutStrength.FrictionFactor, boltPulloutStrength.CoefficientOfInteraction) { MaterialID = boltPulloutStrength.MaterialID };
                // Rows whose material cannot be matched are dropped here and never reach the grid.
                if (pulloutStrength.SyncIDWithSoilIndex(Materials.Cast<PropertyData>().ToList()))
                {
                    PulloutStrengths.Add(pulloutStrength);
                }
            }

            // Guarantees at least one row: the bolt's own defaults assigned to soil index 0.
            if (PulloutStrengths.Count == 0)
            {
                PulloutStrengths.Add(new AnchorPulloutStrength(
                    bolt.GetBondStrength(),
                    bolt.GetAdhesion(),
                    bolt.GetFrictionAngle(),
                    0,
                    0));
            }
            // Called last so the bindings see the finished message, material list and row
            // collection.
            InitializeComponent();
        }

        public string DefaultsMessage { get; set; }
        public string adhesion_header
        {
            get
            {
                return $"Adhesion ({_units.pressure()})";
            }
        }

        public string bond_strength_header
        {
            get
            {
                return $"Bond Strength ({_units.force()}/{_units.length()})";
            }
        }

        public List<MaterialData> Materials
        {
            get
            {
                return _materials;
            }
            set
            {
                _materials = value;
            }
        }
        /// <summary>
        /// Every column starts cancelled and is re-enabled only if its display name is in
        /// AllowedEntries. Adhesion and friction angle then depend on ShowAdhesionOrFrictionAngle,
        /// bond strength on ShowBondStrength, and friction factor and coefficient of interaction
        /// are always hidden. The Material column is swapped for a template column from the
        /// MaterialComboBoxTemplate resource and moved to the first position.
        /// </summary>
        private void dataGridGeneratingColumns(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            string columnHeader = ComponentModelUtilities.GetPropertyDisplayName(e.PropertyDescriptor);
            if (!string.IsNullOrEmpty(columnHeader))
            {
                e.Column.Header = columnHeader;
            }
            e.Cancel = true;
            if (AnchorPulloutStrength.AllowedEntries.Contains(columnHeader))
            {
                e.Cancel = false;
                if(columnHeader == "Adhesion")
                {
                    if(!_bolt.ShowAdhesionOrFrictionAngle()) e.Cancel = true;
                        
                    e.Column.Header = adhesion_header;
                }
                else if(columnHeader == "Bond Strength")
                {
                    if (!_bolt.ShowBondStrength()) e.Cancel = true;
                    e.Column.Header = bond_strength_header;
                }
                else if(columnHeader == "Friction Angle")
                {
                    if (!_bolt.ShowAdhesionOrFrictionAngle()) e.Cancel = true;
                    e.Column.Header = "Friction Angle (°)";
                }
                else if(columnHeader == "Friction Factor")
                {
                    e.Cancel = true;
                }
                else if(columnHeader == "Coefficient of Interaction")
                {
                    e.Cancel = true;
                }
                else if(columnHeader == "Material")
                {
                    e.Cancel = false;
                    var newColumn = new DataGridTemplateColumn();
                    newColumn.CellTemplate = (DataTemplate)Resources["MaterialComboBoxTemplate"];
                    newColumn.CellEditingTemplate = (DataTemplate)Resources["MaterialComboBoxTemplate"];
                    newColumn.Header = e.Column.Header;
                    e.Column = newColumn;
                    e.Column.DisplayIndex = 0;
                }
            }
        }
        /// <summary>
        /// Appends rather than replaces, creating the list first if needed; it is called once, from
        /// the constructor.
        /// </summary>
        private void initComboBoxSources(IMaterialsLibraryProvider materialsLibraryProvider)
        {
            if (Materials == null) Materials = new List<MaterialData>();
            foreach (MaterialData material in materialsLibraryProvider.MaterialsLibrary)
            {
                Materials.Add(material);
            }
        }

        public RFC.DelayedObservableCollection<AnchorPulloutStrength> PulloutStrengths
        {
            get
            {
                return (DelayedObservableCollection<AnchorPulloutStrength>)GetValue(PulloutStrengthsProperty);
            }
            set
            {
                SetValue(PulloutStrengthsProperty, value);
            }
        }

        /// <summary>
        /// The new row takes the soil index after the last row's, clamped to the last material.
        /// With 3 materials and a last row at index 1 the new row gets 2; if the last row is
        /// already at 2, 3 is clamped back to 2.
        /// </summary>
        public virtual void addButtonHandler(object sender, RoutedEventArgs args)
        {
            int materialIndex = 0;
            if (PulloutStrengths.Count > 0)
            {
                materialIndex = PulloutStrengths[PulloutStrengths.Count - 1].soil_index + 1;
            }
            if (materialIndex >= Materials.Count)
            {
                materialIndex = Materials.Count - 1;
            }
            PulloutStrengths.Add(new AnchorPulloutStrength(
                _bolt.GetBondStrength(), 
                _bolt.GetAdhesion(), 
                _bolt.GetFrictionAngle(),
                materialIndex,
                0,
                0));
        }

        /// <summary>
        /// Removes the selected rows by index, then refreshes the grid so it redraws.
        /// </summary>
        public virtual void deleteButtonHandler(object sender, RoutedEventArgs args)
        {
            PulloutStrengths.DeleteIndexedItems(PulloutStrengthsGrid.GetSelectedRowsHashSet());
            PulloutStrengthsGrid.Items.Refresh();
        }

        /// <summary>
        /// The dictionary acts as a set of soil indices already seen. With rows at indices 0, 1, 0
        /// the third row is a duplicate, so an error notification opens at the grid's top-left
        /// screen point and validation fails.
        /// </summary>
        private bool ValidateData()
        {
            Dictionary<int, bool> soilIndices = new Dictionary<int, bool>();
            bool ignored = false;
            foreach (var pulloutStrength in (IList<AnchorPulloutStrength>)PulloutStrengths)
            {
                if(!soilIndices.TryGetValue(pulloutStrength.soil_index, out ignored))
                {
                    soilIndices.Add(pulloutStrength.soil_index, ignored);
                }
                else
                {
                    NotificationWindow window = new NotificationWindow(PulloutStrengthsGrid.PointToScreen(new Point(0, 0)), 
                        "Only one custom definition is allowed per material.", this, "Error", false, false, true);
                    window.Show();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Nothing changes unless validation passes. The bolt's list is then cleared and refilled
        /// with the row objects themselves. A row whose soil index cannot be synced to a material
        /// ID is silently left out.
        /// </summary>
        public void customOkayButtonHandler(object sender, EventArgs args)
        {
            if (ValidateData())
            {
                _bolt.anchor_pullout_strengths.Clear();
                foreach (var pulloutStrength in (PulloutStrengths as IList<AnchorPulloutStrength>))
                {
                    if (pulloutStrength.SyncSoilIndexWithID(Materials.Cast<PropertyData>().ToList()))
                    {
                        _bolt.anchor_pullout_strengths.Add(pulloutStrength);
                    }
                }
                Okay();
            }
        }

        /// <summary>
        /// Closes without touching the bolt, so all grid edits are discarded.
        /// </summary>
        public void customCancelButtonHandler(object sender, EventArgs args)
        {
            Cancel();
        }
    }
}
