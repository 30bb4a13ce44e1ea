/*
 * Builds a Dashboard card whose title and message labels follow this view's own Title and Message
 * properties. Show decides from the user's granted components whether the card should appear, and
 * ConditionalStackLayout hides the card when Show is false as it is added.
 */
using ELVITRO.Software.IMAAPMobile.Interfaces;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    /// <summary>
    /// A Dashboard notice for users who report incidents as test-bed operators.
    /// </summary>
    public class NotificationPanelTO : ContentView, IConditionalView
    {
        /// <summary>
        /// Both default to an empty string, so an unset card shows empty labels.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(NotificationPanelTO), string.Empty);
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(NotificationPanelTO), string.Empty);

        public NotificationPanelTO()
        {
            var title = new Label { FontAttributes = FontAttributes.Bold, FontSize = 18, Margin = 16 };
            // The binding's source is this view, so the label follows Title whatever
            // BindingContext the card inherits.
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            var message = new Label { TextColor = Color.FromHex("BFBFBF"), FontSize = 15, Margin = new Thickness(16, 0, 16, 16) };
            message.SetBinding(Label.TextProperty, new Binding(nameof(Message), source: this));
            Content = new Frame
            {
                CornerRadius = 6,
                HasShadow = false,
                Margin = new Thickness(16, 16, 16, 7),
                Padding = 0,
                StyleClass = new[] { "dashboard-frame" },
                Content = new StackLayout { Children = { title, message } }
            };
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public string Message { get => (string)GetValue(MessageProperty); set => SetValue(MessageProperty, value); }

        /// <summary>
        /// Store.Components is read each time Show is read, so the answer reflects the components
        /// granted at that moment.
        /// </summary>
        public virtual bool Show => Store.Components.Contains(ComponentPrivilege.ReportIncidentForTO.ToString());
    }

    /// <summary>
    /// A Dashboard notice for incident managers: users who see the latest incidents without
    /// reporting them as test-bed operators.
    /// </summary>
    public class NotificationPanelIM : NotificationPanelTO
    {
        /// <summary>
        /// Requires LatestIncidentsPanel and excludes ReportIncidentForTO, so the same user never
        /// gets both this card and the base card.
        /// </summary>
        public override bool Show => Store.Components.Contains(ComponentPrivilege.LatestIncidentsPanel.ToString())
            && !Store.Components.Contains(ComponentPrivilege.ReportIncidentForTO.ToString());
    }
}
