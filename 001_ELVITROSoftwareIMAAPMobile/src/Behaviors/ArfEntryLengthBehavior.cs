/*
 * Caps the text of an ArfEntry's inner entry at MaxLength by cutting off whatever goes past it.
 */
using ELVITRO.Software.IMAAPMobile.Controls;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Behaviors
{
    /// <summary>
    /// Keeps the text of an ArfEntry to at most MaxLength characters.
    /// </summary>
    public class ArfEntryLengthBehavior : Behavior<ArfEntry>
    {
        /// <summary>
        /// Left unset it stays 0, and any text is then cut to an empty string.
        /// </summary>
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(ArfEntry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.BaseEntry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(ArfEntry bindable)
        {
            bindable.BaseEntry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // With MaxLength 5, "abcdefg" becomes "abcde"; the change raises TextChanged again,
            // and that call passes because the length is no longer over the cap.
            if (e.NewTextValue != null && e.NewTextValue.Length > MaxLength)
            {
                ((Entry)sender).Text = e.NewTextValue.Substring(0, MaxLength);
            }
        }
    }
}
