/*
 * A Xamarin.Forms view lets the user pick several lookup entries from a list that opens and closes
 * on tap, then shows the picks in a label as one comma-separated line. Tapping a row toggles that
 * entry in SelectedItems by Id, swaps in a fresh copy of the list so a two-way binding sees a new
 * value, and rebuilds the label. Assigning a new ItemSource also rebuilds the label, but from that
 * collection's own selected items. Title and Description come in through bindable properties, and
 * tapping the description opens a popup showing both.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ELVITRO.Software.IMAAPMobile.Resources;
using Xamarin.Forms.MultiSelectListView;
using Rg.Plugins.Popup.Services;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    // a multi selection list for submission
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MultiSelectControl : ContentView
    {
        public static readonly BindableProperty ItemSourceProperty =
            BindableProperty.Create(
                nameof(ItemSource),
                typeof(MultiSelectObservableCollection<LookupDetail>),
                typeof(MultiSelectControl),
                new MultiSelectObservableCollection<LookupDetail>(), BindingMode.TwoWay, propertyChanged: OnItemSourceChanged);

        /// <summary>
        /// The default value creator runs for each control, so every instance starts with its own
        /// empty list rather than one shared default.
        /// </summary>
        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create(
                nameof(SelectedItems),
                typeof(List<LookupDetail>),
                typeof(MultiSelectControl),
                null, BindingMode.TwoWay, propertyChanged: OnSelectedItemsChanged, defaultValueCreator: bindable => new List<LookupDetail>());

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(MultiSelectControl), String.Empty, BindingMode.OneTime,
                propertyChanged: (bindable, oldValue, newValue) => ((MultiSelectControl)bindable).title.Text = (string)newValue);

        public static readonly BindableProperty DescriptionProperty =
            BindableProperty.Create(nameof(Description), typeof(string), typeof(MultiSelectControl), String.Empty, BindingMode.OneTime);

        public static readonly BindableProperty ControlIdProperty =
            BindableProperty.Create(nameof(ControlId), typeof(string), typeof(MultiSelectControl), string.Empty, BindingMode.OneTime);

        private static void OnItemSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // to support databinding after the selected item has been loaded
            var control = (MultiSelectControl)bindable;
            // The label reflects the items already marked selected inside the new collection, not
            // the current SelectedItems property.
            control.RefreshDatasInRow(((MultiSelectObservableCollection<LookupDetail>)newValue).SelectedItems.ToList(), control.dropdown);
        }

        private static void OnSelectedItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        // underling binding property
        public List<LookupDetail> SelectedItems
        {
            set { SetValue(SelectedItemsProperty, value); }
            get { return (List<LookupDetail>)GetValue(SelectedItemsProperty); }
        }

        // underling binding property
        public MultiSelectObservableCollection<LookupDetail> ItemSource
        {
            set
            {
                // value must not be null, since its SelectedItems are read when it changes.
                SetValue(ItemSourceProperty, value);
            }
            get { return (MultiSelectObservableCollection<LookupDetail>)GetValue(ItemSourceProperty); }
        }

        public string Title
        {
            set
            {
                SetValue(TitleProperty, value);
            }
            get { return (string)GetValue(TitleProperty); }
        }

        public string Description
        {
            set
            {
                SetValue(DescriptionProperty, value);
                // This only hides the description; assigning a non-empty value later does not make
                // it visible again.
                if (String.IsNullOrEmpty(value))
                {
                    description.IsVisible = false;
                }
            }
            get { return (string)GetValue(DescriptionProperty); }
        }

        public string ControlId
        {
            set
            {
                SetValue(ControlIdProperty, value);
                // The list takes the control's id as its automation id, so UI tests can find each
                // instance's list separately.
                lvFormFields.AutomationId = value;
            }
            get { return (string)GetValue(ControlIdProperty); }
        }

        public MultiSelectControl()
        {
            InitializeComponent();
        }

        void OnMultiSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // Rows wrap their data in SelectableItem; any other row type, or data that is not a
            // LookupDetail, gives null and the tap is ignored.
            var data = (e.SelectedItem as SelectableItem)?.Data;
            var selectedItem = data as ELVITRO.Software.IMAAPMobile.Models.LookupDetail;
            if (selectedItem != null)
            {
                // Entries match by Id, not by reference, so tapping an entry with Id 5 removes any
                // entry with Id 5, and tapping it again adds it back at the end. The label order
                // therefore follows tap order.
                if (SelectedItems.Find(x => x.Id == selectedItem.Id) == null)
                {
                    SelectedItems.Add(selectedItem);
                }
                else
                {
                    SelectedItems.RemoveAll(x => x.Id == selectedItem.Id);
                }
                // The list was changed in place, which raises no change notice. Copying it into a
                // new list gives SetValue a different reference, so the two-way binding is
                // notified.
                List<LookupDetail> synchronizedLookups = new List<LookupDetail>();
                synchronizedLookups.AddRange(SelectedItems);
                SelectedItems = synchronizedLookups;
                RefreshDatasInRow(synchronizedLookups, dropdown);
            }
        }

        void OnDropdownTapped(System.Object sender, System.EventArgs e)
        {
            // The list height is capped at 300: 10 rows of height 40 give 400, which is capped to
            // 300, while 3 rows give 120.
            lvFormFields.HeightRequest = Math.Min(ItemSource.Count * lvFormFields.RowHeight, 300);
            lvFormFields.IsVisible = !lvFormFields.IsVisible;
        }

        private void RefreshDatasInRow(List<LookupDetail> selectedLookups, Label row)
        {
            StringBuilder selectedString = new StringBuilder();
            // Each entry shows the text of its first lookup value, followed by a separator.
            selectedLookups.ForEach(x => selectedString.Append(x.LookupDetailValues[0].LookupValue + ", "));
            // The trailing ", " is cut off, so A and B give "A, B, " and then "A, B". An empty
            // selection is left as it is and shows the none text.
            selectedString = selectedString.Length > 0 ? selectedString.Remove(selectedString.Length - 2, 2) : selectedString;
            row.Text = selectedString.Length > 0 ? selectedString.ToString() : ImaapMobile.NoneText;
        }

        void OnDescriptionTapped(System.Object sender, System.EventArgs e)
        {
            // The push is not awaited, so the handler returns before the popup has opened.
            PopupNavigation.Instance.PushAsync(new DescriptionDialogControl { FormFieldName = Title, Description = Description });
        }
    }
}
