using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace RFC
{
    /// <summary>A list that can be read and watched but not changed through this view.</summary>
    public interface IReadOnlyObservableCollection<T> : IReadOnlyList<T>, INotifyCollectionChanged { }

    /// <summary>A read-only view on an ObservableCollection, e.g. the project's stages.</summary>
    public class ReadOnlyObservableList<T> : ReadOnlyObservableCollection<T>, IReadOnlyObservableCollection<T>
    {
        public ReadOnlyObservableList(ObservableCollection<T> list) : base(list) { }
    }

    /// <summary>A project whose model changes over an ordered list of stages.</summary>
    public interface IStagedProject
    {
        IReadOnlyObservableCollection<Stage> Stages { get; }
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
            for (int i = 0; i < project.Stages.Count; i++)
            {
                if (project.Stages[i] == stage)
                    return i;
            }
            return -1;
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

        /// <summary>The stage after this one; AFTER_LAST after the last.</summary>
        public static Stage next(this IStagedProject project, Stage stage)
        {
            int i = project.getIndex(stage);
            return i != int.MaxValue && i + 1 < project.Stages.Count ? project.Stages[i + 1] : Stage.AFTER_LAST;
        }

        public static bool lessThanOrEqual(this IStagedProject project, Stage a, Stage b) => project.getIndex(a) <= project.getIndex(b);
    }
}
