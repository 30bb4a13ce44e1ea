/*
 * Builds, in code, the view for one non-mandatory field item: a StackLayout holding a
 * DynamicControl bound to the item's IsVisible and Value and to the item itself. Resources are
 * looked up through parentValues before the application dictionary. The lookups dictionary binds
 * to an element named nonMandatoryFields, found in the same chain. parentValues must be set before
 * LoadDataTemplate runs.
 */
using System.Collections.Generic;
using ELVITRO.Software.IMAAPMobile.Controls;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Views
{
    public partial class CrashSecondaryPage : ContentPage
    {
        private sealed partial class NonMandatoryFieldItemTemplate
        {
            internal object[] parentValues;
            internal CrashSecondaryPage root;

            /// <summary>
            /// Each call returns a new layout, so every item gets its own controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var mainStackLayout = new StackLayout { Margin = (Thickness)FindResource("verticalMargin") };
                mainStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));

                var dynamicControl = new DynamicControl();

                dynamicControl.SetBinding(DynamicControl.ValueProperty, new Binding("Value"));
                dynamicControl.SetBinding(BindingContextProperty, new Binding("."));
                dynamicControl.BackgroundShade = (Color)FindResource("fieldShade");
                // FindReference returns null when no element in parentValues has that name.
                dynamicControl.SetBinding(DynamicControl.LookupsDictionaryProperty, new Binding("BindingContext.LookupsDictionary", source: FindReference("nonMandatoryFields")));

                mainStackLayout.Children.Add(dynamicControl);

                return mainStackLayout;
            }

            private object FindResource(string key)
            {
                // Parents are searched in array order, so the first one holding the key wins over
                // later parents and over application resources.
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                // A key found nowhere fails here with its name.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            private object FindReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is Element element)
                    {
                        // The first non-null match ends the search.
                        var found = element.FindByName<object>(name);
                        if (found != null)
                            return found;
                    }
                }

                return null;
            }
        }
    }
}
