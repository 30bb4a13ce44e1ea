using System;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarain.Form.ComplexViews
{
	/// <summary>
	/// The corners of a popover bubble whose arrow leaves its bottom edge at the horizontal
	/// alignment of ArrowAlignSource (Start, Center or End; Fill counts as Center). The bottom
	/// corner on the arrow's side stays square so the arrow meets a straight edge.
	/// </summary>
	[AcceptEmptyServiceProvider]
	public class PopoverCornerRadiusExtension : IMarkupExtension<CornerRadius>
	{
		public View ArrowAlignSource { get; set; }

		public double CornerRadius { get; set; }

		public CornerRadius ProvideValue(IServiceProvider serviceProvider)
		{
			var alignment = ArrowAlignSource?.HorizontalOptions.Alignment ?? LayoutAlignment.Center;
			return new CornerRadius(CornerRadius, CornerRadius,
				alignment == LayoutAlignment.Start ? 0 : CornerRadius,
				alignment == LayoutAlignment.End ? 0 : CornerRadius);
		}

		object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
	}

	/// <summary>
	/// The clip of a popover bubble: the bounds of ArrowAlignSource less ArrowHeight at the
	/// bottom, where the arrow sits. It is a binding, so it follows the source's size.
	/// </summary>
	[AcceptEmptyServiceProvider]
	public class PopoverClipRectExtension : IMarkupExtension<BindingBase>, IMultiValueConverter
	{
		public View ArrowAlignSource { get; set; }

		public double ArrowHeight { get; set; } = 8;

		public BindingBase ProvideValue(IServiceProvider serviceProvider)
		{
			return new MultiBinding
			{
				Bindings =
				{
					new Binding(nameof(View.Width), source: ArrowAlignSource),
					new Binding(nameof(View.Height), source: ArrowAlignSource)
				},
				Converter = this
			};
		}

		object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var width = values[0] is double w ? Math.Max(0, w) : 0;
			var height = values[1] is double h ? Math.Max(0, h - ArrowHeight) : 0;
			return new Rect(0, 0, width, height);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
