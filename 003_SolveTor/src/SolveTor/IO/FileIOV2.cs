/*
 * Loads and saves a SolveTor project as an archive that holds a project XML entry, a geometry
 * entry, a selection-groups entry and texture data, while computed results live in separate files
 * tied to the project location. Loading builds a new project and checks that the file exists.
 * Inside one action passed to the long-action handler's ExecOnGUI, it reads the XML, rejects newer
 * file versions, then reads non-geometric data, geometry nodes, selection groups, textures and
 * finally the computed results. Saving removes the old entries, writes the XML through a temporary
 * file, then writes geometry, selection groups and textures, and either saves or clears the result
 * files depending on whether results are available. The public wrappers turn failures into a null
 * project with a log, or into a false flag with a message.
 */
using devDept.Geometry;
using JointBlock_Model.Model;
using JointGenerator;
using RFC;
using RFC.IO;
using RFC.IOCore;
using static RFC.NodeReader;
using RFC.UserDefSupport;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;


namespace SolveTor.IO
{
    public static class FileIOV2
    {
        /// <summary>
        /// These names identify entries inside the project archive, and load and save both use
        /// them, so after a rename, load no longer finds entries written under the old name.
        /// </summary>
        public const string ProjectKey = "project";
        public const string GeometryKey = "geometry";
        public const string MeshKey = "mesh";
        public const string SelectionGroupsKey = "selection_groups";

        /// <summary>
        /// Returns the loaded project, or null when loading fails. A LoadException's message
        /// becomes the log, and any other exception gives null with the log left null. On success
        /// the log holds the collected warnings, or null when there are none.
        /// </summary>
        public static SolveTorProject load(string location, ILongActionHandler long_action_handler, RFC.IDefaultsIO defaultsProvider, out string log, SupplementaryData supplementary_data, bool skipMeshLoading = false)
        {
            log = null;

            try
            {
                return _load_transaction(location, long_action_handler, defaultsProvider, out log, supplementary_data, skipMeshLoading);
            }
            catch (LoadException ex)
            {
                log = ex.Message;
            }
            catch (Exception)
            {
                var strng = new System.Text.StringBuilder();
                strng.AppendLine("Find out where the exception was thrown, and use LoadException instead.");
                strng.AppendLine("This is to make sure we are aware of the exceptions being caught.");
            }
            
            return null;
        }

