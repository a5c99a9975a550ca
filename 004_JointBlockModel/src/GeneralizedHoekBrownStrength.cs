/*
 * Models generalized Hoek-Brown joint strength as an intact compressive strength plus the mb, s
 * and a parameters, which are either entered directly or derived from GSI, mi and D held in a
 * nested GSIParameters object. Derivation runs through CalcMBSA and the static formulas, and only
 * at three points: restoring defaults, loading a GSI-defined strength from XML, and switching the
 * define type from GSI to MB. The outer class clones, copies, compares, serializes and
 * unit-converts both its own fields and the nested object. It also builds a property tree that
 * shows only the parameter set that is active. The nested object also carries residual values and
 * rock-mass elastic modulus settings, and computeERM evaluates three modulus formulas from
 * explicit arguments.
 */
using System;
using System.ComponentModel;

using RFC;
using System.Dynamic;
using Rocscience;

namespace JointBlock_Model {
    /// <summary>
    /// Hoek-Brown strength (as of Slide 6)
    /// </summary>
    public class GeneralizedHoekBrownStrength : strength, IGeneralizedHoekBrownStrength {

        /// <summary>
        /// Selects whether mb, s and a are typed in (DEFINE_USING_MB) or follow the GSI inputs
        /// (DEFINE_USING_GSI); each attribute pairs the display text with the label used in files.
        /// </summary>
        public enum eGHBDefineType {
            [DescriptionWithFileLabel("GSI, mi, d", "GSIMiD")] DEFINE_USING_GSI,
            [DescriptionWithFileLabel("mb, s, a", "MBSA")] DEFINE_USING_MB,
        }

        /// <summary>
        /// A new instance starts with a GSIParameters whose numeric fields are all zero;
        /// restoreDefaults or fromXML must run before the values are meaningful.
        /// </summary>
        public GeneralizedHoekBrownStrength() : base() {
            initialize();
        }

        private void initialize() {
            _gsiParameters = new GSIParameters();
        }

        /// <summary>
        /// Overridden clone method that lets us clone a strength without knowing its type in advance.
        /// Most of the time, the caller won't need to know the type or call this, since it will be wrapped in clone().
        /// Used in clone()
        /// </summary>
        public override strength internal_clone() {
            // The fresh instance's constructor makes its own GSIParameters, which the initializer
            // then replaces with a clone, so source and copy never share the nested object.
            return new GeneralizedHoekBrownStrength() {
                IntactCompressiveStrength = this.IntactCompressiveStrength,
                defineType = this.defineType,
                MbParameter = this.MbParameter,
                AParameter = this.AParameter,
                SParameter = this.SParameter,
                _gsiParameters = _gsiParameters.clone()
            };
        }

        /// <summary>
        /// Overloaded comparison to an arbitrary strength.
        /// </summary>
        public override Boolean StrengthEquals(strength otherStrength) {
            // A null argument or any other strength subclass fails the pattern match and gives
            // false.
            if (!(otherStrength is GeneralizedHoekBrownStrength gghbStrength)) return false;
            // Doubles are compared exactly, and the nested comparison uses GSIParameters.Equals,
            // which ignores the stats map.
            return IntactCompressiveStrength == gghbStrength.IntactCompressiveStrength &&
                   defineType == gghbStrength.defineType &&
                   MbParameter == gghbStrength.MbParameter &&
                   AParameter == gghbStrength.AParameter &&
                   SParameter == gghbStrength.SParameter &&
                   _gsiParameters.Equals(gghbStrength._gsiParameters);
        }

        /// <summary>
        /// Copies in place without replacing the nested GSI object, so anything holding
        /// GsiParameters keeps a live reference. The setters raise change events for each value
        /// that differs. As in internal_clone, defineType is set before mb, a and s, so the switch
        /// to MB cannot recompute them from the old GSI values after they are copied.
        /// </summary>
        public void copyFrom(GeneralizedHoekBrownStrength temp) {
            IntactCompressiveStrength = temp.IntactCompressiveStrength;
            defineType = temp.defineType;
            MbParameter = temp.MbParameter;
            AParameter = temp.AParameter;
            SParameter = temp.SParameter;
            // The nested copy assigns fields directly, so no change events fire for GSI values,
            // and afterwards both objects hold the same stats map reference.
            _gsiParameters.copyFrom(temp._gsiParameters);
        }

