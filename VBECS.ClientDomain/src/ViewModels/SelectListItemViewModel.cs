/*
 * Enum picker: each value of T becomes a ListField that carries its description text and note, and
 * picking an item reports its enum value to a callback. Reset rebuilds the list and selects the
 * value given at construction again.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Prism.Mvvm;
using System.ComponentModel.DataAnnotations;
using VBECS.ClientDomain.Models;
using VBECS.Contract.Extensions;
using VBECS.ClientDomain.Extensions;

namespace VBECS.ClientDomain.ViewModels
{
    public class SelectListItemViewModel<T> : BindableBase where T : struct, IConvertible
    {
        public class ListField : StringField<T>
        {
            public ListField(T data) : base(data.DescriptionAttr(), data)
            { }

            public string Note => Data.EnumNotesAttr();
        }

        private readonly Action<T> _newItemSelectedAction;
        private readonly T _selectedValueOriginal;
        private ListField _selectedField;

        public SelectListItemViewModel(T selectedValue, Action<T> newItemSelectedAction)
        {
            // Fields and SelectedField are set before the callback is stored, so the initial
            // selection is not reported.
            _selectedValueOriginal = selectedValue;
            Fields = Enum.GetValues(typeof(T)).Cast<T>().Select(x => new ListField(x)).ToObservableCollection();
            // Single throws unless exactly one item matches the value.
            SelectedField = Fields.Single(x => x.Data.Equals(selectedValue));
            _newItemSelectedAction = newItemSelectedAction;
        }

        public void Reset()
        {
            // Assigned to the backing field and then announced by hand with RaisePropertyChanged.
            _fields = Enum.GetValues(typeof(T)).Cast<T>().Select(x => new ListField(x)).ToObservableCollection();
            RaisePropertyChanged(nameof(Fields));
            SelectedField = Fields.Single(x => x.Data.Equals(_selectedValueOriginal));
        }

        public ListField SelectedField
        {
            get { return _selectedField; }
            set { SetProperty(ref _selectedField, value); }
        }

        // Actions to take while value change.
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            // A null selection is skipped, and the callback itself may be null.
            if (args.PropertyName == nameof(SelectedField) && SelectedField != null)
            {
                _newItemSelectedAction?.Invoke(SelectedField.Data);
            }
        }

        private IList<ListField> _fields;

        public IList<ListField> Fields
        {
            get { return _fields; }
            set { SetProperty(ref _fields, value); }
        }
    }
}
