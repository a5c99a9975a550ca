/*
 * Reads and writes SolveTor projects and derives the names of files kept beside a project.
 * OpenProject and SaveProject hand the whole file to FileIOV2. SaveNonGeometricData and
 * ReadNonGeometricData write and read the XML sections for stages, property library, settings,
 * function library, seismic load, borehole settings and groups under matching element names.
 * Reading restores stages, then the property library, and only then links borehole water settings,
 * since that step scans the library. Property entries round-trip through their ValueType label,
 * which ReadPropertyLibrary maps back to a type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JointBlock_Model;
using JointBlock_Model.Model;
using RFC;
using SolveTor.IO;

namespace SolveTor
{
    public class Persister : RFC.IOCore.Persister
    {
        /// <summary>
        /// Returns uint.MaxValue when the project has no TempBaseFile or the number file cannot be
        /// opened or parsed, and 0 when that file does not exist. The file sits beside the temp
        /// base file: for p.tmp it is p.solvetor_compute.crc.
        /// </summary>
        public static uint GetTempCRC(SolveTorProject project)
        {
            if (project.TempBaseFile != null)
            {
                string tdir = TemporaryPersistence.getTemporaryDirectory();
                string crcfile = Path.ChangeExtension(project.TempBaseFile, "solvetor_compute.crc");

                uint tcrc = 0;
                if (File.Exists(crcfile))
                {
                    try
                    {
                        using (var sr = new StreamReader(Alphaleonis.Win32.Filesystem.File.Open(crcfile, FileMode.Open)))
                        {
                            // The whole file text must be an unsigned 32-bit integer. Empty,
                            // non-numeric or out-of-range text throws, and the catch below reports
                            // it as uint.MaxValue.
                            tcrc = Convert.ToUInt32(sr.ReadToEnd());
                        }
                    }
                    catch (System.Exception)
                    {
                        return uint.MaxValue;
                    }
                }

                return tcrc;
            }
            return uint.MaxValue;
        }

        /// <summary>
        /// Swaps only the extension, so model.abc becomes model.solvetor_display;
        /// GetGeomFileLocation does the same with solvetor_geom.
        /// </summary>
        public static string GetDisplayOptionsFileLocation(string projectFileLocation)
        {
            return Path.ChangeExtension(projectFileLocation, "solvetor_display");
        }

        public static SolveTorProject OpenProject(
            string location,
            ILongActionHandler action_handler,
            IDefaultsIO defaultsProvider,
            out string log,
            NodeReader.SupplementaryData supplementary_data = null,
            bool skipMeshLoading = false)
        {
            log = null;
            return FileIOV2.load(location, action_handler, defaultsProvider, out log, supplementary_data, skipMeshLoading);
        }

        public static bool SaveProject(
            SolveTorProject project,
            string new_location,
            out string log)
        {
            // FileIOV2.save_overwrite returns the success flag and the log together; they are
            // split into the return value and the out parameter.
            var (saved, saveLog) = FileIOV2.save_overwrite(new_location, project);
            log = saveLog;
            return saved;
        }


        public static string GetGeomFileLocation(string projectFileLocation)
        {
            return Path.ChangeExtension(projectFileLocation, "solvetor_geom");
        }

        public static void ReadNonGeometricData(
          XObjectElement xProject,
          SolveTorProject project,
          XDocumentWithMetadata xDoc)
        {
            // A Stages element is required: ReadStages enumerates it without a null check, so a
            // file without one throws here.
            ReadStages(xProject.ObjectElement("Stages"), project, xDoc);

            var ft = System.DateTime.Now.ToFileTime();
            xProject.Item("LastSaveTime", ft);
            project.LastFileSaveTime = System.DateTime.FromFileTime(ft);

            // The library is read before UpdateBoreholeWaterSettings, which searches it for the
            // borehole water surface. A missing PropertyLibrary element leaves the library
            // unchanged.
            ReadPropertyLibrary(xProject.ObjectElement("PropertyLibrary"), project, xDoc);

            UpdateBoreholeWaterSettings(project);

            project.AnalysisSetting.fromXML(xProject.ObjectElement("AnalysisSettings"), xDoc);

            project.DescriptionSetting.fromXML(xProject.ObjectElement("DescriptionSetting"), xDoc);
            project.functionLibrary.fromXML(xProject.ObjectElement("functionLibrary"), xDoc);
            project.SeismicLoad.fromXML(xProject.ObjectElement("SeismicLoad"), xDoc);
            // BoreholeSettings is optional; without it the graph's current borehole settings are
            // kept.
            var bselement = xProject.ObjectElement("BoreholeSettings");
            if (bselement != null)
                project.AlroRioGraph.borehole_container.BoreholeSettings.fromXML(bselement, xDoc);

            ReadGroupInformation(xProject.ObjectElement("GroupDefinitions"), project, xDoc);
        }

        public static XObjectElement SaveNonGeometricData(XDocumentWithMetadata xDoc, XObjectElement xProject, SolveTorProject project)
        {
            project.LastFileSaveTime = System.DateTime.Now;
            // Version labels for the SolveTor file format and the shared CAD model are recorded in
            // the document metadata before any content is added.
            xDoc.addVersionMetadata(PersisterConstants.SOLVETOR_FILE_VERSION_LABEL, PersisterConstants.SOLVETOR_FILE_VERSION, "F3");
            xDoc.addVersionMetadata(RFCPersisterConstants.RFC_CAD_MODEL_VERSION_LABEL, RFCPersisterConstants.RFC_CAD_MODEL_VERSION, "F3");

            // Element names written here must match those ReadNonGeometricData looks up.
            // StageCount and PropertyCount are written alongside their collections but are not
            // read back there.
            xProject.Add(new XObjectElement("StageCount", typeof(int), project.Stages.Count));
            xProject.Add(new XObjectElement("LastSaveTime", typeof(long), project.LastFileSaveTime.ToFileTime()));

            xProject.Add(SaveStages(new XObjectElement("Stages", typeof(System.Collections.ObjectModel.ReadOnlyObservableCollection<Stage>)), project.Stages, xDoc));

            xProject.Add(new XObjectElement("PropertyCount", typeof(int), project.PropertyLibrary.Count));
            xProject.Add(SavePropertyLibrary(new XObjectElement("PropertyLibrary", typeof(System.Collections.ObjectModel.ReadOnlyCollection<PropertyData>)), project.PropertyLibrary, xDoc));
            xProject.Add(project.AnalysisSetting.toXML(new XObjectElement("AnalysisSettings", typeof(JointBlock_Model.AnalysisSettings)), xDoc));
            xProject.Add(project.DescriptionSetting.toXML(new XObjectElement("DescriptionSetting", typeof(DescriptionSettings)), xDoc));
            xProject.Add(project.functionLibrary.toXML(new XObjectElement("functionLibrary", typeof(SolveTorFunctionLibrary)),xDoc));
            xProject.Add(project.SeismicLoad.toXML(new XObjectElement("SeismicLoad", typeof(JointBlock_Model.JointBlockSeismicLoading)), xDoc));
            xProject.Add(project.AlroRioGraph.borehole_container.BoreholeSettings.toXML(new XObjectElement("BoreholeSettings", typeof(BoreholeSettings)), xDoc));
            xProject.Add(SaveGroupInformation(new XObjectElement("GroupDefinitions", typeof(System.Collections.ObjectModel.ObservableCollection<GroupModel>)), project, xDoc));

            return xProject;
        }

        /// <summary>
        /// Each stage is written, in collection order, under a Stage element typed with its runtime
        /// type.
        /// </summary>
        protected static XObjectElement SaveStages(XObjectElement xStages, IReadOnlyObservableCollection<Stage> stages, XDocumentWithMetadata xDoc)
        {
            foreach (var stage in stages)
            {
                xStages.Add(stage.toXML(new XObjectElement("Stage", stage.GetType()), xDoc));
            }
            return xStages;
        }

        protected static void ReadStages(XObjectElement xStages, StagedProject project, XDocumentWithMetadata xDoc)
        {
            foreach (XObjectElement st in xStages.ObjectElements())
            {
                // Each stage starts from a Stage built with empty strings and takes its values
                // from fromXML; stages are added in file order.
                var stage = new RFC.Stage("", "");
                stage.fromXML(st, xDoc);
                project.addStage(stage);
            }
        }
        /// <summary>
        /// Removes primitive geometry nodes that have no children and are hidden from the
        /// visibility tree. Candidates are gathered first and removed afterwards, so GeometryNodes
        /// is not changed while it is enumerated. Each removal drops the node's surface imprint,
        /// then its subtree.
        /// </summary>
        public static void RemoveGarbage(CAD3DProject project)
        {
            List<PrimitiveGeomNode> cont = new List<PrimitiveGeomNode>();
            foreach (var pgn in project.GeomGraph.GeometryNodes)
                if (pgn is PrimitiveGeomNode)
                {
                    var prim_pgn = pgn as PrimitiveGeomNode;
                    if (prim_pgn.Children.Count == 0 && prim_pgn.hide_from_visibility_tree)
                    {
                        cont.Add(prim_pgn);
                    }
                }
            foreach (var pgn in cont)
            {
                project.GeomGraph.removeSurfaceImprintWritable(pgn);
                project.GeomGraph.removeSubTreeFromGraph(pgn, null);
            }
        }
        protected static XObjectElement SavePropertyLibrary(XObjectElement xPropertyLibrary, System.Collections.ObjectModel.ReadOnlyCollection<PropertyData> propertyLibrary, XDocumentWithMetadata xDoc)
        {
            foreach (var pdata in propertyLibrary)
            {
                {
                    XObjectElement xPD = new XObjectElement("PropertyData", pdata.GetType());

                    // ReadPropertyLibrary switches on the label stored as ValueType: the FileLabel
                    // when set, else the full type name. A label that switch does not list is
                    // skipped when the file is read.
                    if (string.IsNullOrEmpty(pdata.FileLabel))
                        xPD.ValueType = pdata.GetType().ToString();
                    else
                        xPD.ValueType = pdata.FileLabel;

                    xPropertyLibrary.Add(pdata.toXML(xPD, xDoc));
                }
            }

            return xPropertyLibrary;
        }

        protected static void ReadPropertyLibrary(XObjectElement xPropertyLibrary, SolveTorProject project, XDocumentWithMetadata xDoc)
        {
            if (xPropertyLibrary == null)
                return;

            foreach (XObjectElement xProp in xPropertyLibrary.ObjectElements())
            {
                PropertyData pData = null;
                // An unrecognised ValueType leaves pData null, so that entry is dropped without
                // error. Several types accept both a type-name label and a display label; for
                // example, "SolveTor.MaterialData" and "Material Property" both give MaterialData.
                switch (xProp.ValueType)
                {
                    case "SolveTor.MaterialData":
                    case "Material Property":
                        {
                            // Entries that call restoreDefaults get unit-based defaults before
                            // fromXML, so values missing from the XML keep those defaults.
                            // Material uses project.Units; the others use
                            // project.AnalysisSetting.Units as it stands before
                            // ReadNonGeometricData reads the AnalysisSettings element.
                            pData = new JointBlock_Model.MaterialData(project);
                            (pData as JointBlock_Model.MaterialData).restoreDefaults(project.Units);
                        }
                        break;
                    case "Bolt Property":
                        {
                            pData = new JointBlock_Model.BlockJointBoltData(project);
                        }
                        break;
                    case "Load Property":
                        {
                            pData = new JointBlockLoadConditions(project);
                            (pData as JointBlockLoadConditions).restoreDefaults((project.AnalysisSetting.Units));
                        }
                        break;
                    case "Support Pressure Property":
                        {
                            pData = new SupportPressureConditions(project);
                            (pData as SupportPressureConditions).restoreDefaults(project.AnalysisSetting.Units);
                        }
                        break;
                    case "Shotcrete Conditions Property":
                        {
                            pData = new ShotcreteConditions(project);
                            (pData as ShotcreteConditions).restoreDefaults(project.AnalysisSetting.Units);
                        }
                        break;
                    case "Interface Property":
                    case "Joint Property":
                        {
                            pData = new JointData(project);
                        }
                        break;
                    case "Synthetic Joint Data":
                        {
                            pData = new SyntheticJointData(project);
                        }
                        break;
                    case "Measured Joint Data":
                        {
                            pData = new MeasuredJointData(project);
                        }
                        break;
                    case "Single Section Data":
                        {
                            pData = new SingleSectionData();
                        }
                        break;

                    case "Shotcrete Property":
                        {
                            pData = new ShotcreteData(project);
                        }
                        break;

                    case "Slope Limit":
                        {
                            pData = new SolveTorSlopeLimitData();
                        }
                        break;

                    case "Water Surface":
                        {
                            pData = new WaterSurfaceData();
                        }
                        break;

                    case "Water Table Surface By Location":
                        {
                            pData = new WaterSurfaceByLocationData();
                        }
                        break;

                    case "PWP Point Set":
                    case "PWPPointSetData":
                        {
                            pData = new PWPPointSetData();
                        }
                        break;

                    case "Borehole Property":
                    case "RFC.BoreholeData":
                        {
                            pData = new BoreholeData();
                        }
                        break;

                    case "Joint Trace Data":
                        {
                            pData = new JointTraceData(project);
                        }
                        break;
                }
                if (pData != null)
                {
                    // fromXML runs before AddPropertyData, so each entry is added to the project
                    // with its values from the file already set.
                    pData.fromXML(xProp, xDoc);
                    project.AddPropertyData(pData);
                }
            }
        }
        /// <summary>
        /// The first WaterSurfaceData flagged is_borehole_setting becomes the graph's borehole
        /// water settings, and any later flagged ones are ignored. If none is flagged, the graph
        /// keeps its existing value. Every entry in BoreholePropsLibrary then takes the graph's
        /// borehole water settings.
        /// </summary>
        public static void UpdateBoreholeWaterSettings(SolveTorProject project)
        {
            foreach (var x in project.PropertyLibrary)
            {
                if (x is WaterSurfaceData && (x as WaterSurfaceData).is_borehole_setting)
                {
                    project.AlroRioGraph.borehole_water_settings = (x as WaterSurfaceData);
                    break;
                }
            }
            foreach (var x in project.BoreholePropsLibrary)
            {
                (x as BoreholeData).water_settings = project.GeomGraph.borehole_water_settings;
            }
        }
    }
}
