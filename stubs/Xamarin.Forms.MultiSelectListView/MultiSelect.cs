// Stand-in for the Xamarin.Forms.MultiSelectListView NuGet package, which cannot be had here; written for this app
// (does the real work: MultiSelect.Enable makes a tap on a row toggle its IsSelected; SelectableCell shows the tick).
namespace Xamarin.Forms.MultiSelectListView
{
    using System.ComponentModel;

    /// <summary>
    /// Attached <c>lv:MultiSelect.Enable="True"</c> on a ListView (MultiSelectControl, ArfMultiselectImage, ArfSingleselectImage).
    /// When on, selecting a row (a tap, or the host setting SelectedItem) toggles the row's IsSelected before the
    /// app's own ItemSelected/PropertyChanged handlers see it, then clears SelectedItem so the same row can be tapped again.
    /// </summary>
    public static class MultiSelect
    {
        public static readonly BindableProperty EnableProperty =
            BindableProperty.CreateAttached("Enable", typeof(bool), typeof(MultiSelect), false, propertyChanged: OnEnableChanged);

        public static bool GetEnable(BindableObject view) => (bool)view.GetValue(EnableProperty);

        public static void SetEnable(BindableObject view, bool value) => view.SetValue(EnableProperty, value);

        private static void OnEnableChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is ListView listView))
                return;
            listView.ItemSelected -= OnItemSelected;
            if ((bool)newValue)
                listView.ItemSelected += OnItemSelected;
        }

        private static void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is SelectableItem item)
            {
                item.IsSelected = !item.IsSelected;
                ((ListView)sender).SelectedItem = null;
            }
        }
    }

    /// <summary>
    /// The row cell: DataView shows the row's Data (its BindingContext is the item's Data, so the templates'
    /// <c>x:DataType="model:LookupDetail"</c> bindings work), CheckView is visible while the row is selected.
    /// </summary>
    public class SelectableCell : ViewCell
    {
        private readonly Grid layout = new Grid { ColumnSpacing = 0 };
        private View checkView;
        private View dataView;
        private SelectableItem item;

        public SelectableCell()
        {
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            View = layout;
        }

        public View CheckView
        {
            get => checkView;
            set
            {
                Replace(checkView, value, 1);
                checkView = value;
                Refresh();
            }
        }

        public View DataView
        {
            get => dataView;
            set
            {
                Replace(dataView, value, 0);
                dataView = value;
                Refresh();
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (item != null)
                item.PropertyChanged -= OnItemPropertyChanged;
            item = BindingContext as SelectableItem;
            if (item != null)
                item.PropertyChanged += OnItemPropertyChanged;
            Refresh();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectableItem.IsSelected))
                Refresh();
        }

        private void Replace(View old, View value, int column)
        {
            if (old != null)
                layout.Children.Remove(old);
            if (value != null)
                layout.Children.Add(value, column, 0);
        }

        private void Refresh()
        {
            if (dataView != null && item != null)
                dataView.BindingContext = item.Data;
            if (checkView != null)
            {
                checkView.IsVisible = item?.IsSelected == true;
                if (item != null)
                    checkView.BindingContext = item.Data;
            }
        }
    }
}
