/*
 * A bottom-sheet style panel: a base view fills the layout, and a panel over it (the handler above
 * the popover content) is resized between a collapsed height, MinHeight times the layout height,
 * and the full layout height. Templates are attached when their bindable properties change, taking
 * a binding context from the layout or the panel. Drags resize the panel live, at most one step
 * per 30 ms, and a fast enough release snaps it open or collapsed. Tapping the handler toggles
 * between the two, sharing the compress flag with the drag path.
 */
using System;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarain.Form.ComplexViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopoverView : ContentView
	{
		private bool isAndroid;
		/// <summary>
		/// True when the panel was last snapped open, so the next handler tap collapses it.
		/// </summary>
		private bool compress;
		/// <summary>
		/// TotalY at the last applied live resize; throttled deltas are measured from here.
		/// </summary>
		private double lastYdisplacement;
		private double delta;
		private DateTime time;
		/// <summary>
		/// TotalY at the last pan event that moved, so deltaPerUnit holds only the latest movement,
		/// used to detect a flick on release.
		/// </summary>
		private double lastYdisplacementPerUnit;
		private double deltaPerUnit;

		/// <summary>
		/// Latest-movement size beyond which a release snaps the panel.
		/// </summary>
		private const int minStrength = 10;
		/// <summary>
		/// Minimum milliseconds between live resizes during a drag.
		/// </summary>
		private const int frameRate = 30;
		private uint animationRate;

		public double MinHeight
        {
			get => (double)GetValue(MinHeightProperty);
			set => SetValue(MinHeightProperty, value);
		}

		public ViewCell PopoverTemplate
		{
			get => (ViewCell)GetValue(PopoverTemplateProperty);
			set => SetValue(PopoverTemplateProperty, value);
		}

		public ViewCell BaseTemplate
		{
			get => (ViewCell)GetValue(BaseTemplateProperty);
			set => SetValue(BaseTemplateProperty, value);
		}

		public ViewCell HandlerTemplate
		{
			get => (ViewCell)GetValue(HandlerTemplateProperty);
			set => SetValue(HandlerTemplateProperty, value);
		}

		public Color PopoverBg
		{
			get => (Color)GetValue(PopoverBgProperty);
			set => SetValue(PopoverBgProperty, value);
		}

		public bool ClipBaseView
		{
			get => (bool)GetValue(ClipBaseViewProperty);
			set => SetValue(ClipBaseViewProperty, value);
		}

		public PopoverView()
		{
			InitializeComponent();
			isAndroid = Device.RuntimePlatform == Xamarin.Forms.Device.Android;
			// Duration in milliseconds of each live drag step.
			animationRate = isAndroid ? (uint)64 : 32;
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == BaseTemplateProperty.PropertyName)
			{
				if (BaseTemplate != null)
				{
					BaseTemplate.BindingContext = parent.BindingContext;
					// Proportional bounds; with ClipBaseView and MinHeight 0.4 the base view
					// covers the top 0.6 of the layout, above the collapsed panel.
					AbsoluteLayout.SetLayoutBounds(BaseTemplate.View, new Rectangle(0, 0, 1, ClipBaseView ? (1 - MinHeight) : 1));
					AbsoluteLayout.SetLayoutFlags(BaseTemplate.View, AbsoluteLayoutFlags.All);
					parent.Children.Add(BaseTemplate.View);
					// The base view was just added last, so it would cover the panel; raising the
					// panel puts it back on top.
					parent.RaiseChild(child);
				}
			}
			else if (propertyName == PopoverTemplateProperty.PropertyName)
			{
				if (PopoverTemplate != null)
				{
					PopoverTemplate.BindingContext = child.BindingContext;
					// Rebuilt on each change so the handler, if already set, stays above the new
					// popover view.
					child.Content = BuildViewWithHandlere();
					parent.RaiseChild(child);
				}
			}
			else if (propertyName == HandlerTemplateProperty.PropertyName)
			{
				if (HandlerTemplate != null)
				{
					HandlerTemplate.BindingContext = child.BindingContext;
					TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
					tapGestureRecognizer.Tapped += (s, e) =>
					{
						// Fades the handler from transparent to opaque as tap feedback.
						HandlerTemplate.View.Animate("backgroundColor", new Animation(x => HandlerTemplate.View.Opacity = x, 0, 1, Easing.CubicOut), 16, 128);
						if (compress)
						{
							// With MinHeight 0.4 and a layout 800 high this collapses to 320.
							AnimatePanel(parent.Height * MinHeight, 256);
						}
						else
						{
							AnimatePanel(parent.Height, 256);
						}
						compress = !compress;
					};
					HandlerTemplate.View.GestureRecognizers.Add(tapGestureRecognizer);
				}
			}
		}

		private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
		{
			switch (e.StatusType)
			{
				case GestureStatus.Started:
					lastYdisplacement = e.TotalY;
					lastYdisplacementPerUnit = e.TotalY;
					time = DateTime.UtcNow;
					break;
				case GestureStatus.Running:
					// Sign inverted so dragging up gives a positive value.
					deltaPerUnit = -(e.TotalY - lastYdisplacementPerUnit);
					if (deltaPerUnit != 0d)
					{
						lastYdisplacementPerUnit = e.TotalY;
					}

					// Skips resizes until more than 30 ms have passed, while deltaPerUnit still
					// updates on every event.
					if ((DateTime.UtcNow - time).TotalMilliseconds > frameRate)
					{
						delta = -(e.TotalY - lastYdisplacement);
						if (delta != 0d)
						{
							// E.g. panel 400 and delta 12.3 give 413, then clamped to between 320
							// and 800 for MinHeight 0.4 and layout height 800.
							var value = child.Height + Math.Ceiling(delta);
							AnimatePanel(Math.Max(Math.Min(parent.Height, value), parent.Height * MinHeight), animationRate);
							lastYdisplacement = e.TotalY;
							time = DateTime.UtcNow;
						}
					}
					break;
				default:
					// On completion or cancel, a quick upward flick opens fully, a quick downward
					// one collapses, and a slower release keeps the dragged height.
					if (deltaPerUnit > minStrength)
					{
						AnimatePanel(parent.Height, 256);
						compress = true;
					}
					else
					{
						if (deltaPerUnit < -minStrength)
						{
							AnimatePanel(parent.Height * MinHeight, 256);
							compress = false;
						}
					}
					break;
			}
		}

		private void AnimatePanel(double value, uint duration = 256)
		{
			// Starts from the current height and reuses one animation name, so a new call takes
			// over from one still running.
			child.Animate("move", new Animation(x =>
			{
				child.HeightRequest = x;
			}, child.Height, value, Easing.CubicOut), 16, duration);
		}

		private StackLayout BuildViewWithHandlere()
		{
			var stackLayout = new StackLayout { BackgroundColor = PopoverBg };
			if (HandlerTemplate?.View != null)
			{
				stackLayout.Children.Add(HandlerTemplate.View);
			}
			if (PopoverTemplate?.View != null)
			{
				stackLayout.Children.Add(PopoverTemplate.View);
			}
			return stackLayout;
		}

		private void ParentSizeChangedHandler(object sender, EventArgs e)
		{
			// Waits until MinHeight, clamped to 0..1, is above zero, then sets the collapsed
			// height once and unsubscribes so later size changes keep the user's height.
			if (Math.Max(0, Math.Min(1, MinHeight)) > 0)
			{
				child.HeightRequest = parent.Height * MinHeight;
				parent.SizeChanged -= ParentSizeChangedHandler;
			}
		}

		/// <summary>
		/// Fraction of the layout height used as the collapsed panel height.
		/// </summary>
		public static readonly BindableProperty MinHeightProperty =
			BindableProperty.Create(nameof(MinHeight), typeof(double), typeof(PopoverView), 0.4, BindingMode.TwoWay);

		public static readonly BindableProperty PopoverTemplateProperty =
			BindableProperty.Create(nameof(PopoverTemplate), typeof(ViewCell), typeof(PopoverView), null, BindingMode.TwoWay);

		public static readonly BindableProperty BaseTemplateProperty =
			BindableProperty.Create(nameof(BaseTemplate), typeof(ViewCell), typeof(PopoverView), null, BindingMode.TwoWay);

		public static readonly BindableProperty HandlerTemplateProperty =
			BindableProperty.Create(nameof(HandlerTemplate), typeof(ViewCell), typeof(PopoverView), null, BindingMode.TwoWay);

		public static readonly BindableProperty PopoverBgProperty =
			BindableProperty.Create(nameof(PopoverBg), typeof(Color), typeof(PopoverView), Color.Default, BindingMode.TwoWay);

		public static readonly BindableProperty ClipBaseViewProperty =
			BindableProperty.Create(nameof(ClipBaseView), typeof(bool), typeof(PopoverView), false, BindingMode.TwoWay);
	}
}
