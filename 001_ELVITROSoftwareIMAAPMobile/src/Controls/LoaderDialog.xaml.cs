/*
 * Backs a XAML-defined overlay that shows a spinner with a bindable message under it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoaderDialog : AbsoluteLayout
    {
        /// <summary>
        /// Defaults to an empty string, so no text appears until Message is set.
        /// </summary>
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(LoaderDialog), string.Empty);

        /// <summary>
        /// Text shown under the spinner.
        /// </summary>
        public string Message { get => (string)GetValue(MessageProperty); set => SetValue(MessageProperty, value); }

        public LoaderDialog()
        {
            // Builds the layout declared in the XAML.
            InitializeComponent();
        }
    }
}
