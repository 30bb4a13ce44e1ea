// Stand-in for the Xamarin.Forms.MultiSelectListView NuGet package, which cannot be had here; written for this app
// (does the real work: items that carry their own selection, with change notification).
namespace Xamarin.Forms.MultiSelectListView
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>A list row: the data and whether it is ticked. MultiSelectControl reads <c>(e.SelectedItem as SelectableItem)?.Data</c>.</summary>
    public class SelectableItem : INotifyPropertyChanged
    {
        private bool isSelected;

        public SelectableItem(object data, bool isSelected = false)
        {
            Data = data;
            this.isSelected = isSelected;
        }

        public object Data { get; }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>The typed row: ArfSingleselectImage, ArfMultiselectImage and ExtensionMethods read <c>Data.Id</c> and set <c>IsSelected</c>.</summary>
    public class SelectableItem<T> : SelectableItem
    {
        public SelectableItem(T data, bool isSelected = false) : base(data, isSelected)
        {
        }

        public new T Data => (T)base.Data;
    }

    /// <summary>The rows of a selectable list, built from plain data; <see cref="SelectedItems"/> gives the ticked data.</summary>
    public class MultiSelectObservableCollection<T> : ObservableCollection<SelectableItem<T>>
    {
        public MultiSelectObservableCollection()
        {
        }

        public MultiSelectObservableCollection(IEnumerable<T> items)
            : base(items.Select(x => new SelectableItem<T>(x)))
        {
        }

        /// <summary>The data of the ticked rows, in list order.</summary>
        public IEnumerable<T> SelectedItems => this.Where(x => x.IsSelected).Select(x => x.Data);
    }
}