        /// <summary>
        /// longActionHandler is optional, but recommended for file loading to keep UI responsive
        /// </summary>
        public static SolveTorProject _load_transaction(string location, ILongActionHandler longActionHandler, RFC.IDefaultsIO defaultsProvider, out string warnings, SupplementaryData supplementaryData = null, bool skipMeshLoading = false, bool full_load = false)
        {
            // Warnings from the version check and from result loading are appended here and are
            // returned only if the whole load finishes.
            string functionLocalWarning = String.Empty;

            SolveTorProject project = null;
            project = new SolveTorProject(location,  false, false, longActionHandler, defaultsProvider);
            project.Title = project.getDefaultTitle();

            // A missing file is reported as a LoadException, which the load wrapper turns into the
            // log text.
            if (!Alphaleonis.Win32.Filesystem.File.Exists(location))
            {
                throw new LoadException($"Could not read \"{location}\"\n\nFile no longer exists");
            }

            using (var archive = Archiver.open_at(location, false))
            {
                project.LongActionHandler.SetupLongAction("Reading File", false);
                project.LongActionHandler.DoLongAction(
                    (sender, e) =>
                    {
                        var bw = sender as RFCBackgroundWorker;

                        // Every read below runs inside this action. The archive stays open
                        // throughout because the enclosing using block disposes it only after
                        // DoLongAction returns.
                        bw.LongActionHandler.ExecOnGUI(new Action(() =>
                        {
                            var xDoc = new XDocumentWithMetadata();
                            XObjectElement projectDataEle = null;
                            try
                            {
                                string error;
                                using (var stm = archive.deserialize(ProjectKey))
                                {
                                    projectDataEle = xDoc.Load(stm, out error);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure while opening or parsing the project entry becomes a
                                // LoadException that carries the file path and the system message.
                                throw new LoadException($"Could not read \"{location}\"\n\nSystem returned the following error:\n{ex.Message}");
                            }

                            var file_version = xDoc.getVersionMetadata(PersisterConstants.SOLVETOR_FILE_VERSION_LABEL);
                            project.file_saved_version = file_version;
                            // Only files whose version is above the supported constant are
                            // rejected, and equal or older versions continue to load.
                            if (file_version > PersisterConstants.SOLVETOR_FILE_VERSION) //Version 1.001
                            {
                                //This is if we are at a greater version than supported.
                                throw new LoadException($"File \"{location}\" was written with a newer version of SolveTor.\n\nFile Version: {file_version:F3}\nApplication Version: {1.001:F3}\n\n" +
                                    "Proceeding with reading it might result in some properties missing or application crashing in the worst case. Please open with the newer version of the program.");
                            }

                            // Any version-specific warning is appended to the collected warnings.
                            if (DoesFileHaveWarnings(file_version, out string warning))
                            {
                                functionLocalWarning += warning;
                            }

                            try
                            {
                                RFC.TexturesSaveLoad.LoadTextures(archive, project);

                                // The shared static issue flag is cleared both before and after
                                // the non-geometric read, so a value left from elsewhere cannot
                                // affect this read and this read leaves none behind.
                                XObjectElement.hadIssue = false;
                                Persister.ReadNonGeometricData(projectDataEle, project, xDoc);
                                XObjectElement.hadIssue = false;


                                // The handler is kept alive between each stage of the load.
                                bw.LongActionHandler.KeepAlive(1000);

                                NodeReader reader = null;

                                reader = new SolveTorNodeReader(project);

                                if (archive.file_exists(GeometryKey))
                                {
                                    using (var geom_list = archive.deserialize(GeometryKey))
                                    {
                                        // The reader receives the archive's geometry database
                                        // before any nodes are read from the geometry entry.
                                        reader.geometry_database = archive.database;
                                        var geometry_type_memorystream = new MemoryStream();

                                        geom_list.CopyTo(geometry_type_memorystream);
                                        // CopyTo leaves the memory stream at its end, so rewinding
                                        // to 0 lets the reader start from the first byte.
                                        geometry_type_memorystream.Position = 0;

                                        // With skipMeshLoading set, display updates are suppressed
                                        // and only node metadata is read, and the suppression is
                                        // begun and ended around the node read.
                                        if (skipMeshLoading)
                                        {
                                            project.AlroRioGraph.BeginTotalSuppression();
                                            reader.OnlyLoadNodeMetaData = true; // Doesnt render the big objects if its not used for analysis.
                                        }
                                        // A failed node read becomes a LoadException that carries
                                        // the reader's error text.
                                        if (!reader.ReadGeometryNodes(geometry_type_memorystream, out string errorString, false))
                                        {
                                            throw new LoadException(errorString);
                                        }
                                        if (skipMeshLoading)
                                        {
                                            project.AlroRioGraph.EndTotalSuppression();
                                        }
                                        // Supplementary data is filled only when the caller passes
                                        // an object and the archive has a geometry entry.
                                        if (supplementaryData != null)
                                        {
                                            reader.getSupplementaryData(supplementaryData);
                                        }
                                    }
                                }

                                bw.LongActionHandler.KeepAlive(1000);

                                if (archive.file_exists(MeshKey))
                                {
                                    var temp_file = Alphaleonis.Win32.Filesystem.Path.GetTempFileName();
                                    using (var file = archive.deserialize(MeshKey))
                                    {
                                        using(var tempFileStream = Alphaleonis.Win32.Filesystem.File.Create(temp_file))
                                        {
                                            file.CopyTo(tempFileStream);
                                        }
                                    }
                                    Alphaleonis.Win32.Filesystem.File.Delete(temp_file);
                                }

                                bw.LongActionHandler.KeepAlive(1000);

                                // Selection groups are read after the geometry nodes, which
                                // matches the save side, where they are written after those nodes.
                                project.GeomGraph.GeometryDisplayControl.load_from_archive(project, SelectionGroupsKey, archive);
                                string error2;
                                project.notifyAfterLoad(out error2);

                                bw.LongActionHandler.KeepAlive(1000);
                                RFC.TexturesSaveLoad.LoadNodeTextureMaqppingModels(archive, project);
                                RFC.TexturesSaveLoad.LoadNodeAppliedTextures(archive, project);

                                // The original joint nodes, plus a joint helper set up from the
                                // analysis disc count and rotation angle, are handed to result
                                // loading.
                                var jointSurfaceGeomNodes = project.AlroRioGraph.getOriginalJointSurfaceGeometryNodes();
                                var jointNodes = project.AlroRioGraph.getOriginalMeasuredJointNodes();
                                var syntheticJointNodes = project.AlroRioGraph.getOriginalSyntheticJointNodes();
                                var jointInfoHelper = new JointInfoHelper();
                                jointInfoHelper.InitializeJointGeometryOperations(project.AnalysisSetting.numDisc, project.AnalysisSetting.joint_rot_angle);

                                // If result files fail to load, their warning is appended and
                                // compute validity is left untouched. If they load and contain at
                                // least one stage, compute is marked valid.
                                if (!project.LoadAllComputedResultFiles(project.Location, project.AnalysisSetting.SuccessiveFailure, out warning, jointSurfaceGeomNodes, jointNodes, syntheticJointNodes, jointInfoHelper))
                                {
                                    functionLocalWarning += warning;
                                }
                                // Results read with the project are valid, as they were when saved.
                                else if (project.unitBlocksComputedResults.stagedResults.Count > 0)
                                {
                                    project.UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.Yes);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Every exception in this block, including the LoadExceptions
                                // raised above, is rethrown as a LoadException that keeps only the
                                // original message.
                                throw new LoadException(ex.Message);
                            }
                        }));
                    });
            }

            // An empty warning string is returned as null, so callers test for null rather than
            // for an empty string.
            warnings = functionLocalWarning == String.Empty ? null : functionLocalWarning;

            return project;
        }

        private static bool DoesFileHaveWarnings(double currentVersion, out string warning)
        {
            // Reserved for future use. File version is now retrieved. Thus we can show custom warning messages
            // for files with a specific version (legacy/missing features).
            warning = String.Empty;
            // For every version this reports no warning.
            return false;
        }


        /// <summary>
        /// Returns a success flag and a message, and the message is empty on success. A read-only
        /// target is refused before the archive is touched.
        /// </summary>
        public static (bool, string) save_overwrite(string path, SolveTorProject project)
        {

            if (RFC.IO.FileExtension.exists_and_is_readonly(path))
            {
                return (false, "File is readonly and cannot be written to. Please use Save As to write to this file or change the file attributes.");
            }
            try
            {
                // The archiver runs the save transaction against the file at path. Backup and
                // write failures become a false result with a message, while other exceptions are
                // not caught here.
                Archiver.save_transaction_with_backup(path,
                    (archive) =>
                    {
                        _save_transaction(archive, project, path);
                    });
            }
            catch (ArchiverBackupException ex)
            {
                return (false, "There was an issue with creating the backup of the file: " + ex.Message + " Nothing has been saved.");
            }
            catch (ArchiverWriteException ex)
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("There was an error saving the file: " + ex.Message + ". Nothing has been saved.");

                return (false, sb.ToString());
            }
            return (true, "");
        }

