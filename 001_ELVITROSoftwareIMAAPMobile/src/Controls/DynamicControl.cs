/*
 * Builds the input widget for a single form field when the control first receives its binding
 * context. The field's type picks one builder method. That builder creates a labelled widget, adds
 * any per-field rules found by matching the field id in LookupsDictionary, binds the widget to the
 * field's Value, and puts the widget in Content. Mandatory status, the lookup dictionary and the
 * starting value are read only once, at render time. Render state lives in the hasLoaded and
 * bindingContext fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Behaviors;
using ELVITRO.Software.IMAAPMobile.Converters;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.MultiSelectListView;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    public class DynamicControl : ContentView
    {
        /// <summary>
        /// Two-way and starting as an empty string rather than null, so the numeric builder's "as
        /// string" checks see an empty string when nothing has been supplied.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
                    nameof(Value), typeof(object), typeof(DynamicControl), String.Empty, BindingMode.TwoWay, propertyChanged: OnValueChanged);

        /// <summary>
        /// Read when the title is built, where true adds a "*" suffix. The value must be in place
        /// before the binding context arrives, because the title is not rebuilt on later changes.
        /// </summary>
        public static readonly BindableProperty IsMandatoryProperty = BindableProperty.Create(
                    nameof(IsMandatory), typeof(bool), typeof(DynamicControl), false, BindingMode.OneWay, propertyChanged: OnIsMandatoryChanged);

        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(
                    nameof(IsValid), typeof(bool), typeof(DynamicControl), false, BindingMode.OneWay, propertyChanged: OnIsValidChanged);

        public static readonly BindableProperty BackgroundShadeProperty = BindableProperty.Create(
                    nameof(BackgroundShade), typeof(Color), typeof(DynamicControl), Color.Transparent, BindingMode.OneWay);

        /// <summary>
        /// Maps well-known field names to form field ids. The number, string and lookup builders
        /// read it during rendering to make specific fields read-only or give them defaults.
        /// </summary>
        public static readonly BindableProperty LookupsDictionaryProperty = BindableProperty.Create(
                    nameof(LookupsDictionary), typeof(IDictionary<string, long>), typeof(DynamicControl), null, BindingMode.OneWay);

        /// <summary>
        /// This will allow us to store if the control has been rendered
        /// </summary>
        private bool hasLoaded;

        /// <summary>
        /// This field will hold a reference to the binding context in use by 
        /// this control
        /// </summary>
        private FormFieldValueViewType bindingContext;

        /// <summary>
        /// Raised when <see cref="IsValidProperty"/> changes.
        /// </summary>
        private static void OnIsValidChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        /// <summary>
        /// Raised when <see cref="IsMandatoryProperty"/> changes.
        /// </summary>
        private static void OnIsMandatoryChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        /// <summary>
        /// Raised when <see cref="ValueProperty"/> changes.
        /// </summary>
        private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void OnGlobalFormDataChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool IsMandatory
        {
            get { return (bool)GetValue(IsMandatoryProperty); }
            set { SetValue(IsMandatoryProperty, value); }
        }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        public Color BackgroundShade
        {
            get { return (Color)GetValue(BackgroundShadeProperty); }
            set { SetValue(BackgroundShadeProperty, value); }
        }

        public IDictionary<string, long> LookupsDictionary
        {
            get { return (IDictionary<string, long>)GetValue(LookupsDictionaryProperty); }
            set { SetValue(LookupsDictionaryProperty, value); }
        }

        /// <summary>
        /// When the binding context of the control is first set, render the widget for the field
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // Always call the base method
            base.OnBindingContextChanged();

            // Render the control only once
            if (!hasLoaded)
            {
                // RenderControl runs before hasLoaded is set, so a second binding context change
                // never builds a second widget. The first view model stays bound to the child
                // controls even if the context later changes.
                RenderControl(this);
                hasLoaded = true;
            }
        }

        public DynamicControl()
        {

            // Marks this ContentView as headless for Xamarin.Forms layout compression. This lets
            // the platform flatten it out of the native view tree, since it only wraps one child
            // widget.
            CompressedLayout.SetIsHeadless(this, true);
        }

        /// <summary>
        /// This method will render the assembly of UI elements which comprise this widget in the app
        /// </summary>
        private void RenderControl(ContentView parent)
        {
            // The result is stored in the field because the text, date, double, time and duration
            // builders read the field rather than taking it as a parameter. This assignment must
            // therefore happen before the switch below.
            bindingContext = parent.BindingContext as FormFieldValueViewType;

            //Check for the field type
            var fieldTypeId = bindingContext.FieldTypeId;
            // The title comes from the FieldNames entry whose LanguageId is 1. Name is read
            // straight off that entry.
            var titleName = bindingContext.FieldNames.FirstOrDefault(x => x.LanguageId == 1).Name;

            // The integer type id is cast to FieldType. Lookup and CascadingLookup share one
            // builder, and an id with no matching case leaves Content unset, so nothing is shown.
            BackgroundColor = Color.Transparent;
            switch ((FieldType)fieldTypeId)
            {
                case FieldType.Number:
                    // This builder uses its bindingContext parameter, which is the same object as
                    // the field assigned above.
                    CreateNumericFieldControl(parent, bindingContext, titleName);
                    
                    break;
                case FieldType.String:
                    CreateStringFieldControl(parent, bindingContext, titleName);
                    break;

                case FieldType.Text:
                    CreateTextFieldControl(parent, titleName);
                    break;
                case FieldType.DateTime:
                    CreateDateFieldControl(parent, titleName);
                    break;

                case FieldType.Lookup:
                case FieldType.CascadingLookup:
                    CreateLookupFieldControl(parent, bindingContext, titleName);
                    break;

                case FieldType.Double:
                    CreateDoubleFieldControl(parent, titleName);
                    break;

                case FieldType.MultiSelect:
                    CreateMultiSelectFieldControl(parent, bindingContext, titleName);
                    break;

                case FieldType.Time:
                    CreateTimeFieldControl(parent, titleName);
                    break;

                case FieldType.Duration:
                    CreateDurationFieldControl(parent, titleName);
                    break;

                case FieldType.MultiSelectImage:
                    CreateMultiSelectImageFieldControl(parent, bindingContext, titleName);
                    break;

                case FieldType.ImageLookup:
                    CreateImageLookupFieldControl(parent, bindingContext, titleName);
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// This method will create an entry field that accepts numerics
        /// </summary>
        private void CreateNumericFieldControl(ContentView parent, FormFieldValueViewType bindingContext, string titleName)
        {
            // FormFieldValueViewType is passed in as well as the individual properties, so the
            // entry also holds the whole field view model.
            var entryField = new ArfEntry()
            {
                Title =  titleName + (IsMandatory ? "*" : string.Empty),
                InputType = Keyboard.Numeric,
                Description = bindingContext.FieldDescription,
                AutomationId = bindingContext.FormFieldId.ToString(),
                FormFieldValueViewType = bindingContext
            };

            // The two count fields are treated specially. A count already above zero is locked. An
            // empty or non-positive value gets a default and a two-character limit. For example, a
            // vehicles field arriving with Value "3" becomes read-only. One arriving with "" is
            // set to "1" and limited to 2 characters.
            if (LookupsDictionary.Get("NumberOfVehicles") == bindingContext.FormFieldId || LookupsDictionary.Get("NumberOfCasualties") == bindingContext.FormFieldId)
            {
                // Value here is this control's own Value, not the view model's. A value that is
                // not a string skips both checks and goes to the default branches.
                if(!string.IsNullOrEmpty(Value as string) && int.Parse(Value as string)>0)
                {
                    entryField.IsReadOnly = true;
                }
                else if (LookupsDictionary.Get("NumberOfVehicles") == bindingContext.FormFieldId)
                {
                    // Setting Value writes through this control's two-way Value property. This
                    // happens before the child binding is created.
                    Value = "1";
                    entryField = SetEntryMaxLength(entryField, 2);
                }
                else if (LookupsDictionary.Get("NumberOfCasualties") == bindingContext.FormFieldId)
                {
                    Value = "0";
                    entryField = SetEntryMaxLength(entryField, 2);
                }
            }

            //Binding between the entry field and whatever is the backing context
            entryField.SetBinding(ArfEntry.ValueProperty, nameof(Value), BindingMode.TwoWay);
            entryField.BindingContext = bindingContext;

            parent.Content = entryField;
        }

        private ArfEntry SetEntryMaxLength(ArfEntry arfEntry, int maxLength)
        {
            // A length behaviour is added only when the entry has no behaviours yet, so repeated
            // calls leave at most one. The same instance is returned for chaining.
            if (arfEntry.Behaviors.Count == 0)
                arfEntry.Behaviors.Add(new ArfEntryLengthBehavior { MaxLength = maxLength });
            return arfEntry;
        }

        private void CreateStringFieldControl(ContentView parent, FormFieldValueViewType bindingContext, string titleName)
        {
            var entryField = new ArfEntry()
            {
                Title = titleName + (IsMandatory ? "*" : string.Empty),
                InputType = Keyboard.Plain,
                Description = bindingContext.FieldDescription,
                AutomationId = bindingContext.FormFieldId.ToString(),
                FormFieldValueViewType = bindingContext
            };

            // Reference-number fields are shown read-only. One of the ids is looked up under a key
            // built from the Casualty form id's name plus "VehicleReferenceNumber", so the key
            // depends on that enum member's ToString text.
            if (LookupsDictionary.Get("ReferenceNumber") == bindingContext.FormFieldId || LookupsDictionary.Get("VehicleReferenceNumber")== bindingContext.FormFieldId || LookupsDictionary.Get(FormIds.Casualty.ToString() + "VehicleReferenceNumber")== bindingContext.FormFieldId || LookupsDictionary.Get("CasualtyReferenceNumber") == bindingContext.FormFieldId)
            {
                entryField.IsReadOnly = true;
            }

            //Binding between the entry field and whatever is the backing context
            entryField.SetBinding(ArfEntry.ValueProperty, nameof(Value), BindingMode.TwoWay);
            entryField.BindingContext = bindingContext;

            parent.Content = entryField;
        }

        /// <summary>
        /// This builder and the date, double, time and duration builders take no view-model
        /// parameter. They depend on the bindingContext field that RenderControl set beforehand.
        /// </summary>
        private void CreateTextFieldControl(ContentView parent, string titleName)
        {
            // ArfEditor is the multi-line counterpart of ArfEntry. It is bound the same way,
            // through the field's Value.
            var entryField = new ArfEditor()
            {
                AutomationId = bindingContext.FormFieldId.ToString(),
                Title = titleName + (IsMandatory ? "*" : string.Empty),
                Description = bindingContext.FieldDescription,
                InputType = Keyboard.Text,
            };

            //Binding between the entry field and whatever is the backing context
            entryField.SetBinding(ArfEditor.ValueProperty, nameof(Value), BindingMode.TwoWay);
            entryField.BindingContext = bindingContext;

            parent.Content = entryField;
        }

        private void CreateDateFieldControl(ContentView parent, string titleName)
        {
            // The date picker gets the same title, mandatory marker, description and automation id
            // as the other widgets, and is bound two-way to the field's Value.
            var entryField = new ArfDatePicker()
            {
                Title = titleName + (IsMandatory ? "*" : string.Empty),
                Description = bindingContext.FieldDescription,
                AutomationId = bindingContext.FormFieldId.ToString()
            };

            //Binding between the date picker and whatever is the backing context
            entryField.SetBinding(ArfDatePicker.ValueProperty, nameof(Value), BindingMode.TwoWay);
            entryField.BindingContext = bindingContext;

            parent.Content = entryField;
        }

        private void CreateLookupFieldControl(ContentView parent, FormFieldValueViewType bindingContext, string titleName)
        {
            string labelTitle = string.Empty;

            labelTitle = titleName + (IsMandatory ? "*" : string.Empty);

            // The picker also receives the validation message and the flags saying whether the
            // field has child or visible dependent child fields. Whatever reacts to selection
            // changes reads those flags from the picker.
            var entryField = new ArfPicker()
            {
                AutomationId = bindingContext.FormFieldId.ToString(),
                Title = labelTitle,
                Description = bindingContext.FieldDescription,
                ValidationDescription = bindingContext.ValidationMessage,
                HasChildField = bindingContext.HasChildFormField,
                FormFieldId = bindingContext.FormFieldId,
                HasVisibleDependentChildField = bindingContext.HasVisibleDependentChildFormField
            };

            // The field whose id matches the CrashSeverityId entry is always shown as read-only.
            if (LookupsDictionary.Get("CrashSeverityId") == bindingContext.FormFieldId) entryField.IsReadOnly = true;

            // Options are shown in ascending SortOrder. If LookupDetails is null, the
            // null-conditional gives a null ItemsSource and the picker has no options.
            entryField.ItemsSource = bindingContext.LookupDetails?.OrderBy(x => x.SortOrder).ToList();

            // Each option's label comes from the LookupValue of the first element of its
            // LookupDetailValues list.
            entryField.ItemDisplayBinding = new Binding("LookupDetailValues[0].LookupValue");

            //Binding between the picker and whatever is the backing context
            entryField.SetBinding(ArfPicker.SelectedItemProperty, nameof(Value),
                                    BindingMode.TwoWay,
                                    converter: new LookupsFieldConverter(bindingContext.LookupDetails));

            entryField.BindingContext = bindingContext;

            parent.Content = entryField;
        }

        /// <summary>
        /// Uses the same numeric keyboard as the number field but has no special-case ids or length
        /// limits.
        /// </summary>
        private void CreateDoubleFieldControl(ContentView parent, string titleName)
        {
            var entryField = new ArfEntry()
            {
                Title = titleName + (IsMandatory ? "*" : string.Empty),
                Description = bindingContext.FieldDescription,
                InputType = Keyboard.Numeric,
                AutomationId = bindingContext.FormFieldId.ToString()
            };

            //Binding between the entry field and whatever is the backing context
            entryField.SetBinding(ArfEntry.ValueProperty, nameof(Value), BindingMode.TwoWay);
            entryField.BindingContext = bindingContext;

            parent.Content = entryField;
        }

        private void CreateMultiSelectFieldControl(ContentView parent, FormFieldValueViewType bindingContext, string titleName)
        {
            string labelTitle = string.Empty;

            labelTitle = titleName + (IsMandatory ? "*" : string.Empty);

            var multiSelectControl = new MultiSelectControl
            {
                Title = labelTitle,
                Description = bindingContext.FieldDescription,
                ControlId = bindingContext.FormFieldId.ToString(),
                AutomationId = bindingContext.FormFieldId.ToString()
            };

            // The collection wraps the field's lookup details. The stored value is used to
            // highlight items before the collection is handed to the control.
            MultiSelectObservableCollection<LookupDetail> multiSelectObservable = new MultiSelectObservableCollection<LookupDetail>(bindingContext.LookupDetails);
            multiSelectObservable.HightlightSelectedItems(bindingContext.Value);

            multiSelectControl.ItemSource = multiSelectObservable;



            //Binding between the multiselect control and whatever is the backing context
            multiSelectControl.SetBinding(MultiSelectControl.SelectedItemsProperty, nameof(Value),
                                            BindingMode.TwoWay, converter: new MultiSelectFieldConverter(bindingContext.LookupDetails));

            parent.Content = multiSelectControl;
        }

        private void CreateDurationFieldControl(ContentView parent, string titleName)
        {
            // Duration fields use a numeric keyboard, with a behaviour added next to restrict
            // input.
            var entryField = new ArfDurationEntry()
            {
                Title = titleName + (IsMandatory ? "*" : string.Empty),
                Description = bindingContext.FieldDescription,
                InputType = Keyboard.Numeric,
                AutomationId = bindingContext.FormFieldId.ToString()
            };
            // Unlike SetEntryMaxLength, this adds its behaviour every time it is called. It is
            // called once per rendered duration field.
            entryField = SetDurationRegex(entryField);

            //Binding between the entry field and whatever is the backing context
            entryField.SetBinding(ArfDurationEntry.ValueProperty, nameof(Value), BindingMode.TwoWay, converter: new DurationConverter());
            entryField.BindingContext = bindingContext;

            parent.Content = entryField;
        }

        private ArfDurationEntry SetDurationRegex(ArfDurationEntry arfEntry)
        {
            arfEntry.Behaviors.Add(new ArfDurationBehavior());
            return arfEntry;
        }

        private void CreateTimeFieldControl(ContentView parent, string titleName)
        {
            // The time picker is bound two-way to the field's Value, the same way as the date
            // picker.
            var entryField = new ArfTimePicker()
            {
                Title = titleName + (IsMandatory ? "*" : string.Empty),
                Description = bindingContext.FieldDescription,
                AutomationId = bindingContext.FormFieldId.ToString()
            };

            //Binding between the time picker and whatever is the backing context
            entryField.SetBinding(ArfTimePicker.ValueProperty, nameof(Value), BindingMode.TwoWay);
            entryField.BindingContext = bindingContext;

            parent.Content = entryField;
        }

        private void CreateMultiSelectImageFieldControl(ContentView parent, FormFieldValueViewType bindingContext, string titleName)
        {
            // The lookup details go both to the image control's constructor and, through the
            // collection built below, to its ItemSource.
            var entryField = new ArfMultiselectImage(bindingContext.LookupDetails)
            {
                Title = titleName + (IsMandatory ? "*" : string.Empty),
                Description = bindingContext.FieldDescription,
                AutomationId = bindingContext.FormFieldId.ToString()
            };

            // The stored value is used to highlight entries before the collection is assigned, the
            // same way as in the text-based multi-select.
            MultiSelectObservableCollection<LookupDetail> multiSelectObservable = new MultiSelectObservableCollection<LookupDetail>(bindingContext.LookupDetails);
            multiSelectObservable.HightlightSelectedItems(bindingContext.Value);

            entryField.ItemSource = multiSelectObservable;

            //Binding between the multiselectimage control and whatever is the backing context
            entryField.SetBinding(ArfMultiselectImage.ValueProperty, nameof(Value), BindingMode.TwoWay);
            entryField.BindingContext = bindingContext;

            parent.Content = entryField;
        }
        private void CreateImageLookupFieldControl(ContentView parent, FormFieldValueViewType bindingContext, string titleName)
        {
            // Single-selection image lookup. Setup matches the multi-select image builder: lookup
            // details go to the constructor and a highlighted MultiSelectObservableCollection is
            // built below.
            var entryField = new ArfSingleselectImage(bindingContext.LookupDetails)
            {
                Title = titleName + (IsMandatory ? "*" : string.Empty),
                Description = bindingContext.FieldDescription,
                AutomationId = bindingContext.FormFieldId.ToString()
            };

            MultiSelectObservableCollection<LookupDetail> multiSelectObservable = new MultiSelectObservableCollection<LookupDetail>(bindingContext.LookupDetails);
            multiSelectObservable.HightlightSelectedItems(bindingContext.Value);

            entryField.ItemSource = multiSelectObservable;

            //Binding between the singleselectimage control and whatever is the backing context
            entryField.SetBinding(ArfSingleselectImage.ValueProperty, nameof(Value), BindingMode.TwoWay);

            entryField.BindingContext = bindingContext;

            parent.Content = entryField;
        }
    }
}
