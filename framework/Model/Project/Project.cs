using System;
using System.IO;

namespace RFC
{
    /// <summary>Reports the progress of the background task the project is running.</summary>
    public interface IBackgroundTaskFeedbackContainer
    {
        string BackGroundTaskName { get; set; }
        int BackGroundTaskProgress { get; set; }
        string BackGroundTaskInformation { get; set; }
    }

    /// <summary>
    /// A document of the program: its file location (or a temporary title), units, undo history, the
    /// operation in progress and the handler of long actions. Every undoable action passes through
    /// DoPreActions and DoPostActions, where a project reacts to what the action affects.
    /// </summary>
    public abstract class Project : PropertyChangedRaiser
    {
        public const string IDLE_OPERATION = "Idle";

        private string _activeOperation = IDLE_OPERATION;

        /// <param name="location">The project file; with tempLoc, a project not saved yet.</param>
        /// <param name="title">The title of a project not saved yet.</param>
        protected Project(string location, bool tempLoc, ILongActionHandler longActionHandler, string title)
        {
            Location = location;
            IsTemporaryLocation = tempLoc;
            LongActionHandler = longActionHandler;
            _tempTitle = title;
            Title = getDefaultTitle();
            UndoRedoManager = new UndoRedoManager(this);
        }

        private readonly string _tempTitle;
        protected DateTime _lastFileSaveTime;

        public string Location { get; set; }
        public bool IsTemporaryLocation { get; set; }
        public string Title { get; set; }
        public ILongActionHandler LongActionHandler { get; }
        public Units Units { get; } = new Units();
        public DescriptionSettings DescriptionSetting { get; } = new DescriptionSettings();

        /// <summary>The format version of the file the project was last read from or written to.</summary>
        public double file_saved_version { get; set; }

        public DateTime LastFileSaveTime
        {
            get { return _lastFileSaveTime; }
            set { _lastFileSaveTime = value; }
        }

        /// <summary>The undo stack's top action ID when the project was last saved ("" for an empty stack).</summary>
        public string CleanActionID { get; set; } = "";

        public UndoRedoManager UndoRedoManager { get; protected set; }

        /// <summary>The manager that the next undoable action goes to.</summary>
        public virtual UndoRedoManager CurrentUndoRedoManager => UndoRedoManager;

        /// <summary>True while an operation keeps its edits out of the project's undo history.</summary>
        public bool DisableUndoRedoForTempGeomOperation { get; set; }

        /// <summary>The name of the interactive operation in progress, or "Idle".</summary>
        public string ActiveOperation
        {
            get { return _activeOperation; }
            set
            {
                if (_activeOperation == value)
                    return;
                string old = _activeOperation;
                _activeOperation = value;
                RaisePropertyChanged("ActiveOperation", old, value);
            }
        }

        /// <summary>True when the computed results belong to the model as it is.</summary>
        public bool ResultsAvailable => UndoRedoManager.IsComputeValid == UndoRedoManager.eComputeValid.Yes;

        public string BackGroundTaskName { get; set; }
        public int BackGroundTaskProgress { get; set; }
        public string BackGroundTaskInformation { get; set; }

        /// <summary>The file name without extension, or the temporary title for a project not saved yet.</summary>
        public string getDefaultTitle()
        {
            if (IsTemporaryLocation || string.IsNullOrEmpty(Location))
                return _tempTitle;
            return Path.GetFileNameWithoutExtension(Location);
        }

        public virtual Units GetUnits() => Units;

        public abstract FunctionLibrary GetFunctionLibrary();

        /// <summary>Adds what the action affects (key → whether it invalidates results) before it is done.</summary>
        public virtual void update_affects_flags_for_action(UndoableAction action) { }

        public virtual void DoPreActions(UndoableAction action) { }

        public virtual void DoPostActions(UndoableAction action) { }

        /// <summary>Called once a project has been read; the log gathers what could not be set up.</summary>
        public virtual void notifyAfterLoad(out string log)
        {
            log = null;
            IsTemporaryLocation = false;
            Title = getDefaultTitle();
        }

        public virtual void notifyAfterSave()
        {
            IsTemporaryLocation = false;
            Title = getDefaultTitle();
        }

        public virtual void SignalOverlayTableUpdates() { }
    }

    /// <summary>The project summary: its title, author, company and comments.</summary>
    public class DescriptionSettings : PropertyChangedRaiser, IXMLConvertible
    {
        public string ProjectTitle { get; set; } = "";
        public string Author { get; set; } = "";
        public string Company { get; set; } = "";
        public string Comments { get; set; } = "";

        public void copyFrom(DescriptionSettings other)
        {
            ProjectTitle = other.ProjectTitle;
            Author = other.Author;
            Company = other.Company;
            Comments = other.Comments;
            RaisePropertyChanged("Description");
        }

        public void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            if (x == null)
                return;
            ProjectTitle = x.Item("ProjectTitle", ProjectTitle);
            Author = x.Item("Author", Author);
            Company = x.Item("Company", Company);
            Comments = x.Item("Comments", Comments);
        }

        public XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            x.Item("ProjectTitle", ProjectTitle);
            x.Item("Author", Author);
            x.Item("Company", Company);
            x.Item("Comments", Comments);
            return x;
        }
    }

    /// <summary>Sets the project summary; undo puts the former one back.</summary>
    public class UpdateProjectSummaryAction : UndoableAction
    {
        private readonly Project _project;
        private readonly DescriptionSettings _new = new DescriptionSettings();
        private readonly DescriptionSettings _old = new DescriptionSettings();

        public UpdateProjectSummaryAction(Project project, DescriptionSettings summary) : base("Project Summary")
        {
            _project = project;
            _new.copyFrom(summary);
            _old.copyFrom(project.DescriptionSetting);
        }

        public override bool Do()
        {
            _project.DescriptionSetting.copyFrom(_new);
            return true;
        }

        public override bool Undo()
        {
            _project.DescriptionSetting.copyFrom(_old);
            return true;
        }
    }

    public partial class UndoRedoManager
    {
        /// <summary>A manager that runs the project's pre- and post-actions around each action.</summary>
        public UndoRedoManager(Project project) : this(project.DoPreActions, project.DoPostActions) { }
    }
}