        public override void restoreDefaults(Units units) {
            // Base defaults are restored first, so the Hoek-Brown values below are set on top of
            // them.
            base.restoreDefaults(units);
            IntactCompressiveStrength = units.convert_pressure(50, 4);
            // Setting GSI here never triggers CalcMBSA, because the setter derives only on a
            // GSI-to-MB switch; the explicit call below covers that.
            defineType = eGHBDefineType.DEFINE_USING_GSI;
            _gsiParameters.restoreDefaults(units);

            // With the defaults GSI 50, mi 10 and D 0 this gives mb = 10·exp(-50/28) ≈ 1.677, s =
            // exp(-50/9) ≈ 0.003866 and a ≈ 0.5 + (0.03567 − 0.00127)/6 ≈ 0.5057.
            CalcMBSA();
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
            base.toXML(xStrength, xDoc);

            // The strength type is written as its enum file label so a loader can tell which
            // strength class to build.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(JointStrengthType.GENERALIZED_HOEK_BROWN));

            // mb, a and s are saved in both modes; in GSI mode fromXML overwrites the loaded
            // values by recomputing them.
            xStrength.Item("IntactCompressiveStrength", this._intactCompressiveStrength);
            xStrength.Item("MbParameter", this._mbParameter);
            xStrength.Item("AParameter", this._aParameter);
            xStrength.Item("SParameter", this._sParameter);

            // The define type is stored as the enum value itself, not through EnumViewConverter as
            // the strength type and ERM method are.
            xStrength.Item("defineType", this._defineType);
            // The element name "GSIParameters" has to match the ObjectElement lookup in fromXML,
            // or the nested values will not be read back.
            xStrength.Add(this._gsiParameters.toXML(new XObjectElement("GSIParameters", typeof(GSIParameters)), xDoc));
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
            base.fromXML(xStrength, xDoc);

            // Backing fields are assigned directly, so loading raises no change events, and each
            // current value acts as the default when its item is absent.
            _intactCompressiveStrength = xStrength.Item("IntactCompressiveStrength", _intactCompressiveStrength);
            _mbParameter = xStrength.Item("MbParameter", _mbParameter);
            _aParameter = xStrength.Item("AParameter", _aParameter);
            _sParameter = xStrength.Item("SParameter", _sParameter);

            // A file with no defineType item loads as DEFINE_USING_MB, unlike the field
            // initializer's GSI, so the stored mb, a and s are kept as they are.
            _defineType = xStrength.Item("defineType", eGHBDefineType.DEFINE_USING_MB);
            var gsiParamsElement = xStrength.ObjectElement("GSIParameters");
            // If the nested element is absent, the GSI values already in memory are kept.
            if (gsiParamsElement != null) {
                this._gsiParameters.fromXML(gsiParamsElement, xDoc);
            }

            // This runs after the nested values are read, so the derived mb, a and s come from the
            // loaded GSI, mi and D. Because CalcMBSA uses the setters, change events fire here.
            if (_defineType == eGHBDefineType.DEFINE_USING_GSI) {
                CalcMBSA();
            }
        }

