/*
 * Reads a line-based joint file into a header and a read-only list of joints in one pass inside
 * the constructor. The header class consumes the leading lines: VERSION, XYZ and PERSISTENCE are
 * required, and UNITS and DECLINATION are optional. The reader then skips an optional SET_START to
 * SET_END block and parses each comma-separated line between GRID_START and GRID_END into a
 * tgsmJoint. The stream is closed when the constructor ends, so everything is kept in the readonly
 * fields.
 */
using devDept.Eyeshot.Entities;
using RFC;
using SurfaceReconstruction;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;


namespace JointBlock_Model.Model
{
    public class tgsmJointFileReader
    {
        /// <summary>
        /// Filled once by the constructor; it is empty when the line after the header or set block
        /// is not GRID_START.
        /// </summary>
        public readonly IReadOnlyList<tgsmJoint> joints;
        public readonly tgsmFileHeader header;

        /// <summary>
        /// Wraps one split line so that a short line yields defaults for absent trailing columns
        /// instead of an index error.
        /// </summary>
        struct CSVLineValueAccessor
        {
            private readonly string[] input;

            public CSVLineValueAccessor(string[] input)
            {
                this.input = input;
            }

            /// <summary>
            /// Only a missing column falls back to defaultVal; a column that is present always goes
            /// to parseFunc, so an empty or malformed field throws. Example: for "45,30", index 2
            /// returns the default, while for "45,,3", parsing index 1 as a double throws.
            /// </summary>
            public T ParseValAtIndex<T>(int i, Func<string, T> parseFunc, T defaultVal)
            {
                if (i < input.Length)
                {
                    return parseFunc(input[i]);
                }

                return defaultVal;
            }

            public static int IntFromHexString(string hexVal)
            {
                return System.Convert.ToInt32(hexVal, 16);
            }
        }

        public tgsmJointFileReader(string fileName)
        {
            List<tgsmJoint> outList = new List<tgsmJoint>();

            // The header must be read first because it consumes the leading lines from this same
            // reader.
            using (StreamReader reader = new StreamReader(fileName))
            {
                //Read the Header first
                header = new tgsmFileHeader(reader);

                //The SET_ID=, etc. lines do not seem to be referenced in the actual joints line (where the joint set to which the joint belongs, i.e. the 'SETS=...' is referenced, maybe.
                //I wasn't 100% sure, so I just skip over them.

                string line = reader.ReadLine();
                // Without SET_START the same line goes straight to the GRID_START check. If the
                // set block ends without SET_END, line is null and no joints are read.
                if (line == "SET_START")
                {
                    //skip over this section, the data is redundent (we already have the data from the CSV file)
                    while (line != null && line != "SET_END")
                    {
                        line = reader.ReadLine();
                    }
                    line = reader.ReadLine();
                }

                // Any other line here ends parsing with no joints read.
                if (line == "GRID_START")
                {
                    //these two lines always contain the same data.
                    //#DIPDIRECTION DIP SETID COLOUR XBLOCK YBLOCK ZBLOCK PERSISTENCE
                    //SETS=12_KEY_FIRST,12_KEY_SECOND,XYZ_BITS_7_7_6

                    reader.ReadLine();
                    reader.ReadLine();
                    // First data row. The loop stops at GRID_END or at end of file, so a file
                    // missing GRID_END still keeps every row read.
                    line = reader.ReadLine();
                    while (line != null && line != "GRID_END")
                    {
                        // Splits on commas only. Colour is parsed as base 16, so "FF" becomes 255,
                        // and a missing colour becomes 0.
                        string[] splitLine = line.Split(',');
                        var accessor = new CSVLineValueAccessor(splitLine);
                        // Column order is dip direction, dip, set ID, colour (hexadecimal), x, y,
                        // z, persistence; the decimal parses use the invariant culture.
                        tgsmJoint joint = new tgsmJoint(accessor.ParseValAtIndex(1, s => double.Parse(s, CultureInfo.InvariantCulture), 0.0),
                            accessor.ParseValAtIndex(0, s => double.Parse(s, CultureInfo.InvariantCulture), 0.0),
                            accessor.ParseValAtIndex(2, int.Parse, 0),
                            accessor.ParseValAtIndex(3, s => System.Convert.ToInt32(s, 16), 0),
                            accessor.ParseValAtIndex(4, s => double.Parse(s, CultureInfo.InvariantCulture), 0.0),
                            accessor.ParseValAtIndex(5, s => double.Parse(s, CultureInfo.InvariantCulture), 0.0),
                            accessor.ParseValAtIndex(6, s => double.Parse(s, CultureInfo.InvariantCulture), 0.0),
                            accessor.ParseValAtIndex(7, s => double.Parse(s, CultureInfo.InvariantCulture), 0.0));
                        outList.Add(joint);
                        line = reader.ReadLine();
                    }
                }
            }

            // Joints keep their file order.
            joints = outList.AsReadOnly();
        }
        
