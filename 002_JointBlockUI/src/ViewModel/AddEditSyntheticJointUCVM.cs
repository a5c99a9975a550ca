/*
 * Dialog view model for choosing a synthetic joint property and the ordered 3D points it is placed
 * along, with a live preview in the CAD view. The constructor copies any incoming points and
 * parameters, picks the initial property and draws the first preview. Commands that change the
 * property, the points or the random seed then call UpdatePreview, which rebuilds the temporary
 * preview entities from JointSetLocations, syntheticJointParameters and selectedProperty. When no
 * parameters are passed in, the constructor adds the project's global offset to the points, and
 * the preview subtracts it again before drawing. Cleanup ends the preview.
 */
using RFC;
using RFC.GenericViewModel;
using RFC.UserInterface;
using JointBlock_Model;
using JointBlock_Model.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Linq;
using System;
using System.Windows;
using System.Windows.Input;
using devDept.Eyeshot;
using DesignStandards;

namespace JointBlock_UI.ViewModel
{
    public class AddEditSyntheticJointUCVM : DialogViewModelBase
    {
        #region Private Fields

        private CAD3DProject _proj;
        /// <summary>
        /// Ordered points of the joint set; the preview draws a polyline through them, and after a
        /// coordinate edit syntheticJointParameters.Points refers to this same list.
        /// </summary>
        private List<Point3D> jointSetLocations = new List<Point3D>();
        private IJointActionProvider _jointProvider;
        private bool _isProbabilistic;
        private CADDocumentViewModel _cadDocVM;
        private GeometryNode _node;
        private SyntheticJointData _selectedProperty;
        private RelayCommand _editJointPropertyCommand;
        private RelayCommand _editCoordinatesCommand;
        private RelayCommand _randomizeCommand;
        private RelayCommand _editRandomSeedCommand;
        private RelayCommand _resetRandomSeedCommand;
        /// <summary>
        /// One generator per dialog; OnRandomize takes each new seed from Next, which returns a
        /// non-negative int.
        /// </summary>
        private Random random = new Random();

        #endregion

        #region Public Override Properties

        public override string DefaultTitle
        {
            get { return "Add Synthetic Joint Set"; }
        }

