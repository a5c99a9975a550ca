// The operation tree shown for editing: each operation with an editor per input the user gives and a
// handler per output; the Eyeshot handler shows entity outputs in a viewport layout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using CSharpFunctionalExtensions;
using Entity = devDept.Eyeshot.Entities.Entity;
using Microsoft.Win32;
using OperationFramework.MetaData;
using OperationFramework.OperationEvaluationServices;
using OperationFramework.OperationImplementations;
using RFC.GenericViewModel;
using RFC.UserInterface;

namespace OperationFrameworkWPF.ViewModel
{
    /// <summary>Gives the view model for an input or output of an operation (null: not one it handles).</summary>
    public interface IOperationViewModelDispatch
    {
        object Dispatch(OperationInOutImplementation inOut);
    }

    public static class OperationViewModelDispatchExtensions
    {
        /// <summary>The first dispatch's view model, else the second's.</summary>
        public static IOperationViewModelDispatch ComposeWith(this IOperationViewModelDispatch first, IOperationViewModelDispatch second) =>
            new ComposedDispatch(first, second);

        private class ComposedDispatch : IOperationViewModelDispatch
        {
            private readonly IOperationViewModelDispatch _first, _second;

            public ComposedDispatch(IOperationViewModelDispatch first, IOperationViewModelDispatch second)
            {
                _first = first;
                _second = second;
            }

            public object Dispatch(OperationInOutImplementation inOut) => _first.Dispatch(inOut) ?? _second.Dispatch(inOut);
        }
    }

    /// <summary>An input the user types (a number in its range, or a file name of the kinds allowed).</summary>
    public class InputEditorViewModel : ViewModelBase
    {
        private readonly OperationInOutImplementation _input;
        private string _text;

        public InputEditorViewModel(OperationInOutImplementation input)
        {
            _input = input;
            _text = input.Value.HasValue ? Convert.ToString(input.Value.GetValueOrDefault(), CultureInfo.CurrentCulture) : "";
            var files = input.MetaData.OfType<FileExtensionMetaData>().FirstOrDefault();
            if (files != null)
                BrowseCommand = new RelayCommand(o =>
                {
                    var dlg = new OpenFileDialog { Filter = files.Filter };
                    if (dlg.ShowDialog() == true)
                        Text = dlg.FileName;
                });
        }

        public string Name => _input.Name;
        public ICommand BrowseCommand { get; }
        public string Error { get; private set; }

        /// <summary>The value as typed; one that doesn't read as the input's type or breaks its range leaves the input without a value.</summary>
        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                Error = null;
                object v = null;
                try
                {
                    v = Convert.ChangeType(value, _input.ValueType, CultureInfo.CurrentCulture);
                }
                catch (Exception)
                {
                    Error = "Not a valid value.";
                }
                if (v != null)
                    foreach (var rule in _input.MetaData.Where(m => m.GetType().IsGenericType && m.GetType().GetGenericTypeDefinition() == typeof(NumericRangeValidation<>)))
                        if (!(bool)rule.GetType().GetMethod("IsValid").Invoke(rule, new[] { v }))
                            Error = "Out of range.";
                if (v is string s && string.IsNullOrWhiteSpace(s))
                    Error = "No value.";
                _input.Value = Error == null ? Maybe<object>.From(v) : Maybe<object>.None;
                NotifyPropertyChanged(string.Empty);
            }
        }
    }

    /// <summary>Editors for the inputs of the plain types (text, file names, numbers).</summary>
    public class StandardEditorViewModelDispatch : IOperationViewModelDispatch
    {
        public object Dispatch(OperationInOutImplementation inOut) =>
            !inOut.IsBound && inOut.Operation.Inputs.Contains(inOut) && (inOut.ValueType == typeof(string) || inOut.ValueType.IsPrimitive)
                ? new InputEditorViewModel(inOut) : null;
    }

    /// <summary>One operation: its name and the view models of its inputs and outputs.</summary>
    public class OperationItemViewModel
    {
        public OperationItemViewModel(OperationImplementation operation, IOperationViewModelDispatch dispatch)
        {
            Name = operation.Name;
            Items = operation.Inputs.Concat(operation.Outputs).Select(dispatch.Dispatch).Where(v => v != null).ToList();
        }

        public string Name { get; }
        public List<object> Items { get; }
    }

    /// <summary>The tree's operations in order, and whether every input the user gives has a value.</summary>
    public class OperationFlattenedTreeViewModel : ViewModelBase
    {
        private readonly OperationTree _tree;

        public OperationFlattenedTreeViewModel(OperationTree tree, IOperationViewModelDispatch dispatch)
        {
            _tree = tree;
            Operations = tree.Operations.Select(o => new OperationItemViewModel(o, dispatch)).ToList();
            foreach (var input in tree.FetchAllUnBoundInputs())
                input.ParameterChanged += () => NotifyPropertyChanged(nameof(IsComplete));
        }

        public List<OperationItemViewModel> Operations { get; }

        public bool IsComplete => _tree.FetchAllUnBoundInputs().All(i => i.Value.HasValue);
    }
}

namespace OperationFrameworkWPFEyeshot.ViewModel
{
    using OperationFrameworkWPF.ViewModel;

    /// <summary>An entity output shown in a viewport layout: each new value replaces the last one (on the layout's thread).</summary>
    public class EyeshotOutputViewModel
    {
        private readonly Render.BaseViewportLayout _layout;
        private Entity _shown;

        public EyeshotOutputViewModel(OperationInOutImplementation output, Render.BaseViewportLayout layout, SynchronizationContext context)
        {
            Name = output.Name;
            _layout = layout;
            output.ParameterChanged += () =>
            {
                var entity = output.Value.GetValueOrDefault() as Entity;
                if (context != null)
                    context.Post(_ => Show(entity), null);
                else
                    Show(entity);
            };
        }

        public string Name { get; }

        private void Show(Entity entity)
        {
            if (_layout is Render.GeneralViewportLayout general)
            {
                if (_shown != null)
                    general.Entities.Remove(_shown);
                _shown = entity;
                if (entity != null)
                    general.Entities.Add(entity);
                general.ZoomFit();
            }
        }
    }

    /// <summary>Handlers showing the operations' entity outputs in the viewport layout.</summary>
    public class EyeshotHandlerDispatch : IOperationViewModelDispatch
    {
        private readonly Render.BaseViewportLayout _layout;
        private readonly SynchronizationContext _context;

        public EyeshotHandlerDispatch(Render.BaseViewportLayout layout, SynchronizationContext context)
        {
            _layout = layout;
            _context = context;
        }

        public object Dispatch(OperationInOutImplementation inOut) =>
            inOut.Operation.Outputs.Contains(inOut) && typeof(Entity).IsAssignableFrom(inOut.ValueType) ? new EyeshotOutputViewModel(inOut, _layout, _context) : null;
    }
}
