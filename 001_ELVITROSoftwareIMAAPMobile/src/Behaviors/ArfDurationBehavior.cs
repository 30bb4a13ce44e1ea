/*
 * Keeps an ArfDurationEntry's inner entry to text that is a duration or a start of one, undoing
 * any change that breaks the pattern.
 */
using System.Text.RegularExpressions;
using ELVITRO.Software.IMAAPMobile.Controls;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Behaviors
{
    /// <summary>
    /// Lets an ArfDurationEntry take only a duration: minutes, or hours:minutes (e.g. "1:30").
    /// </summary>
    public class ArfDurationBehavior : Behavior<ArfDurationEntry>
    {
        /// <summary>
        /// Digits, then an optional colon with at most two digits whose first is 0-5: "90", "1:",
        /// "1:3" and "1:59" pass; "1:60" and "1:300" fail.
        /// </summary>
        private static readonly Regex DurationPattern = new Regex(@"^\d*(:[0-5]?\d?)?$");

        protected override void OnAttachedTo(ArfDurationEntry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.BaseEntry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(ArfDurationEntry bindable)
        {
            bindable.BaseEntry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text is allowed so the field can be cleared; a failing change is replaced by
            // the text before it.
            if (!string.IsNullOrEmpty(e.NewTextValue) && !DurationPattern.IsMatch(e.NewTextValue))
            {
                ((Entry)sender).Text = e.OldTextValue;
            }
        }
    }
}
