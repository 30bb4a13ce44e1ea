/*
 * Builds an incident list in code: a "no records" label shown via converter when the bound
 * Incidents collection is empty, above a pull-to-refresh list bound to Incidents and
 * IsCrashesRefreshing, whose rows a nested loader creates.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ELVITRO.Software.IMAAPMobile.Converters;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentTemplate : ContentView, IConditionalView
    {
        public IncidentTemplate()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            var layout = new StackLayout();
            var emptyLabel = new Label();
            var itemTemplate = new DataTemplate();
            var list = new ListView(ListViewCachingStrategy.RecycleElementAndDataTemplate);

            nameScope.RegisterName("page", this);
            if (StyleId == null)
            {
                StyleId = "page";
            }
            nameScope.RegisterName("crashList", list);
            if (list.StyleId == null)
            {
                list.StyleId = "crashList";
            }
            page = this;
            crashList = list;

            Resources = new ResourceDictionary
            {
                { "CrashSeverityIdToColorConverter", new CrashSeverityIdToColorConverter() },
                { "Base64ToImageConverter", new Base64ToImageConverter() },
                { "CheckEmptyListConverter", new CheckEmptyListConverter() },
                { "NullReferenceNumberConverter", new NullReferenceNumberConverter() },
                { "CrashRecordStatusToIconConverter", new CrashRecordStatusToIconConverter() },
                { "CrashRecordStatusConverter", new CrashRecordStatusConverter() },
                { "deleteBlueBg", Color.FromRgb(12, 80, 188) },
                { "refresherOrangeBg", Color.FromRgb(255, 100, 30) }
            };

            layout.VerticalOptions = LayoutOptions.FillAndExpand;
            layout.BackgroundColor = (Color)Application.Current.Resources["BlackBlue"];

            emptyLabel.Text = ImaapMobile.NoRecordsAvailable;
            emptyLabel.Margin = new Thickness(0, 30, 0, 0);
            emptyLabel.FontSize = 14;
            emptyLabel.TextColor = (Color)Application.Current.Resources["textLightGrey"];
            emptyLabel.HorizontalOptions = LayoutOptions.Center;
            emptyLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Incidents", converter: (IValueConverter)Resources["CheckEmptyListConverter"]));
            layout.Children.Add(emptyLabel);

            list.BackgroundColor = Color.Transparent;
            list.ItemAppearing += ClearSwipe;
            list.RowHeight = 110;
            list.SeparatorColor = Color.FromRgb(34, 52, 80);
            list.SetBinding(ListView.ItemsSourceProperty, "Incidents");
            list.VerticalOptions = LayoutOptions.FillAndExpand;
            list.SetBinding(ListView.IsRefreshingProperty, "IsCrashesRefreshing");
            list.RefreshControlColor = (Color)Resources["refresherOrangeBg"];

            var templateLoader = new IncidentItemTemplateLoader
            {
                parentValues = new object[] { itemTemplate, list, layout, this },
                root = this
            };
            ((IDataTemplate)itemTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
            list.ItemTemplate = itemTemplate;
            layout.Children.Add(list);

            Content = layout;
        }

        private sealed partial class IncidentItemTemplateLoader
        {
            /// <summary>
            /// Set here in order from innermost to outermost: item template, list, layout, then the
            /// page.
            /// </summary>
            internal object[] parentValues;
            internal IncidentTemplate root;
        }
    }
}
