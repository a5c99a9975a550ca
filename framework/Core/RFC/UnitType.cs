namespace RFC
{
    public static class Unit
    {
        /// <summary>The kind of quantity a value is, which decides how it converts between unit systems (see RFC.Units).</summary>
        public enum UnitType
        {
            DIMENSIONLESS,
            PERCENT,
            ANGLE,
            LENGTH,
            POSITION,
            LENGTH_ANGLE,
            AREA,
            VOLUME,
            TYPE_FORCE,
            STRESS,
            PRESSURE,
            LOAD,
            UNIT_WEIGHT,
            UNIT_DENSITY_ACTUAL,
            TYPE_BOND_STRENGTH
        }
    }
}
