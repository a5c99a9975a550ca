/*
 * Loads a comma-separated point file into memory. The TgsmFile constructor opens, parses and
 * closes the file in one pass: first a fixed header holding the version, a normals flag and a
 * colour flag, then one TgsmRow per line until a POINTS_END line. Any malformed header line or row
 * makes the constructor throw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;

namespace JointBlock_Model
{
    public class _3gsmReader
    {
        public class TgsmFile
        {
            const string VersionLabel = "VERSION=";
            const string NormalLabel = "NORMAL=";
            const string ColorLabel = "COLOUR=";
            const string PointStartLabel = "POINTS_START";
            const string PointEndLabel = "POINTS_END";

            public readonly Version fileVersion;
            public readonly bool hasNormals;
            public readonly bool hasColor;

            public readonly IEnumerable<TgsmRow> rows;

            /// <summary>
            /// Header lines must come in this order. For example, "VERSION=1.0" yields Version 1.0,
            /// "NORMAL=1" parses to the int 1 and then true (any nonzero value is true), and
            /// "COLOUR=0" gives false. The POINTS_START line is checked only for its label.
            /// </summary>
            public TgsmFile(string fileName)
            {
                using (FileStream fStream = File.OpenRead(fileName))
                using (StreamReader sReader = new StreamReader(fStream, Encoding.UTF8, true))
                {
                    string line0 = sReader.ReadLine();
                    var versionString = RemoveLabel(line0, VersionLabel);
                    fileVersion = Version.Parse(versionString);

                    string line1 = sReader.ReadLine();
                    var normalsString = RemoveLabel(line1, NormalLabel);
                    hasNormals = Convert.ToBoolean(int.Parse(normalsString));

                    string line2 = sReader.ReadLine();
                    var colorString = RemoveLabel(line2, ColorLabel);
                    hasColor = Convert.ToBoolean(int.Parse(colorString));

                    string line3 = sReader.ReadLine(); //start label
                    RemoveLabel(line3, PointStartLabel);

                    // The count line is read and discarded; the number of rows is determined only
                    // by the end label.
                    string line4 = sReader.ReadLine(); //has to be int for number of items
                    var rowsOut = new List<TgsmRow>();
                    rows = rowsOut;

                    string lineRow;
                    // The end line must match POINTS_END exactly, so trailing spaces prevent a
                    // match. If the file ends first, ReadLine returns null and the Split call
                    // throws.
                    while ((lineRow = sReader.ReadLine()) != PointEndLabel)
                    {
                        //read row
                        var splitRows = lineRow.Split(',');
                        // InvariantCulture makes '.' the decimal separator regardless of the
                        // machine's locale.
                        double xEasting = double.Parse(splitRows[0], CultureInfo.InvariantCulture);
                        double yNorthing = double.Parse(splitRows[1], CultureInfo.InvariantCulture);
                        double zUp = double.Parse(splitRows[2], CultureInfo.InvariantCulture);

                        double nx = TgsmRow.NoDoubleValue;
                        double ny = TgsmRow.NoDoubleValue;
                        double nz = TgsmRow.NoDoubleValue;
                        byte red = 0;
                        byte green = 0;
                        byte blue = 0;
                        // Column layout is x,y,z,nx,ny,nz[,colour] with normals, so colour sits at
                        // index 6, or x,y,z[,colour] without normals, where colour sits at index
                        // 3.
                        if (hasNormals)
                        {
                            nx = double.Parse(splitRows[3], CultureInfo.InvariantCulture);
                            ny = double.Parse(splitRows[4], CultureInfo.InvariantCulture);
                            nz = double.Parse(splitRows[5], CultureInfo.InvariantCulture);

                            if(hasColor) ParseColorBytes(splitRows[6], out red, out green, out blue);
                        }
                        else if(hasColor) ParseColorBytes(splitRows[3], out red, out green, out blue);

                        //add row
                        var rOut = new TgsmRow(xEasting, yNorthing, zUp, nx, ny, nz, red, green, blue);
                        rowsOut.Add(rOut);
                    }
                }
            }


            /// <summary>
            /// The label is removed wherever it occurs in the line, and the rest is returned
            /// unchanged. A line without the label raises InvalidOperationException.
            /// </summary>
            private string RemoveLabel(string sourceLine, string label)
            {
                int i = sourceLine.IndexOf(label);
                if (i >= 0)
                {
                    return sourceLine.Remove(i, label.Length);
                }
                else
                {
                    throw new InvalidOperationException("illformed file");
                }
            }

            /// <summary>
            /// Characters 0–1 are skipped, and pairs at 2–3, 4–5 and 6–7 are read as hex. If
            /// characters 2–7 are "FF8040", the result is R=255, G=128, B=64.
            /// </summary>
            private void ParseColorBytes(string hexColorNoAlpha, out byte R, out byte G, out byte B)
            {
                string sR = hexColorNoAlpha.Substring(2 * 1, 2);
                R = byte.Parse(sR, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                string sG = hexColorNoAlpha.Substring(2 * 2, 2);
                G = byte.Parse(sG, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                string sB = hexColorNoAlpha.Substring(2 * 3, 2);
                B = byte.Parse(sB, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
        }

        public class TgsmRow
        {
            /// <summary>
            /// Marks normal components that the file does not supply. Colour bytes stay 0 when
            /// absent, so hasColor must be checked to tell them from black.
            /// </summary>
            public const double NoDoubleValue = double.PositiveInfinity;

            public readonly double xEasting;
            public readonly double yNorthing;
            public readonly double zUp;

            public readonly double nX;
            public readonly double nY;
            public readonly double nZ;

            public readonly byte red;
            public readonly byte green;
            public readonly byte blue;
            

            public TgsmRow(double xEasting, double yNorthing, double zUp, double nx, double ny, double nz, byte R, byte G, byte B)
            {
                this.xEasting = xEasting;
                this.yNorthing = yNorthing;
                this.zUp = zUp;
                this.nX = nx;
                this.nY = ny;
                this.nZ = nz;
                this.red = R;
                this.green = G;
                this.blue = B;

            }
        }


       
    }
}