        /// <summary>
        /// This function commits any overwriting into the archive.
        /// An exception is thrown if the file wasnt written to correctly.
        /// </summary>
        public static void _save_transaction(Archiver archive, SolveTorProject project, string path = null)
        {
            // The project, geometry and mesh entries are removed from the archive's file set
            // first. The project and geometry entries are written again below, but the mesh entry
            // is not.
            archive.files -= new string[] { ProjectKey, GeometryKey, MeshKey };

            // Garbage is removed from the project before any of it is serialized.
            Persister.RemoveGarbage(project);

            // The temporary file is created and closed only so its attributes can be tested. When
            // it comes out read-only, the whole body is skipped and nothing is written back.
            var fileName = Alphaleonis.Win32.Filesystem.Path.GetTempFileName();
            using (var _ = Alphaleonis.Win32.Filesystem.File.Create(fileName))
            {
                _.Close();

                FileAttributes attributes = Alphaleonis.Win32.Filesystem.File.GetAttributes(fileName);

                if (!attributes.HasFlag(FileAttributes.ReadOnly))
                {
                    var xDoc = new XDocumentWithMetadata();
                    // The executing assembly's product version is stored as metadata in the
                    // project XML.
                    xDoc.Metadata.Add("SOLVETOR_ASSEMBLY_VERSION",
                        FileVersionInfo.GetVersionInfo(
                            Assembly.GetExecutingAssembly().Location
                        ).ProductVersion
                    );
                    XObjectElement root = Persister.SaveNonGeometricData(xDoc, new XObjectElement("SolveTorProject", typeof(SolveTorProject)), project);

                    // If the XML cannot be written to the temporary file, a SaveException with the
                    // error text stops the save before anything else is written.
                    if (!xDoc.Save(fileName, root, out string error))
                    {
                        throw new RFC.IOCore.SaveException(error);
                    }

                    // The XML temporary file is copied into the archive as the project entry and
                    // then deleted.
                    archive.create_file_from_file(FileIOV2.ProjectKey, fileName);
                    Alphaleonis.Win32.Filesystem.File.Delete(fileName);

                    RFC.TexturesSaveLoad.SaveTextures(archive, project);

                    var writer = new SolveTorNodeWriter(project);

                    // The geometry file path is derived from the temporary file's name. That file
                    // becomes the geometry entry after selection groups are saved, and is then
                    // deleted.
                    string geomFilePath = Persister.GetGeomFileLocation(fileName);
                    writer.SaveGeometryNodes(geomFilePath);
                    writer.save_geometries_in_database(archive.database);
                    // This must be after geometry nodes are saved
                    project.GeomGraph.GeometryDisplayControl.save_in_archive(SelectionGroupsKey, archive);
                    archive.create_file_from_file(FileIOV2.GeometryKey, geomFilePath);
                    Alphaleonis.Win32.Filesystem.File.Delete(geomFilePath);
                    RFC.TexturesSaveLoad.SaveNodeTexutreMappingModels(archive, project);
                    RFC.TexturesSaveLoad.SaveNodeAppliedTextures(archive, project);

                    // After a save, the project records the current file version as its saved
                    // version.
                    project.file_saved_version = PersisterConstants.SOLVETOR_FILE_VERSION;

                    // Results no longer valid (the model changed since Compute) are not kept: an open takes what is saved as valid.
                    if (project.ResultsAvailable)
                        project.SaveAllComputedResultFiles(path ?? project.Location);
                    else
                        new ResultsIODirectoryManager(path ?? project.Location, ResultsIoFileNaming.UnitBlocks).ClearAllResultsFiles();
                }
            }
        }
    }
}
