/*
 * Edits per-material joint shear strength in a grid dialog. Each row view model wraps one
 * MaterialDependentShearStrength, looks up its material by ID in a shared list, and lists the
 * binding paths and headers of the strength properties for the current strength type. The dialog
 * view model builds rows from existing entries whose material is available and whose property
 * object matches that type, adds a default row when none remain, and derives the grid columns from
 * the first row. Add and delete commands change the row collection, and OnOkay checks for empty,
 * duplicate-material and out-of-range rows before closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;

namespace JointBlock_UI.ViewModel
{
    public class MaterialDependentShearStrengthVM : ICanValidateWithError
    {
        public MaterialDependentShearStrengthVM(Units units, IList<PropertyData> matProperties, JointBlock_Model.JointStrengthType jointStrengthType, JointBlock_Model.MaterialDependentShearStrength shearStrength_)
        {
            shearStrength = shearStrength_;
            materialList = matProperties;
            // Maps each strength type to the property names it uses; the lookups below require
            // jointStrengthType to be a key.
            var pcat = JointBlock_Model.strength.GetMatStrengthPropertiesDict(shearStrength_.jointStrengthProperties);
            strengthProps = new List<string>(pcat[jointStrengthType].Count);
            strengthPropHeaders = new List<string>(pcat[jointStrengthType].Count);
            // Paths are rooted at this row, so a name s becomes
            // "shearStrength.jointStrengthProperties.s" for the grid to bind through.
            string pProp = "shearStrength.jointStrengthProperties";
            foreach (var s in pcat[jointStrengthType])
            {
                strengthProps.Add(pProp + "." + s);
                var p = shearStrength.jointStrengthProperties?.GetType().GetProperty(s);
                if (p != null)
                {
                    var header = RFCPropertyGenerator.GetHeaderStringForNode(p, units);
                    strengthPropHeaders.Add(header ?? string.Empty);
                }
                else
                { 
                    // An empty header is still added when the property is missing, so
                    // strengthPropHeaders stays the same length as strengthProps; the dialog's
                    // column setup checks this.
                    strengthPropHeaders.Add(string.Empty);
                }
            }
        }

        /// <summary>
        /// Checks each strength property against the range given in its DisplayPropertyAttribute;
        /// errorMsg stays empty when all pass.
        /// </summary>
        public bool ValidateParameters(out string errorMsg)
        {
            errorMsg = string.Empty;
            foreach (var p in strengthProps)
            {
                // Any of the reflection exceptions caught below skips just this property instead
                // of failing validation.
                try
                {
                    // Re-derives the property from the last path segment, so
                    // "shearStrength.jointStrengthProperties.s" gives s.
                    var prop = shearStrength.jointStrengthProperties?.GetType().GetProperty(p.Substring(p.LastIndexOf(".") + 1));
                    var attr = (prop != null) ? prop.GetCustomAttribute<DisplayPropertyAttribute>() : null;
                    if (attr != null)
                    {
                        var val = prop.GetValue(shearStrength.jointStrengthProperties);
                        System.Windows.Controls.ValidationRule vr = null;
                        // Only int and double values get a range rule; any other type leaves vr
                        // null and passes.
                        if (val is int)
                        {
                            vr = new IntRangedValidationRule(attr.rangeString, shearStrength.jointStrengthProperties);
                        }
                        else if (val is Double)
                        {
                            vr = new DoubleRangedValidationRule(attr.rangeString, shearStrength.jointStrengthProperties);
                        }

                        System.Windows.Controls.ValidationResult result = vr?.Validate(val?.ToString(), null);

                        if (result != null && result != System.Windows.Controls.ValidationResult.ValidResult)
                        {
                            // Stops at the first failure with a message of the form "PropertyName:
                            // reason".
                            errorMsg = string.Format("{0}: {1}", prop.Name, result.ErrorContent as string);
                            return false;
                        }
                    }
                }
                catch (ArgumentNullException)
                {
                    // pass.. move on
                }
                catch (ArgumentOutOfRangeException)
                {
                    // pass.. move on
                }
                catch (System.Reflection.AmbiguousMatchException)
                {
                    // pass.. move on
                }
            }
            return true;
        }

        public JointBlock_Model.MaterialDependentShearStrength shearStrength { get; private set; }
        public List<string> strengthProps { get; }
        public List<string> strengthPropHeaders { get; }
        public IList<PropertyData> materialList { get; private set; }
        /// <summary>
        /// Finds the row's material by MaterialDataID; returns null when no entry matches or the
        /// match is not a MaterialData.
        /// </summary>
        public JointBlock_Model.MaterialData materialData
        {
            get
            {
                var md = materialList?.Where(x => x.ID == shearStrength.MaterialDataID).FirstOrDefault();
                return md as JointBlock_Model.MaterialData;
            }

            set
            {
                // Stores only the ID of the matching list entry, and only when it differs from the
                // current one.
                var newPropObject = materialList?.Where(x => x.ID == value.ID).FirstOrDefault();
                if (newPropObject.ID != shearStrength.MaterialDataID)
                {
                    shearStrength.MaterialDataID = newPropObject.ID;
                }
            }
        }
    }

    public class JointStrengthMaterialDependentUCVM : DialogViewModelBase, IResizableDialogViewModel
    {
        /// <summary>
        /// Describes one grid column: the row path it binds to and its header text.
        /// </summary>
        public class Column : BindableBase
        {
            public Column(string fieldname, string header)
            {
                FieldName = fieldname;
                Header = header;
            }

            public string FieldName { get; }
            public string Header { get; }
        }

        /// <summary>
        /// The material column, which carries the list offered as choices; the template selector
        /// gives it its own template.
        /// </summary>
        public class PropertyColumn : Column
        {
            public PropertyColumn(string fieldname, string header, IList<PropertyData> source)
                : base(fieldname, header)
            {
                Source = source;
            }

            public IList<PropertyData> Source { get; }
        }

        /// <summary>
        /// Filled once in the constructor: the material column first, then one column per strength
        /// property.
        /// </summary>
        public ObservableCollection<Column> Columns { get; private set; } = new ObservableCollection<Column>();
        private Units units;
        private JointBlock_Model.strength currentStrength;
        private JointBlock_Model.JointStrengthType jointStrengthType { get; set; }
        public override string DefaultTitle => "Material Dependent Shear Strength Properties";
        public bool isResizable => true;
        public double DialogWidth => 620;
        public double DialogHeight => 300;

        /// <summary>
        /// The dialog's own list, so adding to or removing from the caller's list later does not
        /// change it.
        /// </summary>
        public List<PropertyData> materialPropertyList { get; set; } = new List<PropertyData>();

        public DelayedObservableCollection<MaterialDependentShearStrengthVM> materialDependentList { get; set; } = new DelayedObservableCollection<MaterialDependentShearStrengthVM>();

        public List<MaterialDependentShearStrengthVM> selectedMaterialDependentList { get; set; } = new List<MaterialDependentShearStrengthVM>();

        public JointStrengthMaterialDependentUCVM(Units units_, JointBlock_Model.strength currentStrength_, JointBlock_Model.JointStrengthType jointStrengthType_, IList<PropertyData> matProperties, IList<JointBlock_Model.MaterialDependentShearStrength> existingMaterialDependentList)
        {
            jointStrengthType = jointStrengthType_;
            units = units_;
            currentStrength = currentStrength_;
            if (matProperties != null && matProperties.Count > 0)
            {
                materialPropertyList.AddRange(matProperties);
            }

            if (existingMaterialDependentList != null && existingMaterialDependentList.Count > 0)
            {
                for (int i = 0; i < existingMaterialDependentList.Count; i++)
                {
                    var mdss = existingMaterialDependentList[i];
                    // An existing entry is kept only if its material is still available and its
                    // property object has exactly the runtime type mapped for this strength type;
                    // other entries are left out of the dialog.
                    if (materialPropertyList.Any(x => x.ID == mdss.MaterialDataID) && mdss.jointStrengthProperties.GetType() == JointBlock_Model.strength.StrengthTypeToType[jointStrengthType])
                    {
                        materialDependentList.Add(new MaterialDependentShearStrengthVM(units, matProperties, jointStrengthType, mdss));
                    }
                }
            }

            if (materialDependentList.Count == 0)
            {
                // Seeds one row with the first material's ID, or null when there are no materials,
                // and passes the current strength by reference.
                materialDependentList.Add(new MaterialDependentShearStrengthVM(units, matProperties, jointStrengthType, new JointBlock_Model.MaterialDependentShearStrength(units, materialPropertyList.FirstOrDefault()?.ID, ref currentStrength)));
            }


            Columns.Add(new PropertyColumn("materialData", "Material Property", materialPropertyList));
            var first = materialDependentList.FirstOrDefault();
            // All rows share one strength type, so the first row's paths and headers serve every
            // column; no strength columns are added if the two lists' counts differ.
            if (first != null && first.strengthProps.Count == first.strengthPropHeaders.Count)
            {
                for (int i = 0; i < first.strengthProps.Count; i++)
                {
                    Columns.Add(new Column(first.strengthProps[i], first.strengthPropHeaders[i]));
                }
            }
        }

        #region Add/Delete Buttons

        private RelayCommand _addButtonHandlerCommand;
        public ICommand addButtonHandlerCommand
        {
            get
            {
                // The command is created on first access and reused afterwards.
                if (_addButtonHandlerCommand == null)
                {
                    _addButtonHandlerCommand = new RelayCommand(
                            p => OnAddProperty(),
                            p => CanAddProperty()
                            );
                }
                return _addButtonHandlerCommand;
            }
        }

        /// <summary>
        /// Returns the material after the furthest-down one in use. With props A, B, C: used [A]
        /// returns B; used [A, C] returns C again, because C is last; no matches returns the first
        /// ID, or null for an empty list. Null inputs return an empty string.
        /// </summary>
        public static string GetNextMaterialID(List<PropertyData> props, List<string> usedProps)
        {
            if (props == null || usedProps == null)
            {
                return string.Empty;
            }
            int lastIndex = -1;
            for (int i = 0; i < usedProps.Count; i++)
            {
                // An ID with no match gives a null prop whose index is -1, so it leaves lastIndex
                // unchanged.
                var prop = props.Where(x => x.ID == usedProps[i]).FirstOrDefault();
                lastIndex = Math.Max(props.IndexOf(prop), lastIndex);
            }

            if (lastIndex == -1)
            {
                return props.FirstOrDefault()?.ID;
            }
            return (lastIndex == props.Count - 1) ? props[lastIndex].ID : props[lastIndex + 1].ID;
        }

        private bool CanAddProperty()
        {
            return true;
        }

        public void OnAddProperty()
        {
            // A row whose material cannot be resolved contributes null, which matches no entry.
            var existingMaterials = materialDependentList.Select(x => x.materialData?.ID).ToList();
            var nextID = GetNextMaterialID(materialPropertyList, existingMaterials);
            // The new row takes the chosen ID and the shared current strength by reference.
            materialDependentList.Add(new MaterialDependentShearStrengthVM(units, materialPropertyList, jointStrengthType, new JointBlock_Model.MaterialDependentShearStrength(units, nextID, ref currentStrength)));
        }


        private RelayCommand _deleteButtonHandlerCommand;
        public ICommand deleteButtonHandlerCommand
        {
            get
            {
                if (_deleteButtonHandlerCommand == null)
                {
                    _deleteButtonHandlerCommand = new RelayCommand(
                            p => OnDeleteProperty(),
                            p => CanDeleteProperty()
                            );
                }
                return _deleteButtonHandlerCommand;
            }
        }

        private bool CanDeleteProperty()
        {
            // Enabled only while at least one row is selected.
            return (selectedMaterialDependentList?.Count > 0);
        }

        public void OnDeleteProperty()
        {
            // Removes all selected rows in one call on the delayed collection.
            materialDependentList.RemoveRange(selectedMaterialDependentList);
        }
        #endregion


        /// <summary>
        /// Checks run in order: no rows, then two rows sharing a MaterialDataID, then each row's
        /// range validation. The first failure shows a message and returns early; base OnOkay runs
        /// only when all checks pass.
        /// </summary>
        public override void OnOkay(object parameter)
        {
            if (materialDependentList.Count == 0)
            {
                MessageBox.Show("At least one material should be defined");
                return;
            }

            foreach (var material in materialDependentList)
            {
                // Compares every pair, so with three rows where rows 1 and 3 share a material, the
                // check already fails on row 1.
                if (materialDependentList.Any(x => x.shearStrength.MaterialDataID == material.shearStrength.MaterialDataID && x != material))
                {
                    MessageBox.Show("No two rows should have the same material selected");
                    return;
                }
            }

            foreach (var m in materialDependentList)
            {
                string msg;
                if (!m.ValidateParameters(out msg))
                {
                    MessageBox.Show(msg);
                    return;
                }
            }
            base.OnOkay(parameter);
        }
    }



}
