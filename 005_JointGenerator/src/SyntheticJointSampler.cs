/*
 * Generates synthetic joints along a location polyline, first finding sample positions and then
 * giving each position one orientation and one radius. The settings choose Latin hypercube or
 * Monte Carlo sampling and configure one Statistics generator that serves every draw this sampler
 * makes. Apparent spacing adds drawn spacings along the polyline itself. True spacing stacks
 * planes normal to the mean joint orientation at drawn spacings and cuts them against the
 * polyline. The number of positions found sets how many dips, dip directions and radii are drawn,
 * and the lists are zipped by index into JointDefinition objects.
 */
using BlockEngineGeometry;
using devDept.Geometry;
using devDept.Graphics;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JointGenerator
{
    public class SyntheticJointStatisticsSettings
    {
        public eSamplingMethod SamplingMethod;

        public bool PseudoRandom;

        public bool RandAlgorithm;

        public int PseudorandomSeed;

        public SyntheticJointStatisticsSettings(eSamplingMethod samplingMethod, bool pseudoRandom = true, bool randAlgorithm = true, int pseudorandomSeed = 10116)
        {
            SamplingMethod = samplingMethod;
            PseudoRandom = pseudoRandom;
            RandAlgorithm = randAlgorithm;
            PseudorandomSeed = pseudorandomSeed;
        }
    }

    public class SyntheticJointStatisticalSampler
    {
        private readonly eSamplingMethod m_samplingMethod;
        private readonly Statistics m_statistics;

        public SyntheticJointStatisticalSampler(SyntheticJointStatisticsSettings settings)
        {
            m_samplingMethod = settings.SamplingMethod;

            m_statistics = new Statistics(settings.PseudoRandom, settings.RandAlgorithm, settings.PseudorandomSeed);
        }

        /// <summary>
        /// The first sample is always at the polyline's start. Each drawn spacing is then added to
        /// a running position until that position passes the polyline's total length.
        /// </summary>
        private void GetApparentSpacing(List<Point3D> locationPoly, StatsDistribution spacing, out int numSamples,
            out List<Point3D> samplesLocation)
        {
            // Calculate cumulative distances
            double[] cumDist = new double[locationPoly.Count];
            cumDist[0] = 0;

            for (int i = 0; i < locationPoly.Count - 1; i++)
            {
                cumDist[i + 1] = cumDist[i] + locationPoly[i].DistanceTo(locationPoly[i + 1]);
            }

            // Determine number of samples
            int numReqSamples = cumDist != null && cumDist.Count() == 1 ? 1 : Convert.ToInt32(cumDist.Last() / spacing.mean);

            // Generate spacing values
            double pos = 0;
            // numReqSamples is the length divided by the mean spacing, or 1 for a single point.
            // Convert.ToInt32 rounds halves to even, so a length of 10 with mean 4 (ratio 2.5)
            // draws 2 spacings, while mean 3 draws 3.
            var samplesDist = new List<double>(numReqSamples);

            // Entry 0 is the start position; later entries are increments, not positions, and are
            // summed back into positions below.
            samplesDist.Add(pos);

            if (numReqSamples >= 1)
            {
                var spacings = m_samplingMethod == eSamplingMethod.LatinHyperCube
                    ? m_statistics.get_latin_samples(spacing, numReqSamples)
                    : m_statistics.get_montecarlo_samples(spacing, numReqSamples);

                foreach (var t in spacings.ToList())
                {
                    pos += t;
                    // Example: length 10 and spacings 3.2, 2.9 and 4.1 give running positions 3.2,
                    // 6.1 and 10.2. The last one passes the end, so samplesDist is [0, 3.2, 2.9]
                    // and three samples result, at 0, 3.2 and 6.1.
                    if (pos > cumDist.Last())
                        break;

                    samplesDist.Add(t);
                }
            }

            numSamples = samplesDist.Count;
            samplesLocation = new List<Point3D>(numSamples);

            // Interpolate each spacing value
            var totDist = 0.0;

            for (int s = 0; s < numSamples; s++)
            {
                // A single-point polyline has no segments, so that point is the location.
                Point3D cen = locationPoly.Count == 1 ? locationPoly[0] : null;

                totDist += samplesDist[s];

                for (int i = 0; i < locationPoly.Count - 1; i++)
                {
                    // The first segment whose far end reaches the running distance holds the
                    // sample. The running distance repeats the sum of pos above, so it stays
                    // within the last cumulative distance.
                    if (cumDist[i + 1] >= totDist)
                    {
                        double distFromPtA = totDist - cumDist[i];
                        cen = InterpolateLine(distFromPtA, locationPoly[i], locationPoly[i + 1]);
                        break;
                    }
                }

                samplesLocation.Add(cen);
            }
        }

        /// <summary>
        /// Each vertex is projected onto the mean joint normal as s = (p·n)/(n·n), and the range of
        /// s bounds the stack of cutting planes.
        /// </summary>
        private void GetTrueSpacing(double meanDip, double meanDipDirection, List<Point3D> locationPoly, StatsDistribution spacing,
            out int numSamples, out List<Point3D> samplesLocation)
        {
            int ptIndex;
            var normal = JointPlaneEquation.GetNormal(meanDip, meanDipDirection);
            var normalL = Vector3D.Dot(normal, normal);
            var s_min = double.MaxValue;
            var s_max = double.MinValue;

            foreach (var p in locationPoly)
            {
                var s = Vector3D.Dot(p, normal) / normalL;

                if (s < s_min) s_min = s;
                if (s > s_max) s_max = s;
            }

            // All vertices project to one value when the polyline lies in a single plane parallel
            // to the joints, so only its first point is returned.
            if (s_min == s_max)
            {
                numSamples = 1;
                samplesLocation = new List<Point3D>() { locationPoly.First() };
                return;
            }

            // These are the ends of the range as points on the line through the origin along the
            // normal; their distance is the length that the spacings fill.
            var location_st = (s_min * normal).AsPoint;
            var location_ed = (s_max * normal).AsPoint;
            var totDist = Point3D.Distance(location_st, location_ed);

            // Determine number of samples
            numSamples = Convert.ToInt32(totDist / spacing.mean);
            samplesLocation = new List<Point3D>(numSamples);

            if (numSamples >= 1)
            {
                var spacings = (m_samplingMethod == eSamplingMethod.LatinHyperCube
                    ? m_statistics.get_latin_samples(spacing, numSamples)
                    : m_statistics.get_montecarlo_samples(spacing, numSamples)).ToList();

                var slices = new List<PlaneEquation>(spacings.Count);
                // The first plane sits at the start of the range, followed by one plane per
                // cumulative spacing until the sum passes totDist. Example with a unit normal:
                // totDist 10 and mean 4 give 2 draws, and spacings 4.3 and 5.1 put planes at
                // offsets 0, 4.3 and 9.4.
                slices.Add(new PlaneEquation(location_st, normal));

                var s = 0.0;

                foreach (var t in spacings)
                {
                    s += t;
                    if (s > totDist)
                        break;

                    var plane = new PlaneEquation(location_st + s * normal, normal);
                    slices.Add(plane);
                }

                // Each segment is cut against every plane. A crossing is kept only if it lies
                // within segment length of both ends, which means it is on the segment. Crossings
                // are then sorted from the segment start, so positions follow the polyline's
                // direction.
                for (ptIndex = 0; ptIndex < locationPoly.Count - 1; ptIndex++)
                {
                    var intersections = new List<Point3D>(slices.Count);

                    foreach (var slice in slices)
                    {
                        if (Utility.LinePlaneIntersection(locationPoly[ptIndex], locationPoly[ptIndex + 1], slice, out var intersection))
                        {
                            var distBetween = locationPoly[ptIndex].DistanceTo(locationPoly[ptIndex + 1]);

                            // Check if the intersection point lies between the start and end points
                            if (intersection.DistanceTo(locationPoly[ptIndex]) <= distBetween &&
                                intersection.DistanceTo(locationPoly[ptIndex + 1]) <= distBetween)
                            {
                                intersections.Add(intersection);
                            }
                        }
                    }

                    var orderedIntersections = intersections.OrderBy(p => Point3D.DistanceSquared(locationPoly[ptIndex], p)).ToList();
                    samplesLocation.AddRange(orderedIntersections);
                }
            }

            // The count is the number of crossings, which can exceed the planes when the polyline
            // bends back through a plane.
            numSamples = samplesLocation.Count;
        }

        /// <summary>
        /// Computes the spacing and sampling positions for joints along a user polyline location. This is done by using RFC functions get_latin_samples or get_montecarlo_samples according to the average
        /// measured or true spacing mean value and standard deviation
        /// </summary>
        /// <param name="jointSetDef">Joint set definition containing orientation and spacing information</param>
        /// <returns>List of <see cref="JointDefinition"/> objects containing joint orientation, size and position of each joint sample</returns>
        public List<JointDefinition> GenerateJointSamples(JointSetDefinition jointSetDef)
        {
            // Check polyline is valid
            if (jointSetDef.LocationPoly == null || jointSetDef.LocationPoly.Count == 0)
            {
                return null;
            }

            // Calculate apparent or true spacings
            int numSamples = 0;
            List<Point3D> samplePositions = null;

            if (jointSetDef.SpacingType == eSpacingType.Apparent)
            {
                GetApparentSpacing(jointSetDef.LocationPoly, jointSetDef.Spacing, out numSamples, out samplePositions);
            }
            else
            {
                GetTrueSpacing(jointSetDef.Dip.mean, jointSetDef.DipDirection.mean, jointSetDef.LocationPoly, 
                    jointSetDef.Spacing, out numSamples, out samplePositions);
            }

            // Create variables to hold individual dip and dip direction values
            List<double> dips = new List<double>(numSamples);
            List<double> dipDirs = new List<double>(numSamples);

            // Generate Fisher samples
            if (jointSetDef.UseFisherDist)
            {
                dips.Capacity = numSamples;
                dipDirs.Capacity = numSamples;

                for (int i = 0; i < numSamples; i++)
                {
                    double rd = 0.0, dd = 0.0;
                    // Each call yields one dip and dip-direction pair about the mean pole, with
                    // the UseFisherK flag passed as 1 or 0 alongside FisherVal.
                    m_statistics.generate_fisher_pole(jointSetDef.Dip.mean, jointSetDef.DipDirection.mean, jointSetDef.UseFisherK == true ? 1 : 0, jointSetDef.FisherVal,
                        ref rd, ref dd);

                    dips.Add(rd);
                    dipDirs.Add(dd);
                }
            }
            // generate orientation samples as selected in joint statistics
            else if (m_samplingMethod == eSamplingMethod.LatinHyperCube)
            {
                // Without the Fisher option, dip and dip direction are drawn independently from
                // their own distributions.
                dips = m_statistics.get_latin_samples(jointSetDef.Dip, numSamples).ToList();
                dipDirs = m_statistics.get_latin_samples(jointSetDef.DipDirection, numSamples).ToList();
            }
            else
            {
                dips = m_statistics.get_montecarlo_samples(jointSetDef.Dip, numSamples).ToList();
                dipDirs = m_statistics.get_montecarlo_samples(jointSetDef.DipDirection, numSamples).ToList();
            }

            var radii = m_samplingMethod == eSamplingMethod.LatinHyperCube
                ? m_statistics.get_latin_samples(jointSetDef.Radius, numSamples)
                : m_statistics.get_montecarlo_samples(jointSetDef.Radius, numSamples);

            // Create joint definitions
            var joints = new List<JointDefinition>(numSamples);

            // Index i ties one position, orientation and radius together, so each list must hold
            // at least numSamples entries.
            for (int i = 0; i < numSamples; i++)
            {
                // Create joint based on definition
                var joint = new JointDefinition(dips[i], dipDirs[i], radii[i], samplePositions[i]);

                joints.Add(joint);
            }

            return joints;
        }

        private Point3D InterpolateLine(double dist, Point3D pt_start, Point3D pt_end)
        {
            var deltaV = pt_end - pt_start;
            var mag = pt_start.DistanceTo(pt_end);

            // Moves dist along the unit direction. Equal end points give the start point.
            if (mag == 0)
                return pt_start;

            // dist is not clamped, so values beyond the segment length extrapolate past pt_end.
            // Example: from (0,0,0) to (4,0,0) with dist 1 gives (1,0,0).
            return pt_start + deltaV / mag * dist;
        }
    }
}
