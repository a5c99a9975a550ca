/*
 * Describes operations as plain records: a named value type, an input or output slot with that
 * type and its metadata, sets of one to three slots, and an operation joining a name with an input
 * set and an output set. Nothing here runs anything. The tree construction code reads a pair's
 * names, slot types and metadata to build an OperationImplementation, and wraps Func in a call
 * that casts each object in an array to its parameter type. Slot names matter there: AddEdge finds
 * outputs and inputs by Name and takes the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OperationFramework.MetaData;
using OperationFramework.OperationDescriptors;

namespace OperationFramework
{
    /// <summary>The value types every operation may take or give.</summary>
    public static class CommonValueTypeDescriptors
    {
        /// <summary>
        /// A file handle travels as a plain string; only the descriptor name FileHandle sets it
        /// apart from other text.
        /// </summary>
        public static readonly OperationValueTypeDescriptorImpl<string> fileHandleValueDescription = new OperationValueTypeDescriptorImpl<string>("FileHandle");
        public static readonly OperationValueTypeDescriptorImpl<int> intValueDescription = new OperationValueTypeDescriptorImpl<int>("Integer");
        public static readonly OperationValueTypeDescriptorImpl<double> RealValueDescription = new OperationValueTypeDescriptorImpl<double>("Real");
    }
}

namespace OperationFramework.MetaData
{
    /// <summary>Extra facts about an input: default value, valid range, file kinds.</summary>
    public interface IMetaData { }

    /// <summary>The file kinds a file-name input accepts.</summary>
    public class FileExtensionMetaData : IMetaData
    {
        /// <summary>
        /// Extension is given without a dot or star, because Filter adds the "*." itself: ("obj
        /// file", "obj") gives "obj file (*.obj)|*.obj".
        /// </summary>
        public class FilterOption
        {
            public string Description { get; }
            public string Extension { get; }

            public FilterOption(string description, string extension)
            {
                Description = description;
                Extension = extension;
            }
        }

        public IReadOnlyList<FilterOption> Options { get; }

        /// <summary>
        /// With no options, Filter is the empty string, since string.Join over nothing yields "".
        /// </summary>
        public FileExtensionMetaData(params FilterOption[] options)
        {
            Options = options;
        }

        /// <summary>The options as a file-dialog filter, e.g. "obj file (*.obj)|*.obj".</summary>
        public string Filter => string.Join("|", Options.Select(o => $"{o.Description} (*.{o.Extension})|*.{o.Extension}"));
    }

    /// <summary>
    /// OperationImplementation finds this by its generic type definition and reads DefaultValue by
    /// reflection to set the input's starting value, so the property must keep that name.
    /// </summary>
    public class ConstantDefaultValueMetaData<T> : IMetaData
    {
        public T DefaultValue { get; }

        public ConstantDefaultValueMetaData(T defaultValue)
        {
            DefaultValue = defaultValue;
        }
    }

    /// <summary>
    /// Shortcuts that start a range with one bound; the other can be chained on, e.g.
    /// NumericRange.GreaterThanEqualTo(0).LessThanEqualTo(10).
    /// </summary>
    public static class NumericRange
    {
        public static NumericRange<T> GreaterThanEqualTo<T>(T min) where T : IComparable<T> => new NumericRange<T>().GreaterThanEqualTo(min);
        public static NumericRange<T> LessThanEqualTo<T>(T max) where T : IComparable<T> => new NumericRange<T>().LessThanEqualTo(max);
    }

    /// <summary>A closed range with optional bounds.</summary>
    public class NumericRange<T> where T : IComparable<T>
    {
        public bool HasMin { get; private set; }
        public bool HasMax { get; private set; }
        public T Min { get; private set; }
        public T Max { get; private set; }

        /// <summary>
        /// Changes this range and returns it so calls chain; a second call replaces the earlier
        /// bound.
        /// </summary>
        public NumericRange<T> GreaterThanEqualTo(T min)
        {
            HasMin = true; Min = min;
            return this;
        }

        public NumericRange<T> LessThanEqualTo(T max)
        {
            HasMax = true; Max = max;
            return this;
        }

        /// <summary>
        /// An unset bound does not limit the value, and both bounds are inclusive: for [0, 10] and
        /// 10, CompareTo(Max) is 0, so 10 is contained. With Min above Max no value is contained.
        /// </summary>
        public bool Contains(T value) => (!HasMin || value.CompareTo(Min) >= 0) && (!HasMax || value.CompareTo(Max) <= 0);
    }

    public class NumericRangeValidation<T> : IMetaData where T : IComparable<T>
    {
        public NumericRange<T> Range { get; }

        public NumericRangeValidation(NumericRange<T> range)
        {
            Range = range;
        }

        /// <summary>
        /// Defers wholly to Range.Contains, so its limits and inclusive ends are the same.
        /// </summary>
        public bool IsValid(T value) => Range.Contains(value);
    }
}

namespace OperationFramework.OperationDescriptors
{
    /// <summary>Names a type of value that flows between operations.</summary>
    public class OperationValueTypeDescriptorImpl<T>
    {
        public string Name { get; }
        /// <summary>
        /// The runtime type comes from T, not from Name, so two descriptors with one name can still
        /// differ in type.
        /// </summary>
        public Type ValueType => typeof(T);

        public OperationValueTypeDescriptorImpl(string name)
        {
            Name = name;
        }
    }

    /// <summary>One input or output of an operation: its name, value type and metadata.</summary>
    public class OperationInOutDescriptorImpl<T>
    {
        public string Name { get; }
        public OperationValueTypeDescriptorImpl<T> ValueType { get; }
        public IReadOnlyList<IMetaData> MetaData { get; }

        /// <summary>
        /// A null metadata array becomes an empty one, so readers can enumerate MetaData without a
        /// null check.
        /// </summary>
        public OperationInOutDescriptorImpl(string name, OperationValueTypeDescriptorImpl<T> valueType, IMetaData[] metaData = null)
        {
            Name = name;
            ValueType = valueType;
            MetaData = metaData ?? new IMetaData[0];
        }
    }

    /// <summary>
    /// Slot order is argument order: AddOperation lists the inputs as param1, param2, param3 and
    /// casts v[0], v[1], v[2] to them in that order.
    /// </summary>
    public class OperationInOutDescriptorSet<T1>
    {
        public OperationInOutDescriptorImpl<T1> param1 { get; }

        public OperationInOutDescriptorSet(OperationInOutDescriptorImpl<T1> p1)
        {
            param1 = p1;
        }
    }

    public class OperationInOutDescriptorSet<T1, T2>
    {
        public OperationInOutDescriptorImpl<T1> param1 { get; }
        public OperationInOutDescriptorImpl<T2> param2 { get; }

        public OperationInOutDescriptorSet(OperationInOutDescriptorImpl<T1> p1, OperationInOutDescriptorImpl<T2> p2)
        {
            param1 = p1; param2 = p2;
        }
    }

    public class OperationInOutDescriptorSet<T1, T2, T3>
    {
        public OperationInOutDescriptorImpl<T1> param1 { get; }
        public OperationInOutDescriptorImpl<T2> param2 { get; }
        public OperationInOutDescriptorImpl<T3> param3 { get; }

        public OperationInOutDescriptorSet(OperationInOutDescriptorImpl<T1> p1, OperationInOutDescriptorImpl<T2> p2, OperationInOutDescriptorImpl<T3> p3)
        {
            param1 = p1; param2 = p2; param3 = p3;
        }
    }

    /// <summary>An operation's name with its input and output sets.</summary>
    public class OperationDescriptor<TIn, TOut>
    {
        public string Name { get; }
        public TIn InputSet { get; }
        public TOut OutputSet { get; }

        public OperationDescriptor(string name, TIn input, TOut output)
        {
            Name = name;
            InputSet = input;
            OutputSet = output;
        }
    }

    /// <summary>An operation's description paired with the function that carries it out.</summary>
    public class DescriptionWithFuncPairHelper<T1, TR>
    {
        /// <summary>
        /// The output set holds one slot, so each operation gives exactly one result; AddOperation
        /// wraps Func's return in a one-item object array.
        /// </summary>
        public OperationDescriptor<OperationInOutDescriptorSet<T1>, OperationInOutDescriptorSet<TR>> operationDescrition { get; }
        public Func<T1, TR> Func { get; }

        public DescriptionWithFuncPairHelper(OperationDescriptor<OperationInOutDescriptorSet<T1>, OperationInOutDescriptorSet<TR>> description, Func<T1, TR> func)
        {
            operationDescrition = description;
            Func = func;
        }
    }

    /// <summary>
    /// Same as the one-input pair; Func's first argument comes from param1 and its second from
    /// param2.
    /// </summary>
    public class DescriptionWithFuncPairHelper<T1, T2, TR>
    {
        public OperationDescriptor<OperationInOutDescriptorSet<T1, T2>, OperationInOutDescriptorSet<TR>> operationDescrition { get; }
        public Func<T1, T2, TR> Func { get; }

        public DescriptionWithFuncPairHelper(OperationDescriptor<OperationInOutDescriptorSet<T1, T2>, OperationInOutDescriptorSet<TR>> description, Func<T1, T2, TR> func)
        {
            operationDescrition = description;
            Func = func;
        }
    }

    /// <summary>
    /// Same again, with Func's three arguments taken from param1, param2 and param3 in turn.
    /// </summary>
    public class DescriptionWithFuncPairHelper<T1, T2, T3, TR>
    {
        public OperationDescriptor<OperationInOutDescriptorSet<T1, T2, T3>, OperationInOutDescriptorSet<TR>> operationDescrition { get; }
        public Func<T1, T2, T3, TR> Func { get; }

        public DescriptionWithFuncPairHelper(OperationDescriptor<OperationInOutDescriptorSet<T1, T2, T3>, OperationInOutDescriptorSet<TR>> description, Func<T1, T2, T3, TR> func)
        {
            operationDescrition = description;
            Func = func;
        }
    }
}
