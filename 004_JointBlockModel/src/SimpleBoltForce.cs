/*
 * Models a bolt described by one force value. Its copy, defaults, unit conversion, XML and
 * property-tree overrides each handle Force and, where relevant, the common-type strings.
 */
using RFC;

namespace JointBlock_Model
{
   public class SimpleBoltForce : Bolt
   {
      double _force = 0.0;
      public SimpleBoltForce() : base()
      {

      }

      public SimpleBoltForce(Bolt other)
      {
         // When other is not a SimpleBoltForce, the new bolt keeps its zero force, since copyFrom
         // ignores other types.
         copyFrom(other);
      }

      [DisplayProperty("Force", "[0,inf)", RFC.Unit.UnitType.TYPE_FORCE, "Force")]
      [SearchableProperty(isSearchable: true, isDisplayedByDefault: true)]
      public double Force
      {
         get { return _force; }
         set
         {
            if (_force != value)
            {
               _force = value;
               RaisePropertyChanged("Force");
            }
         }
      }

      public override BoltType BoltType => BoltType.SIMPLE_BOLT_FORCE;

      public override Bolt clone()
      {
         return new SimpleBoltForce(this);
      }

      public override void copyFrom(Bolt temp)
      {
         // A null or different-type source leaves every value as it was.
         if (temp != null && temp as SimpleBoltForce != null)
         {
            SimpleBoltForce bolt = temp as SimpleBoltForce;
            this.Force = bolt.Force;
            CommonType = bolt.CommonType;
            ShortCommonType = bolt.ShortCommonType;
            CommonTypeTooltip = bolt.CommonTypeTooltip;
         }
      }

      public override void restoreDefaults(Units units)
      {
         // The default force is 0.1 passed through convert_force for the given units, with 4 as
         // the second argument.
         Force = units.convert_force(0.1, 4);
         CommonType = string.Empty;
         ShortCommonType = string.Empty;
         CommonTypeTooltip = string.Empty;
      }

      public override void ConvertToUnit(Units oldUnit, Units newUnit)
      {
         base.ConvertToUnit(oldUnit, newUnit);
         // Base conversion runs first; Force is then converted as a force quantity from oldUnit to
         // newUnit, with 3 as the final argument.
         Force = Units.SpecialConversions(Force, oldUnit, newUnit, Unit.UnitType.TYPE_FORCE, 3);
      }

      public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
      {
         // Reads the "Force" key written by toXML, with the current value passed as the fallback.
         Force = xBoltType.Item("Force", Force);
      }

      public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
      {
         xBoltType.Item("Force", Force);

         return xBoltType;
      }

      public override RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active)
      {
         RFCPropertyTree tree = base.buildGeneralTree(proj, active);
         tree.AddNodeToRoot("Force", eRFCPropertyTreeFilters.FILTER_STANDARD);
         return tree;
      }

      public override RFCPropertyTree buildTree(IStagedProject proj)
      {
         RFCPropertyTree tree = new RFCPropertyTree(this);
         tree.AddNodeToRoot("BoltType", eRFCPropertyTreeFilters.FILTER_ACTIVE);
         tree.AddSubTreeToRoot(buildGeneralTree(proj, false));
         return tree;
      }
   }
}