        public class tgsmFileHeader
        {
            public readonly string Version;
            public readonly int Units;
            public readonly double Declination;
            public readonly int XyzFlag;
            public readonly int PersistenceFlag;

            private const string VersionTag = "VERSION=";
            private const string UnitTag = "UNITS=";
            private const string DeclinationTag = "DECLINATION=";
            private const string XyzFlagTag = "XYZ=";
            private const string PersistenceFlagTag = "PERSISTENCE=";

            /// <summary>
            /// Reads the header lines in a fixed order. An absent optional tag does not consume its
            /// line, so that line is tried against the next tag. Example: VERSION=2, XYZ=1,
            /// PERSISTENCE=0 gives Units 0 and Declination 0.0, with XYZ read from the second line.
            /// </summary>
            public tgsmFileHeader(StreamReader toReadFrom)
            {
                string line = toReadFrom.ReadLine();
                bool hadTag = true;
                Version = RequiredTaggedLineParse(VersionTag, line, DoNothingParse);

                line = toReadFrom.ReadLine();
                Units = OptionalTaggedLineParse(UnitTag, line, int.Parse, 0, out hadTag);
                if (hadTag) 
                {
                    line = toReadFrom.ReadLine();
                }

                Declination = OptionalTaggedLineParse(DeclinationTag, line, s => double.Parse(s, CultureInfo.InvariantCulture), 0.0, out hadTag);
                if (hadTag)
                {
                    line = toReadFrom.ReadLine();
                }

                XyzFlag = RequiredTaggedLineParse(XyzFlagTag, line, int.Parse);

                line = toReadFrom.ReadLine();
                PersistenceFlag = RequiredTaggedLineParse(PersistenceFlagTag, line, int.Parse);
            }

            /// <summary>
            /// Builds a header directly from values without reading a stream.
            /// </summary>
            public tgsmFileHeader(string version, int units, double declination, int xyzFlag, int persistenceFlag)
            {
                Version = version;
                Units = units;
                Declination = declination;
                XyzFlag = xyzFlag;
                PersistenceFlag = persistenceFlag;
            }

            /// <summary>
            /// Identity parser, so Version keeps the text left after its tag.
            /// </summary>
            private static T DoNothingParse<T>(T input) => input;

            /// <summary>
            /// Removes every occurrence of the tag, not just a leading one, and parses what
            /// remains; it does not check that the tag is present. A null line at end of file
            /// throws.
            /// </summary>
            private T RequiredTaggedLineParse<T>(string tag, string line, Func<string, T> parseFunc)
            {
                string stripped = line.Replace(tag, "");
                return parseFunc(stripped);
            }

            /// <summary>
            /// didHaveValue tells the header constructor whether this line was used and a new one
            /// must be read.
            /// </summary>
            private T OptionalTaggedLineParse<T>(string tag, string line, Func<string, T> parseFunc, T defaultVal, out bool didHaveValue)
            {
                if (line.StartsWith(tag))
                {
                    T val = RequiredTaggedLineParse(tag, line, parseFunc);

                    didHaveValue = true;
                    return val;
                }
                else
                {
                    didHaveValue = false;
                    return defaultVal;
                }
            }
        }

        /// <summary>
        /// One grid row; every field is set only in the constructor.
        /// </summary>
        public class tgsmJoint
        {
            public readonly double Dip;
            public readonly double DipDirection;

            public readonly double m_X;
            public readonly double m_Y;
            public readonly double m_Z;

            public readonly double m_Persistence;

            public readonly int SetID;

            public readonly int Colour;

            /// <summary>
            /// Takes dip before dip direction, the reverse of the file's column order, which is why
            /// the reader passes column 1 first.
            /// </summary>
            public tgsmJoint(double dip, double dipDirection, int setId, int color,
                double x, double y, double z, double persistence)
            {
                Dip = dip;
                DipDirection = dipDirection;
                SetID = setId;
                Colour = color;

                this.m_X = x;
                this.m_Y = y;
                this.m_Z = z;

                this.m_Persistence = persistence;
            }
        }
    }
}
