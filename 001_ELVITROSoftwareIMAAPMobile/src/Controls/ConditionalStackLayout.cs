using System.Collections.ObjectModel;
using System.Collections.Specialized;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    /// <summary>
    /// A StackLayout that shows a conditional view, given as a child or in Views, only when its
    /// Show is true.
    /// </summary>
    public class ConditionalStackLayout : StackLayout
    {
        public ConditionalStackLayout()
        {
            Views.CollectionChanged += OnViewsChanged;
        }

        public ObservableCollection<View> Views { get; } = new ObservableCollection<View>();

        private void OnViewsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (View view in e.NewItems ?? new View[0])
            {
                Children.Add(view);
            }
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is IConditionalView conditionalView && !conditionalView.Show)
            {
                ((View)child).IsVisible = false;
            }
        }
    }
}