        public override RFCPropertyTree buildTree(IStagedProject proj) {
            RFCPropertyTree rpt = new RFCPropertyTree(this);

            // All strength fields hang under one "Strength" node whose subproperties are hidden by
            // the filter.
            int node = rpt.AddNodeToRoot("Strength", eRFCPropertyTreeFilters.HIDE_SUBPROPERTIES);


            rpt.AddNodeAsChild(node, "IntactCompressiveStrength");
            rpt.AddNodeAsChild(node, "defineType");


            // Only the active parameter set appears: mb, s and a in MB mode, or the nested GSI
            // subtree in GSI mode.
            if (defineType == eGHBDefineType.DEFINE_USING_MB) {
                rpt.AddNodeAsChild(node, "MbParameter");
                rpt.AddNodeAsChild(node, "SParameter");
                rpt.AddNodeAsChild(node, "AParameter");
            }
            else if (defineType == eGHBDefineType.DEFINE_USING_GSI) {
                // The nested tree is built against the GSIParameters object, and its root is
                // renamed to the outer property name GsiParameters before being attached as a
                // child.
                RFCPropertyTree tempTree = GsiParameters.buildTree(proj);
                if (tempTree.GetRootNode() is RFCPropertyNode tempRpNode) {
                    tempRpNode.thisVariableName = "GsiParameters";
                }
                rpt.AddSubTreeAsChild(node, tempTree);
            }

            return rpt;
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit) {
            base.ConvertToUnit(oldUnit, newUnit);
            // Only pressure-valued fields convert: the compressive strength here and GHD_Ei in the
            // nested object; mb, s, a, GSI, mi and D are dimensionless.
            IntactCompressiveStrength = Units.SpecialConversions(_intactCompressiveStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            GsiParameters.ConvertToUnit(oldUnit, newUnit);
        }

        /// <summary>
        /// GSI is the define type for a newly constructed instance.
        /// </summary>
        eGHBDefineType _defineType = eGHBDefineType.DEFINE_USING_GSI;

        [DisplayName("Define by")]
        [ComboProperty(typeof(eGHBDefineType), "mb, s, a")]
        [ResettingProperty]
        [SubDialogProperty("GSICalculator")]
        [DisplayProperty("Define by", "defineType")]
        public eGHBDefineType defineType {
            get { return _defineType; }
            set {
                // Assigning the current value does nothing and raises no event.
                if (_defineType != value) {
                    var temp = _defineType;
                    _defineType = value;
                    // Only the GSI-to-MB transition derives values, seeding the now editable mb, s
                    // and a from the current GSI inputs; switching from MB to GSI leaves them
                    // untouched.
                    if (_defineType == eGHBDefineType.DEFINE_USING_MB && temp == eGHBDefineType.DEFINE_USING_GSI) {
                        CalcMBSA();
                    }
                    // The define-type event is raised after any recompute, so listeners already
                    // see the new mb, a and s when it arrives.
                    RaisePropertyChanged("defineType", temp, value);
                }
            }
        }

        /// <summary>
        /// Writes through the public setters, so an event fires only for each parameter whose
        /// computed value differs from the stored one.
        /// </summary>
        void CalcMBSA() {
            MbParameter = computeMB(_gsiParameters.IntactRockConstantMI, _gsiParameters.GSI, _gsiParameters.DisturbanceFactorD);
            AParameter = computeA(_gsiParameters.IntactRockConstantMI, _gsiParameters.GSI, _gsiParameters.DisturbanceFactorD);
            SParameter = computeS(_gsiParameters.IntactRockConstantMI, _gsiParameters.GSI, _gsiParameters.DisturbanceFactorD);
        }

        double _intactCompressiveStrength;
        [DisplayName("Intact Compressive Strength")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("UCS of intact rock", "(0,inf)", Unit.UnitType.PRESSURE, "IntactCompressiveStrength")]
        public double IntactCompressiveStrength {
            get { return _intactCompressiveStrength; }
            set {
                // The old value is captured before assignment so the event can report both old and
                // new values.
                if (_intactCompressiveStrength != value) {
                    var temp = _intactCompressiveStrength;
                    _intactCompressiveStrength = value;
                    RaisePropertyChanged("IntactCompressiveStrength", temp, value);
                }
            }
        }

        double _mbParameter;// It is not allowed to have a variable name start with "0b, 0x etc...
        [DisplayName("mb")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("mb Parameter", "(0,inf)", Unit.UnitType.DIMENSIONLESS, "MbParameter")]
        public double MbParameter {
            get { return _mbParameter; }
            set {
                if (_mbParameter != value) {
                    var temp = _mbParameter;
                    _mbParameter = value;
                    RaisePropertyChanged("MbParameter", temp, value);
                }
            }
        }

        /// <summary>
        /// The display range "(0,1)" is attribute metadata only; the setter itself accepts any
        /// value.
        /// </summary>
        double _aParameter;
        [DisplayName("a")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("a Parameter", "(0,1)", Unit.UnitType.DIMENSIONLESS, "AParameter")]
        public double AParameter {
            get { return _aParameter; }
            set {
                if (_aParameter != value) {
                    var temp = _aParameter;
                    _aParameter = value;
                    RaisePropertyChanged("AParameter", temp, value);
                }
            }
        }

        double _sParameter;
        [DisplayName("s")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("s Parameter", "[0,1]", Unit.UnitType.DIMENSIONLESS, "SParameter")]
        public double SParameter {
            get { return _sParameter; }
            set {
                if (_sParameter != value) {
                    var temp = _sParameter;
                    _sParameter = value;
                    RaisePropertyChanged("SParameter", temp, value);
                }
            }
        }

        /// mb = mi * exp((gsi - 100)/(28 - 14*d))
        /// s = exp((gsi - 100) / (9 - 3*d))
        /// a = 1/2 + 1/6 * (exp(-gsi/15) - exp(-20/3))  
        /// the settable fields become mi, d, gsi

        #region statics

        public static Double computeMB(Double mi, Double gsi, Double d) {
            // The exponent's denominator falls from 28 at D = 0 to 14 at D = 1; at GSI 100 the
            // exponent is zero, so mb equals mi.
            return mi * Math.Exp((gsi - 100) / (28 - 14 * d));  // Cai & Kaiser JGM Nov 2006 eq1 for mb
        }

        public static Double computeS(Double mi, Double gsi, Double d) {
            // mi is accepted but not used; at GSI 100 the result is 1, and at GSI 50 with D 0 it
            // is exp(-50/9) ≈ 0.003866.
            return Math.Exp((gsi - 100) / (9.0 - 3.0 * d));     // Cai & Kaiser JGM Nov 2006 eq1 for s
        }

        public static Double computeA(Double mi, Double gsi, Double d) {
            // Depends only on GSI; at GSI 100 the two exponentials are both exp(-20/3) and cancel,
            // giving a = 0.5, while smaller GSI gives a larger a.
            return 0.5 + (1.0 / 6.0) * (Math.Exp(-gsi / 15.0) - Math.Exp(-20.0 / 3.0));  // Cai & Kaiser GJM Nov 2006 eq2 for a
        }

        #endregion statics
        #region Sub-Properties

        /// <summary>
        /// Holds the inputs used to derive mb, s and a, their residual counterparts, and the
        /// elastic modulus settings. Most setters also raise a "GsiParameters" event.
        /// </summary>
        public class GSIParameters : PropertyChangedRaiser, IRFCProperty, IRFCStatsProperty, IXMLConvertible, IGSIParameters {
            #region underlying variables
            Double _gsi;
            Double _gsiResidual;

            Double _intactRockConstantMI;
            Double _intactRockConstantMIResidual;

            Double _disturbanceFactorD;
            Double _disturbanceFactorDResidual;

            /// <summary>
            /// Elastic modulus settings: whether to compute it, the stored value, the chosen
            /// method, and for the generalized method whether Ei is used directly or MR times the
            /// compressive strength.
            /// </summary>
            Boolean _computeRockMassElasticModulus;
            Double _erm;//MPa
            public enum RockMassElasticModulusMethod {
                [DescriptionWithFileLabel("Generalized Hoek Diederichs", "GeneralizedHoekDiederichs")]
                GENERALIZED_HOEK_DIEDERICHS,
                [DescriptionWithFileLabel("Simplified Hoek Diederichs", "SimplifiedHoekDiederichs")]
                SIMPLIFIED_HOEK_DIEDERICHS,
                [DescriptionWithFileLabel("Hoek, Carranza-Torres, Corkum", "HoekCarranzaTorresCorkum")]
                HOEK_CARRANZA_TORRES_CORKUM
            };
            RockMassElasticModulusMethod _ermMethod;

            Boolean _ghd_UseEiNotMR;
            Double _ghd_MR;
            Double _ghd_Ei;

            #endregion

            /// <summary>
            /// Statistical settings for this object's properties; GetStatsMap returns the live
            /// instance, not a copy.
            /// </summary>
            StatsDictionary propStatsMap = new StatsDictionary();

            public GSIParameters() {
            }
            public StatsDictionary GetStatsMap() {
                return propStatsMap;
            }


            public RFCPropertyTree buildTree(IStagedProject proj) {
                RFCPropertyTree rpt = new RFCPropertyTree(this);
                var node = rpt.AddNodeToRoot("GSI Parameters", eRFCPropertyTreeFilters.HIDE_SUBPROPERTIES);
                rpt.AddNodeAsChild(node, "GSI");
                rpt.AddNodeAsChild(node, "IntactRockConstantMI");
                rpt.AddNodeAsChild(node, "DisturbanceFactorD");
                return rpt;
            }


            public void restoreDefaults(Units units) {
                // Residual values default to the same numbers as their peak counterparts.
                GSI = 50;
                GSIResidual = 50;

                IntactRockConstantMI = 10;
                IntactRockConstantMIResidual = 10;

                DisturbanceFactorD = 0.0;
                DisturbanceFactorDResidual = 0.0;


                ComputeRockMassElasticModulus = true;
                ERMMethod = RockMassElasticModulusMethod.GENERALIZED_HOEK_DIEDERICHS;
                GHD_UseEiNotMR = true;
                // Ei is passed through the unit system, while the dimensionless MR ratio is set as
                // is.
                GHD_Ei = units.convert_pressure(20000, 0);
                GHD_MR = 400;
            }

            public GSIParameters clone() {
                // Fields are copied directly, so the clone raises no change events, and it gets a
                // new StatsDictionary built from this one rather than the same reference.
                return new GSIParameters() {
                    _gsi = _gsi,
                    _gsiResidual = _gsiResidual,
                    _intactRockConstantMI = _intactRockConstantMI,
                    _intactRockConstantMIResidual = _intactRockConstantMIResidual,
                    _disturbanceFactorD = _disturbanceFactorD,
                    _disturbanceFactorDResidual = _disturbanceFactorDResidual,
                    _computeRockMassElasticModulus = _computeRockMassElasticModulus,
                    _erm = _erm,
                    _ghd_Ei = _ghd_Ei,
                    _ghd_MR = _ghd_MR,
                    _ghd_UseEiNotMR = _ghd_UseEiNotMR,
                    _ermMethod = _ermMethod,

                    propStatsMap = new StatsDictionary(propStatsMap)

                };
            }

            /// <summary>
            /// Unlike clone, the stats map is taken by reference, and no change events are raised
            /// for any field.
            /// </summary>
            public void copyFrom(GSIParameters temp) {
                this._gsi = temp._gsi;
                this._gsiResidual = temp._gsiResidual;
                this._intactRockConstantMI = temp._intactRockConstantMI;
                this._intactRockConstantMIResidual = temp._intactRockConstantMIResidual;
                this._disturbanceFactorD = temp._disturbanceFactorD;
                this._disturbanceFactorDResidual = temp._disturbanceFactorDResidual;
                this._computeRockMassElasticModulus = temp._computeRockMassElasticModulus;
                this._erm = temp._erm;
                this._ghd_Ei = temp._ghd_Ei;
                this._ghd_MR = temp._ghd_MR;
                this._ghd_UseEiNotMR = temp._ghd_UseEiNotMR;
                this._ermMethod = temp._ermMethod;

                this.propStatsMap = temp.propStatsMap;
            }

            //equals operator on GSIParameters
            public bool Equals(GSIParameters other) {
                // Every value field is compared exactly; the stats map is not part of equality.
                if (other == null) return false;
                return this._gsi == other._gsi &&
                    this._gsiResidual == other._gsiResidual &&
                    this._intactRockConstantMI == other._intactRockConstantMI &&
                    this._intactRockConstantMIResidual == other._intactRockConstantMIResidual &&
                    this._disturbanceFactorD == other._disturbanceFactorD &&
                    this._disturbanceFactorDResidual == other._disturbanceFactorDResidual &&
                    this._computeRockMassElasticModulus == other._computeRockMassElasticModulus &&
                    this._erm == other._erm &&
                    this._ghd_Ei == other._ghd_Ei &&
                    this._ghd_MR == other._ghd_MR &&
                    this._ghd_UseEiNotMR == other._ghd_UseEiNotMR &&
                    this._ermMethod == other._ermMethod;
            }
            #region serialization and i/o functions
            public virtual XObjectElement toXML(XObjectElement xGSI, XDocumentWithMetadata xDoc) {
                xGSI.Item("GSI", this.GSI);
                xGSI.Item("GSIResidual", this.GSIResidual);

                xGSI.Item("IntactRockConstantMI", this.IntactRockConstantMI);
                xGSI.Item("IntactRockConstantMIResidual", this.IntactRockConstantMIResidual);


                xGSI.Item("DisturbanceFactorD", this.DisturbanceFactorD);
                xGSI.Item("DisturbanceFactorDResidual", this.DisturbanceFactorDResidual);


                xGSI.Item("ComputeRockMassElasticModulus", this.ComputeRockMassElasticModulus);
                // The method is written as its file label; fromXML parses that label back into the
                // enum.
                xGSI.Item("ERMMethod", EnumViewConverter.GetEnumFileLabel(this.ERMMethod));

                xGSI.Item("GHD_UseEiNotMR", this.GHD_UseEiNotMR);
                xGSI.Item("GHD_Ei", this.GHD_Ei);
                xGSI.Item("GHD_MR", this.GHD_MR);
                // The "ghd" argument is passed both here and in fromXML, so the two calls stay
                // matched.
                xGSI.Add(propStatsMap.toXML(new XObjectElement("GSIStatsMap", propStatsMap.GetType()), xDoc, "ghd"));
                return xGSI;
            }

            public virtual void fromXML(XObjectElement xGSI, XDocumentWithMetadata xDoc) {
                // Reading through the setters raises change events for each value that differs;
                // missing items fall back to the current value.
                this.GSI = xGSI.Item("GSI", this.GSI);
                this.GSIResidual = xGSI.Item("GSIResidual", this.GSIResidual);

                this.IntactRockConstantMI = xGSI.Item("IntactRockConstantMI", this.IntactRockConstantMI);
                this.IntactRockConstantMIResidual = xGSI.Item("IntactRockConstantMIResidual", this.IntactRockConstantMIResidual);

                this.DisturbanceFactorD = xGSI.Item("DisturbanceFactorD", this.DisturbanceFactorD);
                this.DisturbanceFactorDResidual = xGSI.Item("DisturbanceFactorDResidual", this.DisturbanceFactorDResidual);

                this.ComputeRockMassElasticModulus = xGSI.Item("ComputeRockMassElasticModulus", this.ComputeRockMassElasticModulus);
                // The current method's label serves as the default, so a missing item parses back
                // to the method already set.
                var ermMethodAsStr = xGSI.Item("ERMMethod", EnumViewConverter.GetEnumFileLabel(this.ERMMethod));
                this.ERMMethod = (RockMassElasticModulusMethod)EnumViewConverter.GetEnumValueFromFileLabel(typeof(RockMassElasticModulusMethod), ermMethodAsStr);

                this.GHD_UseEiNotMR = xGSI.Item("GHD_UseEiNotMR", this.GHD_UseEiNotMR);
                this.GHD_Ei = xGSI.Item("GHD_Ei", this.GHD_Ei);
                this.GHD_MR = xGSI.Item("GHD_MR", this.GHD_MR);
                var statsMapElement = xGSI.ObjectElement("GSIStatsMap");
                if (statsMapElement != null) {
                    this.propStatsMap.fromXML(statsMapElement, xDoc, "ghd");
                }
            }

            public virtual void ConvertToUnit(Units oldUnit, Units newUnit) {
                // Only Ei converts; MR is a ratio that computeERM multiplies by the compressive
                // strength argument.
                GHD_Ei = Units.SpecialConversions(_ghd_Ei, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            }

            #endregion serialization and i/o functions
            #region setters and getters

            /// GSI (gsi)
            /// -----------------------------
            /// <summary>
            /// The setter/getter for the GSI value, and also fires the property change event 
            /// </summary>
            [DisplayName("GSI")]
            [DisplayProperty("GSI", "(0,100]", Unit.UnitType.DIMENSIONLESS, "GSI")]
            [StatisticalProperty]
            [SubDialogProperty("PickList")]
            public Double GSI {
                get { return _gsi; }
                set {
                    if (this._gsi != value) {
                        var temp = this._gsi;
                        this._gsi = value;
                        // Besides the GSI event, a bare "GsiParameters" event lets listeners on
                        // the outer property see that the nested object changed.
                        RaisePropertyChanged("GSI", temp, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            public Double GSIResidual {
                get { return _gsiResidual; }
                set {
                    if (_gsiResidual != value) {
                        var temp = _gsiResidual;
                        _gsiResidual = value;
                        RaisePropertyChanged("GSIResidual", temp, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }
            /// mi (intactRockConstantMI) 
            /// --------------------------------
            /// <summary>
            /// The setter/getter for the mi value and also fires the property change event 
            /// </summary>
            [DisplayName("mi")]
            [DisplayProperty("mi", "(0,50]", Unit.UnitType.DIMENSIONLESS, "IntactRockConstantMI")]
            [StatisticalProperty]
            [SubDialogProperty("PickList")]
            public Double IntactRockConstantMI {
                get { return _intactRockConstantMI; }
                set {
                    if (_intactRockConstantMI != value) {
                        var temp = _intactRockConstantMI;
                        _intactRockConstantMI = value;
                        RaisePropertyChanged("IntactRockConstantMI", temp, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }
            public Double IntactRockConstantMIResidual {
                get { return _intactRockConstantMIResidual; }
                set {
                    if (_intactRockConstantMIResidual != value) {
                        var temp = _intactRockConstantMIResidual;
                        _intactRockConstantMIResidual = value;
                        RaisePropertyChanged("IntactRockConstantMIResidual", temp, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }
            /// d (disturbanceFactorD)
            /// ------------------------
            /// <summary>
            /// The setter/getter for the disturbance Factor value and also fires the property change event 
            /// </summary>
            [DisplayName("D")]
            [DisplayProperty("D", "[0,1]", Unit.UnitType.DIMENSIONLESS, "DisturbanceFactorD")]
            [StatisticalProperty]
            [SubDialogProperty("PickList")]
            public Double DisturbanceFactorD {
                get { return _disturbanceFactorD; }
                set {
                    if ((_disturbanceFactorD) != value) {
                        var temp = _disturbanceFactorD;
                        _disturbanceFactorD = value;
                        RaisePropertyChanged("DisturbanceFactorD", temp, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }
            public Double DisturbanceFactorDResidual {
                get { return _disturbanceFactorDResidual; }
                set {
                    if ((_disturbanceFactorDResidual) != value) {
                        var temp = _disturbanceFactorDResidual;
                        _disturbanceFactorDResidual = value;
                        RaisePropertyChanged("DisturbanceFactorDResidual", temp, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            public Boolean ComputeRockMassElasticModulus {
                get { return _computeRockMassElasticModulus; }
                set {
                    if (_computeRockMassElasticModulus != value) {
                        var temp = _computeRockMassElasticModulus;
                        _computeRockMassElasticModulus = value;
                        RaisePropertyChanged("ComputeRockMassElasticModulus", temp, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }
            public Double ERM { //MPa
                get { return _erm; }
                set {
                    if (_erm != value) {
                        var temp = _erm;
                        _erm = value;
                        RaisePropertyChanged("ERM", temp, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }
            public RockMassElasticModulusMethod ERMMethod {
                get { return _ermMethod; }
                set {
                    if (_ermMethod != value) {
                        var temp = _ermMethod;
                        _ermMethod = value;
                        // Unlike the other setters, this raises no "GsiParameters" event.
                        RaisePropertyChanged("ERMMethod", temp, value);
                    }
                }
            }
            public Boolean GHD_UseEiNotMR {
                get { return _ghd_UseEiNotMR; }
                set {
                    if (_ghd_UseEiNotMR != value) {
                        var temp = _ghd_UseEiNotMR;
                        _ghd_UseEiNotMR = value;
                        RaisePropertyChanged("GHD_UseEiNotMR", temp, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }
            public Double GHD_MR {
                get { return _ghd_MR; }
                set {
                    if (_ghd_MR != value) {
                        var temp = _ghd_MR;
                        _ghd_MR = value;
                        RaisePropertyChanged("GHD_MR", temp, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }
            public Double GHD_Ei {
                get { return _ghd_Ei; }
                set {
                    if (_ghd_Ei != value) {
                        var temp = _ghd_Ei;
                        _ghd_Ei = value;
                        RaisePropertyChanged("GHD_Ei", temp, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }
            #endregion

            /// <summary>
            /// Reads none of the object's fields and writes none, including ERM; the result depends
            /// only on the arguments. A method value that matches no case returns 0.
            /// </summary>
            public double computeERM(RockMassElasticModulusMethod method, double gsi, double d, bool useEiNotMR, double Ei, double MR, double ICS) {
                double erm = 0;
                switch (method) {
                    case RockMassElasticModulusMethod.HOEK_CARRANZA_TORRES_CORKUM:
                        // Below 100 the result is scaled by sqrt(ICS/100): for GSI 50, D 0 and ICS
                        // 25 it is 1000·0.5·10 = 5000, while any ICS of 100 or more gives 10000.
                        if (ICS < 100.0) {
                            erm = 1000 * (1 - d / 2) * Math.Sqrt(ICS / 100) * Math.Pow(10, (gsi - 10) / 40);
                        }
                        else {
                            erm = 1000 * (1 - d / 2) * Math.Pow(10, (gsi - 10) / 40);
                        }
                        break;
                    case RockMassElasticModulusMethod.SIMPLIFIED_HOEK_DIEDERICHS:
                        // For GSI 50 and D 0: exp(25/11) ≈ 9.706, so erm ≈ 100000/10.706 ≈ 9341.
                        erm = 100000 * ((1 - d / 2) / (1 + Math.Exp((75 + 25 * d - gsi) / 11)));
                        break;
                    case RockMassElasticModulusMethod.GENERALIZED_HOEK_DIEDERICHS:
                        double temp;
                        // The flag picks Ei directly or MR times ICS as the scale for the sigmoid
                        // term below.
                        if (useEiNotMR) {
                            temp = Ei;
                        }
                        else {
                            temp = MR * ICS;
                        }
                        // With Ei 20000, GSI 50 and D 0: exp(10/11) ≈ 2.482, so erm ≈ 20000·(0.02
                        // + 1/3.482) ≈ 6144.
                        erm = temp * (0.02 + (1 - d / 2) / (1 + Math.Exp((60 + 15 * d - gsi) / 11)));
                        break;
                }
                return erm;
            }
        }
        #endregion subproperties
        GSIParameters _gsiParameters;
        public GSIParameters GsiParameters => _gsiParameters;
        /// <summary>
        /// Gives the same nested instance through its interface type.
        /// </summary>
        public IGSIParameters GetGsiParameters() {
            return _gsiParameters;
        }
        /// <summary>
        /// Forwards to the nested object; setting GSI, mi or D here does not recompute mb, s or a,
        /// which only change through CalcMBSA or their own setters.
        /// </summary>
        [DisplayProperty("GSI", "(0,100]", Unit.UnitType.DIMENSIONLESS, "GSI")]
        public double GSI {
            get { return GsiParameters.GSI; }
            set { GsiParameters.GSI = value; }
        }

        [DisplayProperty("mi", "(0,50]", Unit.UnitType.DIMENSIONLESS, "IntactRockConstantMI")]
        public double IntactRockConstantMI {
            get { return GsiParameters.IntactRockConstantMI; }
            set { GsiParameters.IntactRockConstantMI = value; }
        }

        [DisplayProperty("D", "[0,1]", Unit.UnitType.DIMENSIONLESS, "DisturbanceFactorD")]
        public double DisturbanceFactorD {
            get { return GsiParameters.DisturbanceFactorD; }
            set { GsiParameters.DisturbanceFactorD = value; }
        }

        /// <summary>
        /// LaTeX text of the criterion σ'1 = σ'3 + σci(mb·σ'3/σci + s)^a, using the intact
        /// compressive strength and the mb, s and a held by this class.
        /// </summary>
        public override string Formula {
            get => "\\sigma'_{1} = \\sigma'_{3} + \\sigma_{ci}\\left(m_{b}*\\left(\\sigma'_{3}/\\sigma_{ci}\\right) + s\\right)^{a}";
        }

    }
}
