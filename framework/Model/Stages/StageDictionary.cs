using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RFC.StageFactors
{
    /// <summary>
    /// Values set from given stages on: the value at a stage is the one set at the latest stage up to it,
    /// or the default value before any. Keys order as the project's stages (BEFORE_FIRST first, AFTER_LAST last).
    /// </summary>
    public partial class StageDictionary<T> : IEnumerable<KeyValuePair<Stage, T>>
    {
        private readonly Dictionary<Stage, T> _values = new Dictionary<Stage, T>();

        public StageDictionary(IStagedProject project) : this(project, default(T)) { }

        public StageDictionary(IStagedProject project, T defaultValue)
        {
            Project = project;
            DefaultValue = defaultValue;
        }

        /// <summary>A shallow copy: the same project, default and stage → value entries.</summary>
        public StageDictionary(StageDictionary<T> other) : this(other.Project, other.DefaultValue)
        {
            foreach (var kv in other._values)
                _values.Add(kv.Key, kv.Value);
        }

        public IStagedProject Project { get; }
        public T DefaultValue { get; private set; }
        public int Count => _values.Count;
        public IReadOnlyDictionary<Stage, T> StageValues => _values;

        public void SetDefaultValue(T value) => DefaultValue = value;

        /// <summary>Get: the value in effect at the stage. Set: the value from that stage on.</summary>
        public T this[Stage stage]
        {
            get
            {
                T value = DefaultValue;
                foreach (var kv in OrderedStageValues())
                {
                    if (Project.lessThan(stage, kv.Key))
                        break;
                    value = kv.Value;
                }
                return value;
            }
            set { _values[stage] = value; }
        }

        public void Add(Stage stage, T value) => _values.Add(stage, value);

        public void AddRange(IEnumerable<(Stage, T)> values)
        {
            foreach (var (stage, value) in values)
                _values.Add(stage, value);
        }

        public void AddRange(IEnumerable<KeyValuePair<Stage, T>> values)
        {
            foreach (var kv in values)
                _values.Add(kv.Key, kv.Value);
        }

        public void Update(Stage stage, T value) => _values[stage] = value;

        public bool Remove(Stage stage) => _values.Remove(stage);

        public void RemoveRange(IEnumerable<Stage> stages)
        {
            foreach (Stage s in stages)
                _values.Remove(s);
        }

        public void Clear() => _values.Clear();

        /// <summary>The value set exactly at that stage.</summary>
        public bool TryGetValue(Stage stage, out T value) => _values.TryGetValue(stage, out value);

        public bool ProjectContainsStage(Stage stage) => Project.Stages.Contains(stage);

        public IEnumerable<KeyValuePair<Stage, T>> OrderedStageValues() => _values.OrderBy(kv => Project.getIndex(kv.Key));

        public IEnumerable<T> OrderedValues() => OrderedStageValues().Select(kv => kv.Value);

        public Stage FirstStage => OrderedStageValues().Select(kv => kv.Key).FirstOrDefault();

        public Stage LastStage => OrderedStageValues().Select(kv => kv.Key).LastOrDefault();

        /// <summary>The first value in stage order of type X, else the default value if it is one; otherwise null.</summary>
        public X GetFirstOfType<X>() where X : class =>
            OrderedValues().OfType<X>().FirstOrDefault() ?? DefaultValue as X;

        public IEnumerator<KeyValuePair<Stage, T>> GetEnumerator() => OrderedStageValues().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
