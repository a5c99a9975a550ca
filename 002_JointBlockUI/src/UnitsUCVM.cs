/*
 * Binds a Units object's unit system to a selector and supplies a label listing the units of that
 * system. Changing the selection writes into the shared Units instance. It then raises
 * notifications for both the selection and the label, because the label is recomputed from the
 * current system on every read.
 */
using RFC;
using RFC.GenericViewModel;
namespace JointBlock_UI
{
    public class UnitsUCVM : ViewModelBase
    {
        private Units units_;

        public UnitsUCVM (Units units)
        {
            units_ = units;
        }

        public Units.UnitSystem selectedUnitsType
        {
            get => units_.Unit_System;
            set
            {
                units_.Unit_System = value;
                NotifyPropertyChanged(nameof(selectedUnitsType));
                NotifyPropertyChanged(nameof(UnitGroupLabel));
            }
        }

        /// <summary>
        /// Lists length, force, force per length, stress and unit weight for the active system; any
        /// unlisted value yields an empty string.
        /// </summary>
        public string UnitGroupLabel
        {
            get
            {
                switch (units_.Unit_System)
                {
                    case Units.UnitSystem.MN:
                        return "m, MN, MN/m, MPa, MN/m3";
                    case Units.UnitSystem.kN:
                        return "m, kN, kN/m, kPa, kN/m3";
                    case Units.UnitSystem.Tonnes:
                        return "m, tonnes, tonnes/m, tonnes/m2, tonnes/m3";
                    case Units.UnitSystem.Tons:
                        return "ft, short tons (2000 lbs), tons/ft, tons/ft2, tons/ft3";
                    case Units.UnitSystem.Kips:
                        return "ft, kips, kips/ft, ksf, kips/ft3";
                    case Units.UnitSystem.Lbs:
                        return "ft, lbs, lbs/ft, psf, lbs/ft3";
                    default:
                        return "";
                }
            }
            // The empty setter lets a binding write here while the value is discarded; the label
            // changes only through selectedUnitsType.
            set { }
        }
    }
}
