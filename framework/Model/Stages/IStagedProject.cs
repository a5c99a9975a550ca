using System.Collections.ObjectModel;

namespace RFC
{
    /// <summary>A project whose model changes over an ordered list of stages.</summary>
    public interface IStagedProject
    {
        ObservableCollection<Stage> Stages { get; }
        Units GetUnits();
        /// <summary>The placeholder property applied where nothing is applied.</summary>
        PropertyData DummyPropOb();
        /// <summary>The property of excavated (removed) material.</summary>
        PropertyData ExcavatedMaterialOb();
    }

    /// <summary>Stage order within a project: BEFORE_FIRST comes before, AFTER_LAST after every stage of the list.</summary>
    public static class StagedProjectExtensions
    {
        public static int getIndex(this IStagedProject project, Stage stage)
        {
            if (stage == Stage.BEFORE_FIRST)
                return -1;
            if (stage == Stage.AFTER_LAST)
                return int.MaxValue;
            return project.Stages.IndexOf(stage);
        }

        public static bool lessThan(this IStagedProject project, Stage a, Stage b) => project.getIndex(a) < project.getIndex(b);

        /// <summary>The stage before this one; BEFORE_FIRST before the first.</summary>
        public static Stage previous(this IStagedProject project, Stage stage)
        {
            int i = project.getIndex(stage);
            if (i == int.MaxValue)
                i = project.Stages.Count;
            return i > 0 ? project.Stages[i - 1] : Stage.BEFORE_FIRST;
        }

        public static bool lessThanOrEqual(this IStagedProject project, Stage a, Stage b) => project.getIndex(a) <= project.getIndex(b);
    }
}
