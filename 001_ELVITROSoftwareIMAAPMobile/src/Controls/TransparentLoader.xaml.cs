using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransparentLoader : AbsoluteLayout
    {
        /// <summary>
        /// The spinner is centred at its own size over a transparent background.
        /// </summary>
        public TransparentLoader()
        {
            InitializeComponent();
        }
    }
}
