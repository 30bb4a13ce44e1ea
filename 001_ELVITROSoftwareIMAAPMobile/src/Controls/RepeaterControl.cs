/*
 * Stacks one child view per item of a bindable sequence. Whenever the ItemsSource property
 * changes, OnPropertyChanged clears the children and calls ViewFor for each item, which inflates
 * ItemTemplate and binds the new view to that item.
 */
using System.Collections;
using System.Collections.Generic;

using Xamarin.Forms;
using System.IO;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    public class RepeaterControl : StackLayout
    {
        /// <summary>
        /// One-way bindable property; assigning a new value triggers the rebuild in
        /// OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                nameof(ItemsSource),
                typeof(IEnumerable),
                typeof(RepeaterControl),
                null,
                BindingMode.OneWay);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }

            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(
                nameof(ItemTemplate),
                typeof(DataTemplate),
                typeof(RepeaterControl),
                default(DataTemplate),
                BindingMode.OneWay);

        /// <summary>
        /// Changing the template alone does not rebuild the children, so set it before ItemsSource.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set
            {
                SetValue(ItemTemplateProperty, value);
            }
        }

        protected virtual View ViewFor(object item)
        {
            View view = null;
            if (ItemTemplate != null)
            {
                var contentTemplate = ItemTemplate.CreateContent();
                // Template content may be a bare View or a ViewCell; for a cell, its inner View is
                // used.
                view = (contentTemplate as View) != null
                    ? (contentTemplate as View)
                    : ((ViewCell)contentTemplate).View;
                // Binding the view to the item makes the template's bindings resolve against that
                // item.
                view.BindingContext = item;
            }

            return view;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(ItemsSource))
            {
                // Clearing first means assigning null leaves the control empty, and a new sequence
                // replaces the old views in enumeration order.
                Children.Clear();
                if (ItemsSource == null)
                    return;
                foreach (var item in ItemsSource)
                {
                    this.Children.Add(ViewFor(item));
                }
            }
        }
    }
}
