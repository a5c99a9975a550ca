/*
 * Vertex lists of the tunnel's near and far end faces; both stay null without a tunnel geometry
 * section.
 */
using System.Collections.Generic;

namespace RFCFileReader.UnWedge
{
    public class UnWedgeTunnelInfo
    {
        public List<(double x, double y, double z)> m_opening_section_start;
        public List<(double x, double y, double z)> m_opening_section_end;
    }
}
