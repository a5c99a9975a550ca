using System;
using System.Collections.Generic;
using System.Linq;
using CSharpFunctionalExtensions;
using OperationFramework.MetaData;
using OperationFramework.OperationDescriptors;
using OperationFramework.OperationImplementations;

namespace OperationFramework.OperationImplementations
{
    /// <summary>Something whose value changes.</summary>
    public interface IChangeTracked
    {
        event Action ParameterChanged;
    }

    /// <summary>An input or output of an operation in a tree: its name, value type, metadata and current value.</summary>
    public class OperationInOutImplementation : IChangeTracked
    {
        private Maybe<object> _value = Maybe<object>.None;

        public OperationInOutImplementation(OperationImplementation operation, string name, Type valueType, IReadOnlyList<IMetaData> metaData)
        {
            Operation = operation;
            Name = name;
            ValueType = valueType;
            MetaData = metaData ?? new IMetaData[0];
        }

        public event Action ParameterChanged;

        public OperationImplementation Operation { get; }
        public string Name { get; }
        public Type ValueType { get; }
        public IReadOnlyList<IMetaData> MetaData { get; }

        /// <summary>For an input: the output it takes its value from (null: the user gives it).</summary>
        public OperationInOutImplementation Source { get; internal set; }
        public bool IsBound { get; internal set; }

        public Maybe<object> Value
        {
            get => _value;
            set
            {
                _value = value;
                ParameterChanged?.Invoke();
            }
        }
    }

    /// <summary>An operation placed in a tree: its inputs, its outputs and the function giving the outputs from the inputs.</summary>
    public class OperationImplementation
    {
        private readonly Func<object[], object[]> _evaluate;

        public OperationImplementation(string name, IEnumerable<(string name, Type type, IReadOnlyList<IMetaData> metaData)> inputs,
            IEnumerable<(string name, Type type, IReadOnlyList<IMetaData> metaData)> outputs, Func<object[], object[]> evaluate)
        {
            Name = name;
            _evaluate = evaluate;
            Inputs = inputs.Select(i => new OperationInOutImplementation(this, i.name, i.type, i.metaData)).ToList();
            Outputs = outputs.Select(o => new OperationInOutImplementation(this, o.name, o.type, o.metaData)).ToList();
            foreach (var input in Inputs)
            {
                // A constant default is the input's value until the user or a bound output gives another.
                var def = input.MetaData.FirstOrDefault(m => m.GetType().IsGenericType && m.GetType().GetGenericTypeDefinition() == typeof(ConstantDefaultValueMetaData<>));
                if (def != null)
                    input.Value = Maybe<object>.From(def.GetType().GetProperty("DefaultValue").GetValue(def));
                input.ParameterChanged += Evaluate;
            }
        }

        public string Name { get; }
        public List<OperationInOutImplementation> Inputs { get; }
        public List<OperationInOutImplementation> Outputs { get; }

        /// <summary>The outputs from the inputs once every input has a value; none while one lacks it or the function fails.</summary>
        public void Evaluate()
        {
            if (Inputs.Any(i => i.Value.HasNoValue))
            {
                foreach (var o in Outputs.Where(o => o.Value.HasValue))
                    o.Value = Maybe<object>.None;
                return;
            }
            object[] results;
            try
            {
                results = _evaluate(Inputs.Select(i => i.Value.GetValueOrDefault()).ToArray());
            }
            catch (Exception)
            {
                results = new object[Outputs.Count];
            }
            for (int k = 0; k < Outputs.Count; k++)
                Outputs[k].Value = results[k] == null ? Maybe<object>.None : Maybe<object>.From(results[k]);
        }
    }
}

namespace OperationFramework.OperationConstructors
{
    /// <summary>Places operations described by a descriptor and its function in a tree.</summary>
    public static class OperationTreeConstruction
    {
        static (string, Type, IReadOnlyList<IMetaData>) Slot<T>(OperationInOutDescriptorImpl<T> d) => (d.Name, typeof(T), d.MetaData);

        public static OperationImplementation AddOperation<T1, TR>(this OperationEvaluationServices.OperationTree tree, DescriptionWithFuncPairHelper<T1, TR> pair) =>
            tree.Add(new OperationImplementation(pair.operationDescrition.Name, new[] { Slot(pair.operationDescrition.InputSet.param1) },
                new[] { Slot(pair.operationDescrition.OutputSet.param1) }, v => new object[] { pair.Func((T1)v[0]) }));

        public static OperationImplementation AddOperation<T1, T2, TR>(this OperationEvaluationServices.OperationTree tree, DescriptionWithFuncPairHelper<T1, T2, TR> pair) =>
            tree.Add(new OperationImplementation(pair.operationDescrition.Name,
                new[] { Slot(pair.operationDescrition.InputSet.param1), Slot(pair.operationDescrition.InputSet.param2) },
                new[] { Slot(pair.operationDescrition.OutputSet.param1) }, v => new object[] { pair.Func((T1)v[0], (T2)v[1]) }));

        public static OperationImplementation AddOperation<T1, T2, T3, TR>(this OperationEvaluationServices.OperationTree tree, DescriptionWithFuncPairHelper<T1, T2, T3, TR> pair) =>
            tree.Add(new OperationImplementation(pair.operationDescrition.Name,
                new[] { Slot(pair.operationDescrition.InputSet.param1), Slot(pair.operationDescrition.InputSet.param2), Slot(pair.operationDescrition.InputSet.param3) },
                new[] { Slot(pair.operationDescrition.OutputSet.param1) }, v => new object[] { pair.Func((T1)v[0], (T2)v[1], (T3)v[2]) }));

        /// <summary>The output (by its descriptor) of one operation feeds the input (by its descriptor) of another.</summary>
        public static void AddEdge<TOut, TIn>(this OperationEvaluationServices.OperationTree tree, OperationImplementation from, OperationInOutDescriptorImpl<TOut> output,
            OperationImplementation to, OperationInOutDescriptorImpl<TIn> input) =>
            tree.Connect(from.Outputs.First(o => o.Name == output.Name), to.Inputs.First(i => i.Name == input.Name));
    }
}

namespace OperationFramework.OperationEvaluationServices
{
    /// <summary>Operations joined output to input: a change to an input runs its operation, whose outputs flow on to the inputs they feed.</summary>
    public class OperationTree
    {
        private readonly List<OperationImplementation> _operations = new List<OperationImplementation>();

        public IReadOnlyList<OperationImplementation> Operations => _operations;

        public OperationImplementation Add(OperationImplementation operation)
        {
            _operations.Add(operation);
            return operation;
        }

        public void Connect(OperationInOutImplementation output, OperationInOutImplementation input)
        {
            input.Source = output;
            input.IsBound = true;
            output.IsBound = true;
            output.ParameterChanged += () => input.Value = output.Value;
            input.Value = output.Value;
        }

        /// <summary>The inputs the user gives (fed by no output).</summary>
        public IEnumerable<OperationInOutImplementation> FetchAllUnBoundInputs() => _operations.SelectMany(o => o.Inputs).Where(i => !i.IsBound);

        /// <summary>The tree's results: the outputs feeding no input.</summary>
        public IEnumerable<OperationInOutImplementation> FetchAllUnBoundOutputs() => _operations.SelectMany(o => o.Outputs).Where(o => !o.IsBound);
    }
}