        public List<Point3D> JointSetLocations
        {
            get { return jointSetLocations; }
            set { jointSetLocations = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// A selectedPropData whose ID is in the provider's list selects that entry and switches to
        /// the edit title. A null selectedPropData takes the first entry, and a non-null one that
        /// is not found or is not SyntheticJointData leaves selectedProperty null.
        /// </summary>
        public AddEditSyntheticJointUCVM(
            CAD3DProject proj, CADDocumentViewModel cadDocVM, IJointActionProvider jointProvider, bool isProbabilistic,
            PropertyData selectedPropData = null, IList<Point3D> existingPoints = null, SyntheticJointParameters syntheticJointParameters_ = null, GeometryNode node=null)
        {
            this._proj = proj;
            _jointProvider = jointProvider;
            _isProbabilistic = isProbabilistic;
            _cadDocVM = cadDocVM;
            _node = node;
            if (syntheticJointParameters_ != null)
            {
                // Built with the copy constructor rather than keeping the caller's reference.
                this.syntheticJointParameters = new SyntheticJointParameters(syntheticJointParameters_);
            }


            syntheticJointPropertyList = new ObservableCollection<PropertyData>(jointProvider.SyntheticJointDatas);

            SyntheticJointData sjd = selectedPropData as SyntheticJointData; //Passed in data is used in the case of Edit.

            if (sjd != null && syntheticJointPropertyList.Any(x => x.ID == sjd.ID))
            {
                selectedProperty = syntheticJointPropertyList.First(x => x.ID == sjd.ID) as SyntheticJointData;
                Title = $"Edit Synthetic Joint Set";
            }
            else if(selectedPropData == null && syntheticJointPropertyList.Any())
            {
                selectedProperty = syntheticJointPropertyList[0] as SyntheticJointData;
            }

            if(existingPoints != null)
            {
                JointSetLocations.Clear();
                JointSetLocations.Capacity = existingPoints.Count;
                // Each point is cloned into a new Point3D, so the offset added below does not move
                // the caller's points.
                existingPoints.ForEach(item =>JointSetLocations.Add(
                    new Point3D(item.X, item.Y, item.Z)));
            }

            // Runs only when no parameters were passed in; passed parameters keep their own
            // points, and the locations get no offset. Example: with offset (100,0,0), point
            // (1,2,3) becomes (101,2,3), and UpdatePreview translates it back to (1,2,3) when
            // drawing.
            if(syntheticJointParameters == null)
            {
                //We want all of these points to reflect the locations on the screen, so we assume the offset
                //is subtracted out, and add it back in. 
       

                foreach(Point3D p in JointSetLocations)
                {
                    p.X += proj.GeomGraph.GlobalOffset.X;
                    p.Y += proj.GeomGraph.GlobalOffset.Y;
                    p.Z += proj.GeomGraph.GlobalOffset.Z;
                }
                

                this.syntheticJointParameters = new SyntheticJointParameters(JointSetLocations);
            }


            // Needs syntheticJointParameters and the locations set above, since the preview reads
            // both.
            UpdatePreview();

        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Non-null once the constructor has run, either copied from the argument or built from the
        /// locations.
        /// </summary>
        public SyntheticJointParameters syntheticJointParameters { get; private set; }

        public MeasuredJointsSpreadsheetViewModel svm { get; set; }

        public ObservableCollection<PropertyData> syntheticJointPropertyList { get; set; }

        public SyntheticJointData selectedProperty
        {
            get { return _selectedProperty; }
            set
            {
                _selectedProperty = value;
                NotifyPropertyChanged("selectedProperty");
            }
        }

        public ICommand editJointPropertyCommand
        {
            get
            {
                if (_editJointPropertyCommand == null)
                {
                    _editJointPropertyCommand = new RelayCommand(
                        delegate (object p) { OnEditSyntheticJointProperty(); });
                }
                return _editJointPropertyCommand;
            }
        }


        #endregion

        #region Private methods

        /// <summary>
        /// The current selection is passed to the definition dialog. Only a true return reloads the
        /// list from the provider, reselects and redraws.
        /// </summary>
        private void OnEditSyntheticJointProperty()
        {
            if(CommandEvents.PropertyCommands.DefineSyntheticJoints(
                _proj, Workspace.This, _jointProvider, _isProbabilistic, out PropertyData newSelectedProp,
                null, selectedProperty, _node))
            {
                var jData = _jointProvider.SyntheticJointDatas;
                syntheticJointPropertyList.Clear();
                syntheticJointPropertyList.AddRange(jData);

                // A null returned property falls back to the first entry, or null for an empty
                // list; otherwise First needs the returned ID to be in the reloaded list.
                if (newSelectedProp == null)
                {
                    selectedProperty = jData.FirstOrDefault();
                }
                else
                {
                    selectedProperty = jData.First(x => x.ID == newSelectedProp.ID);
                }
                if(_node != null)
                {
                    _node.IsVisibleOverride = false;
                }
                UpdatePreview();
            }
        }


        public ICommand editCoordinatesCommand
        {
            get
            {
                if (_editCoordinatesCommand == null)
                {
                    _editCoordinatesCommand = new RelayCommand(
                        delegate (object p) { OnEditCoordinates();  },
                        delegate (object p) { return CanEditCoordinates(); });

                }
                return _editCoordinatesCommand;
            }
        }

        private bool CanEditCoordinates()
        {
            return true;
        }
        public void OnEditCoordinates()
        {
            // The window gets its own list. An empty list is seeded with one origin point so there
            // is a row to edit.
            var ptsCopy = new List<Point3D>(JointSetLocations);

            if(ptsCopy.Count == 0)
            {
                ptsCopy.Add(new Point3D(0,0,0));
            }

            var win = new EditCoordinatesWindow(ptsCopy, _proj.GetUnits());

            // Results are applied only when ModelessResult is true. The list is refilled in place
            // and assigned to syntheticJointParameters.Points, so both then refer to the same
            // list.
            win.Closing += (sender, e) =>
            {
                if (win.ModelessResult)
                {
                    ptsCopy = win.GetFinalPoints();
                    JointSetLocations.Clear();
                    JointSetLocations.AddRange(ptsCopy);
                    syntheticJointParameters.Points = JointSetLocations;
                }
            };

            win.ShowDialog();
            // ShowDialog blocks until the window closes, so this redraw sees any accepted points;
            // it also runs after a cancel.
            UpdatePreview();
        }

        public override void Cleanup()
        {
            // Removes this dialog's preview entities from the project's temporary geometry before
            // the base cleanup.
            tempGeom.EndPreview();
            base.Cleanup();
        }

        public ICommand randomizeCommand
        {
            get
            {
                if(_randomizeCommand == null)
                {
                    _randomizeCommand = new RelayCommand(delegate(object x) { OnRandomize(); },delegate(object x) { return CanRandomize(); });
                }

                return _randomizeCommand;
            }
        }

        private void OnRandomize()
        { 
            // A new seed changes the generated joints, so the preview is rebuilt.
            syntheticJointParameters.syntheticJointStatsSettings.engineStatsSettings.PseudorandomSeed = random.Next();
            UpdatePreview();
        }

        public bool CanRandomize()
        {
            // With no selected property, randomizing is disabled.
            if(selectedProperty?.CanRandomize()??false)
            {
                return true;
            }

            return false;
        }

        public ICommand editRandomSeedCommand
        {
            get
            {
                if(_editRandomSeedCommand == null)
                {
                    _editRandomSeedCommand = new RelayCommand(delegate(object x) { OnEditRandomSeed(); });
                }

                return _editRandomSeedCommand;
            }
        }


        private void OnEditRandomSeed()
        {
            // EditRandomSeedUCVM writes the seed straight into these shared settings, so a
            // cancelled dialog has to put the old seed back; on OK the new seed is already in
            // place and only the preview is redrawn.
            int oldRandomSeed = syntheticJointParameters.syntheticJointStatsSettings.engineStatsSettings.PseudorandomSeed;
            EditRandomSeedUCVM vm = new EditRandomSeedUCVM(syntheticJointParameters.syntheticJointStatsSettings);
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(vm, true, false, Application.Current.MainWindow);

            if (vm.DialogResult)
            {
                UpdatePreview();
            }
            else
            {
                syntheticJointParameters.syntheticJointStatsSettings.engineStatsSettings.PseudorandomSeed = oldRandomSeed;
            }
            
        }

        public ICommand resetRandomSeedCommand
        {
            get
            {
                if (_resetRandomSeedCommand == null)
                {
                    _resetRandomSeedCommand = new RelayCommand(delegate (object x) { OnResetRandomSeed(); });
                }

                return _resetRandomSeedCommand;
            }
        }

        private void OnResetRandomSeed()
        {
            syntheticJointParameters.syntheticJointStatsSettings.ResetRandomSeed();
            UpdatePreview();
        }
        #endregion

        #region Preview Entities

        /// <summary>
        /// Read through the project on each access, so it is always the project's current temporary
        /// geometry.
        /// </summary>
        protected TemporaryGeometry tempGeom { get { return _proj.GeomGraph.TemporaryGeom; } }
        /// <summary>
        /// Names attached to the path entry and the mesh entries in the preview list.
        /// </summary>
        protected string PREVIEW_ENT_NAME { get { return "Traverse"; } }
        protected string PREVIEW_JOINT_NAME { get { return "Joint Preview"; } }
        public double DEFAULT_LINE_WEIGHT { get { return 4; } }
        protected Vector3D globalOffset { get { return _proj.GeomGraph.GlobalOffset; } }

        /// <summary>
        /// Builds a polyline through the locations plus the meshes of the generated joints, and
        /// sends them as one preview.
        /// </summary>
        protected void UpdatePreview()
        {
            // Zoom-to-fit is switched off so updating the preview does not refit the view, and
            // restored on both return paths.
            bool origZoomFitSetting = _cadDocVM.ZoomFitOnGraphUpdate;
            _cadDocVM.ZoomFitOnGraphUpdate = false;
            PropertyData material = null;
            LabelModel labelModel = null;
            int numPts = JointSetLocations.Count;


            // Zero or one point gives no line, so an empty entity list is sent in place of any
            // preview.
            if(numPts <= 1)
            {
                tempGeom.SetPreview(new List<Tuple<Entity, string, PropertyData, LabelModel>>(),
                    false, false, null, false, null, true, false, 0.15, false, 2);
                _cadDocVM.ZoomFitOnGraphUpdate = origZoomFitSetting;
                return;
            }

            List<Point3D> ptList = new List<Point3D>(numPts);
            List<bool> flipList = new List<bool>(numPts);

            // One vertex per location, so three points give a path of two segments.
            LinearPath lp = new LinearPath(numPts);
            lp.ColorMethod = colorMethodType.byLayer;
            lp.Color = ColourManagement.PREVIEW_COLOUR;
            lp.LineWeight = 10f;
            List<Tuple<Entity, string, PropertyData, LabelModel>> npvList
                = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
            
            for (int i = 0; i < numPts; ++i)
            {
                ptList.Add(new Point3D(JointSetLocations[i].X, JointSetLocations[i].Y, JointSetLocations[i].Z));
                flipList.Add(false);
                lp.Vertices[i] = new Point3D(JointSetLocations[i].X, JointSetLocations[i].Y, JointSetLocations[i].Z);
            }

            // Subtracting the global offset undoes the shift the constructor adds to the points.
            lp.Translate(-1 * globalOffset);

            npvList.Add(Tuple.Create((Entity)lp, PREVIEW_ENT_NAME, material, labelModel));

            if (syntheticJointParameters != null)
            {
                // The provider's discretization count and rotation angle configure the mesher;
                // selectedProperty is passed as it stands, which can be null.
                JointGenerator.JointMesher jointMeshGenerator = new JointGenerator.JointMesher(_jointProvider.NumDiscretizations, _jointProvider.RotationAngle);

                JointUtility.GetSyntheticJointEntities(selectedProperty, syntheticJointParameters, jointMeshGenerator, _jointProvider.SamplingMethod, out List<Mesh> meshes);

                if (meshes?.Count > 0)
                {
                    // Capacity grows to fit the path plus one entry per mesh.
                    npvList.Capacity += meshes.Count;

                    foreach (Mesh m in meshes)
                    {
                        m.Translate(-1 * globalOffset);
                        npvList.Add(Tuple.Create((Entity)m, PREVIEW_JOINT_NAME, material, labelModel));
                    }
                }
            }

            // The path and all meshes go in one call; DEFAULT_LINE_WEIGHT is passed as the last
            // argument.
            tempGeom.SetPreview(npvList, false, false, null, false, null, false, true, 0.5, true, DEFAULT_LINE_WEIGHT);


            _cadDocVM.ZoomFitOnGraphUpdate = origZoomFitSetting;
        }




        #endregion

    }

}
