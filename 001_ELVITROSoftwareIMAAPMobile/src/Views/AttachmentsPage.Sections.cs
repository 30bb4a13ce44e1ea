/*
 * Builds the page's attachment area in code as five stacked sections: taking photos, taking
 * videos, selecting photos, selecting videos and drawing sketches. CreateAttachmentSections passes
 * each section's view-model property names to CreateSection. CreateSection binds a panel's
 * visibility, a button and a tappable count label to those names, then appends the page's list
 * control for that section. The bindings hold only paths, so they resolve against whatever
 * BindingContext the page hands down. Using nameof ties those paths to the AttachmentsViewModel
 * members at compile time.
 */
namespace ELVITRO.Software.IMAAPMobile.Views
{
    using ELVITRO.Software.IMAAPMobile.Controls;
    using ELVITRO.Software.IMAAPMobile.ViewModels;
    using Xamarin.Forms;

    public partial class AttachmentsPage : ContentPage
    {
        private View CreateAttachmentSections()
        {
            var sections = new StackLayout();

            sections.Children.Add(CreateSection(
                nameof(AttachmentsViewModel.IsTakePhotoPanelVisible),
                nameof(AttachmentsViewModel.TakePhoto),
                nameof(AttachmentsViewModel.ClickedPhotoCount),
                nameof(AttachmentsViewModel.PhotoClicked),
                PhotosListView));

            sections.Children.Add(CreateSection(
                nameof(AttachmentsViewModel.IsTakeVideoPanelVisible),
                nameof(AttachmentsViewModel.TakeVideo),
                nameof(AttachmentsViewModel.VideoClickedCount),
                nameof(AttachmentsViewModel.VideoClicked),
                VideosListView));

            sections.Children.Add(CreateSection(
                nameof(AttachmentsViewModel.IsSelectPhotoPanelVisible),
                nameof(AttachmentsViewModel.SelectPhotos),
                nameof(AttachmentsViewModel.SelectedPhotoCount),
                nameof(AttachmentsViewModel.PhotoSelected),
                SelectedPhotosListView));

            sections.Children.Add(CreateSection(
                nameof(AttachmentsViewModel.IsSelectVideoPanelVisible),
                nameof(AttachmentsViewModel.SelectVideos),
                nameof(AttachmentsViewModel.VideoSelectedCount),
                nameof(AttachmentsViewModel.VideoSelected),
                VideoListView));

            // The sketch section passes no items property, so SketchListView's ItemsSource is left
            // as it is rather than bound here.
            sections.Children.Add(CreateSection(
                nameof(AttachmentsViewModel.IsDrawSketchPanelVisible),
                nameof(AttachmentsViewModel.GotoCollisionSketchingCommand),
                nameof(AttachmentsViewModel.DrawnSketchCount),
                null,
                SketchListView));

            return sections;
        }

        /// <summary>
        /// Every argument except listView is a binding path on the inherited BindingContext. A null
        /// itemsProperty skips the list binding, and a null listView leaves only the button and
        /// count label.
        /// </summary>
        private static View CreateSection(string visibleProperty, string commandProperty, string countProperty, string itemsProperty, RepeaterControl listView)
        {
            var panel = new StackLayout();
            panel.SetBinding(VisualElement.IsVisibleProperty, visibleProperty);

            var actionButton = new Button();
            actionButton.SetBinding(Button.CommandProperty, commandProperty);
            panel.Children.Add(actionButton);

            var content = new StackLayout();
            content.SetBinding(VisualElement.IsVisibleProperty, visibleProperty);

            var countLabel = new Label();
            countLabel.SetBinding(Label.TextProperty, countProperty);

            var countTap = new TapGestureRecognizer();
            // Tapping the count runs the same command as the button, so either control starts the
            // action.
            countTap.SetBinding(TapGestureRecognizer.CommandProperty, commandProperty);
            countLabel.GestureRecognizers.Add(countTap);
            content.Children.Add(countLabel);

            if (listView != null)
            {
                if (itemsProperty != null)
                {
                    listView.SetBinding(RepeaterControl.ItemsSourceProperty, itemsProperty);
                }

                // The list is added even when its source is not bound here, so it keeps showing
                // the items it already has.
                content.Children.Add(listView);
            }

            panel.Children.Add(content);
            return panel;
        }
    }
}
