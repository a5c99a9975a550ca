using JointBlock_Model;
using RFC;

namespace JointBlock_Model
{
    /// <summary>
    /// Provides the geometry settings.
    /// </summary>
    public interface IGeometrySettingsProvider
    {
        GeometrySettings geometrySettings { get; }
    }

    /// <summary>
    /// Resolves display precision; an unknown name or unit yields a default value instead of an
    /// error.
    /// </summary>
    public interface IDecimalPlaceProvider
    {
        /// <summary>
        /// A proxy for the appropriate 'format' string as per
        /// https://msdn.microsoft.com/en-us/library/dwhawy9k(v=vs.110).aspx
        /// for the given format name.  Supplying a name that does not have a
        /// corresponding format name in the current project will produce a
        /// default value.
        /// </summary>
        /// <param name="format_string_name"></param>
        /// <returns></returns>
        int GetDecimalPlaces(string format_string_name);

        /// <summary>
        /// A proxy for the appropriate representation and number of decimal
        /// places to show for a particular UnitType.  Passing a UnitType
        /// without
        /// a current assocation with format string produces a default
        /// (unspecified) value.
        /// </summary>
        /// <param name="unitType"></param>
        /// <returns></returns>
        int GetDecimalPlaces(RFC.Unit.UnitType unitType);
    }
 }
