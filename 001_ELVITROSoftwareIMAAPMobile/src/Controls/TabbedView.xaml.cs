/*
 * Shows two header/content pairs as tabs, or, when HasSingleTab is true, swaps itself out of its
 * parent for the first content. OnBindingContextChanged reads the four views and SelectedTabIndex,
 * so they must be assigned before the binding context. Tapping a header raises its content and
 * briefly shrinks that header.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabbedView : ContentView
    {
        public ContentView Tab1Header { get; set; }

        public ContentView Tab2Header { get; set; }

        public ContentView Tab1Content { get; set; }

        public ContentView Tab2Content { get; set; }

        /// <summary>
        /// One-based: 2 opens on the second tab when it has content; any other value, say 3, opens
        /// on the first.
        /// </summary>
        public int SelectedTabIndex { get; set; } = 1;

        /// <summary>
        /// True if only one tab will be shown
        /// </summary>
        public bool HasSingleTab { get; set; } = !Store.Components.Contains(ComponentPrivilege.ListRouteRiskData.ToString());

        public TabbedView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (HasSingleTab)
            {
                var parentStackLayout = Parent as Layout;
                var children = parentStackLayout?.Children.ToList();

                if (children == null)
                    return;
                
                // Locates this view among the parent's children by Id so Tab1Content takes its
                // exact slot; the replacement needs the parent to be a StackLayout.
                var idx = children.IndexOf(children.First(x => x.Id == Id));

                (Parent as StackLayout).Children[idx] = Tab1Content;
            }
            else if (!header.Children.Contains(Tab1Header))
            {
                // This runs on the first binding context change, so the header and content views must
                // be set before the context is assigned.
                header.Children.Add(Tab1Header);

                // The Contains check on Tab1Header keeps later binding context changes from adding
                // headers and tap recognizers again.
                var tabSelect1Event = new TapGestureRecognizer();
                tabSelect1Event.Tapped += ChangeContentTo1; ;
                Tab1Header.GestureRecognizers.Add(tabSelect1Event);

                header.Children.Add(Tab2Header);
                var tabSelect2Event = new TapGestureRecognizer();
                tabSelect2Event.Tapped += ChangeContentTo2;
                Tab2Header.GestureRecognizers.Add(tabSelect2Event);
                // The second header goes in column 1 beside the first, which stays in the default
                // column 0.
                Grid.SetColumn(Tab2Header, 1);

                content.Children.Add(Tab1Content);
                content.Children.Add(Tab2Content);

                if (SelectedTabIndex == 2 && Tab2Content != null)
                {
                    // RaiseChild moves the view to the end of the layout's children, so it draws
                    // above the other content.
                    content.RaiseChild(Tab2Content);
                }
                else
                {
                    content.RaiseChild(Tab1Content);
                }
            }
            

            
        }

        private void ChangeContentTo1(object sender, EventArgs e)
        {
            content.RaiseChild(Tab1Content);
            // Scales the header from 1.0 toward 0.5 over 64 ms in 16 ms steps, then resets it to 1
            // when the animation finishes.
            Tab1Header.Animate("scaleheader", s => Tab1Header.Scale = s, 1.0, 0.5, 16, 64, null, (d,b) => Tab1Header.Scale = 1);
        }

        private void ChangeContentTo2(object sender, EventArgs e)
        {
            content.RaiseChild(Tab2Content);
            Tab2Header.Animate("scaleheader", s => Tab2Header.Scale = s, 1.0, 0.5, 16, 64, null, (d, b) => Tab2Header.Scale = 1);
        }
    }
}
