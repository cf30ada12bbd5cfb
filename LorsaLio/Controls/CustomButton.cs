using Xamarin.Forms;

namespace LorsaLio.Controls
{
    public class CustomButton : Button
    {
		public static readonly BindableProperty RelativeHeightProperty =
			BindableProperty.Create(propertyName: nameof(RelativeHeight),
				returnType: typeof(double),
				declaringType: typeof(CustomButton),
				defaultValue: 0.5,
				propertyChanged: OnRelativeHeightPropertyChanged);

		public double RelativeHeight
		{
			get { return (double)GetValue(RelativeHeightProperty); }
			set { SetValue(RelativeHeightProperty, value); }
		}

		public static readonly BindableProperty RelativeWidthProperty =
			BindableProperty.Create(propertyName: nameof(RelativeWidth),
				returnType: typeof(double),
				declaringType: typeof(CustomButton),
				defaultValue: 0.5,
				propertyChanged: OnRelativeWidthPropertyChanged);

		public double RelativeWidth
		{
			get { return (double)GetValue(RelativeWidthProperty); }
			set { SetValue(RelativeWidthProperty, value); }
		}

		public static readonly BindableProperty StandardizedFontSizeProperty =
			BindableProperty.Create(propertyName: nameof(StandardizedFontSize),
				returnType: typeof(double),
				declaringType: typeof(CustomButton),
				defaultValue: 8.0,
				propertyChanged: OnStandardizedFontSizePropertyChanged);

		public double StandardizedFontSize
		{
			get { return (double)GetValue(StandardizedFontSizeProperty); }
			set { SetValue(StandardizedFontSizeProperty, value); }
		}

		/// <summary>
		/// The default of 0.0 fails the positive-only check below, so the Button's existing
		/// CornerRadius holds until a positive value is set.
		/// </summary>
		public static readonly BindableProperty RelativeCornerRadiusProperty =
			BindableProperty.Create(propertyName: nameof(RelativeCornerRadius),
				returnType: typeof(double),
				declaringType: typeof(CustomButton),
				defaultValue: 0.0,
				propertyChanged: OnRelativeCornerRadiusPropertyChanged);

		public double RelativeCornerRadius
		{
			get { return (double)GetValue(RelativeCornerRadiusProperty); }
			set { SetValue(RelativeCornerRadiusProperty, value); }
		}

		public static readonly BindableProperty CustomFontSizeProperty =
			BindableProperty.Create(propertyName: nameof(CustomFontSize),
				returnType: typeof(string),
				declaringType: typeof(CustomButton),
				defaultValue: string.Empty,
				propertyChanged: OnCustomFontSizePropertyChanged);

		public string CustomFontSize
		{
			get { return (string)GetValue(CustomFontSizeProperty); }
			set { SetValue(CustomFontSizeProperty, value); }
		}

		public static readonly BindableProperty RelativeMarginProperty =
			BindableProperty.Create(propertyName: nameof(RelativeMargin),
				returnType: typeof(RelativeThickness),
				declaringType: typeof(CustomButton),
				defaultValue: new RelativeThickness(0),
				propertyChanged: OnRelativeMarginPropertyChanged);

		[TypeConverter(typeof(RelativeThicknessTypeConverter))]
		public RelativeThickness RelativeMargin
		{
			get { return (RelativeThickness)GetValue(RelativeMarginProperty); }
			set { SetValue(RelativeMarginProperty, value); }
		}

		/// <summary>
		/// Only positive values are converted: 0 or a negative number leaves the previous
		/// HeightRequest in place rather than resetting it, so 0.2 followed by 0 keeps the height
		/// derived from 0.2.
		/// </summary>
		private static void OnRelativeHeightPropertyChanged(BindableObject bindable, object value, object newValue)
        {
			var CustomButton = (CustomButton)bindable;
            var newDoubleValue = (double)newValue;
            if (newDoubleValue > 0)
            {
                CustomButton.HeightRequest = RelativeControlHelper.GetAbsoluteHeight(newDoubleValue);
            }
        }

		/// <summary>
		/// This follows the same positive-only rule as height, so a non-positive width keeps the
		/// last WidthRequest.
		/// </summary>
		private static void OnRelativeWidthPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			var CustomButton = (CustomButton)bindable;
            var newDoubleValue = (double)newValue;
			if (newDoubleValue > 0)
			{
				CustomButton.WidthRequest = RelativeControlHelper.GetAbsoluteWidth(newDoubleValue);
			}
		}

		/// <summary>
		/// There is no sign check here: every new number, including 0, goes to GetAbsoluteFontSize
		/// and overwrites FontSize, even a size that CustomFontSize set earlier.
		/// </summary>
		private static void OnStandardizedFontSizePropertyChanged(BindableObject bindable, object value, object newValue)
		{
			var CustomButton = (CustomButton)bindable;
			CustomButton.FontSize = RelativeControlHelper.GetAbsoluteFontSize((double)newValue);
		}

		/// <summary>
		/// A value of 0 or below is skipped and the old radius stays, and a positive value is
		/// converted by GetAbsoluteCornerRadius into the Button's CornerRadius.
		/// </summary>
		private static void OnRelativeCornerRadiusPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			var CustomButton = (CustomButton)bindable;
            var newDoubleValue = (double)newValue;
            if (newDoubleValue > 0)
			{
				CustomButton.CornerRadius = RelativeControlHelper.GetAbsoluteCornerRadius(newDoubleValue);
			}
		}

		/// <summary>
		/// The string is handed unchanged to GetValueForCustomFontSize, and its result replaces
		/// FontSize, overriding StandardizedFontSize if that was applied before.
		/// </summary>
		private static void OnCustomFontSizePropertyChanged(BindableObject bindable, object value, object newValue)
		{
			var CustomButton = (CustomButton)bindable;
			CustomButton.FontSize = RelativeControlHelper.GetValueForCustomFontSize((string)newValue);
		}

		/// <summary>
		/// The Thickness of the new RelativeThickness replaces Margin as a whole.
		/// </summary>
		private static void OnRelativeMarginPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			((CustomButton)bindable).Margin = ((RelativeThickness)newValue).Thickness;
		}
	}
}
