/*
 * Builds, in code, the list row that shows one casualty on the crash preview page and wires it to
 * that page. A delete strip and the casualty details sit side by side in a horizontal layout
 * inside a clipped, rounded frame. Gestures on the details area call handlers on the owning page,
 * which differ by platform. Bindings read the row's own item for the text, and named page elements
 * for delete permission and the select command. The root field must be set before LoadDataTemplate
 * runs, and FindResource looks up styles in the page's resources before the application's.
 */
using Plugin.LatestVersion;
using System.Collections.Generic;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    public partial class CrashPreviewPage : ContentPage { 
        private sealed partial class ContextMenuCell
        {
            /// <summary>
            /// The owning page. Event hookups, FindByName lookups and resource lookups all go
            /// through it, so LoadDataTemplate cannot run until it is assigned.
            /// </summary>
            internal CrashPreviewPage root;

            /// <summary>
            /// Each call builds a new, separate visual tree. The labels bind without an explicit
            /// source, so they follow whatever item the list gives the cell as its BindingContext.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The delete action is a blue block holding an 18x18 icon above a small "Delete"
                // caption; the whole block, not just the icon, takes the tap.
                var deleteAction = 
                    new StackLayout
                    {
                        Margin = 
                            new Thickness(0),
                        Padding = 
                            new Thickness(0)
                            ,
                        Spacing = 0,
                        BackgroundColor = 
                            Color.FromHex("#0C50BC"),
                        Children = 
                        {new StackLayout {
                            VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Spacing = 
                                0,
                            Margin = new Thickness(26, 22, 26, 17),
                            Children = 
                            {new Image
                                {
                                BackgroundColor = Color.FromHex("#0C50BC"),
                                StyleClass = 
                                    new List<string> { "app-context-bg" }, Source = "delete.png",
                                VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.Center, WidthRequest = 18, 
                                    HeightRequest = 18
                                },
                                new Label {
                                    Text = "Delete",
                                    HorizontalOptions =                                                 LayoutOptions.Center,
                                    FontSize = 11,
                                    VerticalOptions = LayoutOptions.Start, Margin = 
                                        new Thickness(0, 10, 0, 0)
                                }}}
                        }
                    };
                // The source is the element named "page", not the row item, so the path starts
                // with BindingContext to reach the page's view model; permission is therefore
                // decided once per page, not per casualty.
                deleteAction.SetBinding(
                    VisualElement.IsVisibleProperty,
                    new Binding("BindingContext.CanDeleteCasualtyRecord", source: 
                        root.FindByName("page")));
                var deleteTap = new TapGestureRecognizer();
                deleteTap.Tapped += root.DisplayCasualtyDeleteAlert;
                deleteAction.GestureRecognizers.Add(deleteTap);

                // Holds only the delete action and asks for a width of 86, the same width the
                // outer container asks for.
                var menu = 
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0,
                        Margin = 
                            new Thickness(0),
                        WidthRequest = 86,
                        Padding = 
                            new Thickness(0),
                        HorizontalOptions = LayoutOptions.Start,
                        Children = 
                            {
                            deleteAction
                        }
                    };

                // The number line uses size 15; the class and severity labels below it use 12 and
                // share the same font resource.
                var numberLabel = 
                    new Label
                    {
                        TextColor = Color.FromHex("#EBEBEB"),
                        FontSize = 15,
                        FontFamily = (OnPlatform<string>)FindResource("SF_MediumFont")
                    };
                numberLabel.SetBinding(Label.TextProperty, nameof(CasualtiesViewType.CasualtyNumber));

                var classLabel = 
                    new Label
                    {
                        TextColor = Color.FromHex("#EBEBEB"),
                        FontSize = 12,
                        FontFamily = (OnPlatform<string>)FindResource("SF_MediumFont")
                    };
                classLabel.SetBinding(Label.TextProperty, nameof(CasualtiesViewType.CasualtyClass));

                var separatorLabel = 
                    new Label
                    {
                        Text = " • ",
                        TextColor = Color
                            .FromHex("#EBEBEB"),
                        FontSize = 12,
                        FontFamily = (OnPlatform<string>)FindResource("SF_MediumFont")
                    };
                // The separator's text is fixed, so whether class and severity appear joined by a
                // dot depends only on IsAllCasualtyDataAvailable for that item.
                separatorLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CasualtiesViewType.IsAllCasualtyDataAvailable));

                var severityLabel = 
                    new Label
                    {
                        TextColor = Color.FromHex("#EBEBEB"),
                        FontSize = 12,
                        FontFamily = (OnPlatform<string>)FindResource("SF_MediumFont")
                    };
                severityLabel.SetBinding(Label.TextProperty, nameof(CasualtiesViewType.CasualtySeverity));

                // The details area expands to fill whatever width the menu leaves. Every gesture
                // recognizer below is attached here, not to the frame.
                var casualties = 
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 
                            new Thickness(14),
                        Margin = 
                            new Thickness(0),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0,
                        Children = 
                        {new StackLayout
                            {
                            Spacing = 5,
                            Children = 
                            {
                                numberLabel
                                , new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Children = 
                                    {
                                        classLabel,
                                        separatorLabel,
                                        severityLabel
                                    }
                                }
                            }}
                        }
                    };

                // iOS reports a completed right swipe through a swipe recognizer. Android gets a
                // pan recognizer instead, so its page handler receives continuous pan updates. On
                // any other platform neither is added, and only the two taps remain.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var swipe = new SwipeGestureRecognizer
                    {
                        Direction = SwipeDirection.Right
                    };
                    swipe.Swiped += root.SwipeGestureRecognizerSwipedFromCasualtyList;
                    casualties.GestureRecognizers.Add(swipe);
                }
                if (Device.RuntimePlatform == Device.Android)
                {
                    var pan = new PanGestureRecognizer();
                    pan.PanUpdated += root.PanGestureRecognizerSwipedFromCasualtyList;
                    casualties.GestureRecognizers.Add(pan);
                }

                // ClearSwipeEvent is registered ahead of the select tap, so a single tap reaches
                // both the page handler and the select command.
                var clearTap = new TapGestureRecognizer();
                clearTap.Tapped += root.ClearSwipeEvent;
                casualties.GestureRecognizers.Add(clearTap);

                var selectTap = new TapGestureRecognizer();
                // The recognizer's BindingContext is taken from the element named "casualtyList",
                // so "SelectCasualtyCommand" resolves on the list's context rather than on the row
                // item.
                selectTap.SetBinding(
                    BindableObject.BindingContextProperty,
                    new Binding("BindingContext", source: root.FindByName("casualtyList")));
                selectTap.SetBinding(
                    TapGestureRecognizer.CommandProperty,
                    new Binding("SelectCasualtyCommand"));
                // The parameter binds back to the details layout's BindingContext. For example,
                // tapping the third row passes the third list item to the command.
                selectTap.SetBinding(
                    TapGestureRecognizer.CommandParameterProperty,
                    new Binding("BindingContext", source: casualties));
                casualties.GestureRecognizers.Add(selectTap);

                // IsClippedToBounds with the 6-unit corner radius stops any part of the inner
                // layout that falls outside the frame from being drawn. The inner margin comes
                // from the resource named by contextMenuMarginStatic and is cast straight to
                // Thickness, so that resource must exist and hold a Thickness.
                var cell = 
                new ViewCell
                {
                    View = 
                        new Frame
                        {
                            CornerRadius = 6,
                            BackgroundColor = Color.FromHex("#242538"),
                            Margin = new Thickness(0, 0, 0, 2),
                            Padding = new Thickness(0),
                            IsClippedToBounds = true,
                            MinimumHeightRequest = 68,
                            Content = 
                                new StackLayout
                                    {
                                    Spacing = 0,
                                    Padding = new Thickness(0),
                                    Orientation = StackOrientation.Horizontal,
                                    Margin = 
                                        (Thickness)FindResource(contextMenuMarginStatic)
                                        ,
                                    WidthRequest = 86,
                                    HeightRequest = 80,
                                    Children = 
                                        {
                                        menu,
                                        casualties
                                    }
                                }
                        }
                }
                ;

                // Each cell gets its own name scope. The same names, "menu" and "casualties", are
                // registered in every row, and registering a name twice in one scope would throw.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                nameScope.RegisterName("menu", menu);
                // StyleId is filled with the registered name only when nothing has set it yet, so
                // a value assigned earlier is kept.
                if (menu.StyleId == null)
                {
                    menu.StyleId = 
                        "menu";
                }
                nameScope.RegisterName("casualties", casualties);
                if (casualties.StyleId == null)
                {
                    casualties.StyleId = "casualties";
                }

                return cell;
            }

            /// <summary>
            /// Checks the page's resources first and the application's second, so a key defined in
            /// both resolves to the page's value. When neither has the key, the result is null, and
            /// the casts at the call sites receive that null.
            /// </summary>
            private object FindResource(string key)
            {
                if (this.root.Resources != null && this.root.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }
                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out value))
                {
                    return value;
                }
                return null;
            }
        }
    }
}
