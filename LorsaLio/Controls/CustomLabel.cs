/*
 * Extends Label with relative size, font size and margin properties whose changed callbacks
 * convert the new value through RelativeControlHelper or RelativeThickness and write it to
 * HeightRequest, WidthRequest, FontSize or Margin. Like CustomListView but unlike CustomGrid and
 * CustomImage, it ignores relative sizes of zero or below, and it also ignores a null margin, so
 * those values leave the last applied request or margin in place. CustomFontSize and
 * StandardizedFontSize share FontSize, so the later change wins.
 */
using LorsaLio;
using Xamarin.Forms;

namespace LorsaLio.Controls
{
	public class CustomLabel : Label
	{
		#region Fields / Properties

		public static readonly BindableProperty RelativeHeightProperty =
			BindableProperty.Create(
				propertyName: "RelativeHeight",
				returnType: typeof(double),
				declaringType: typeof(CustomLabel),
				defaultValue: 0.0,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnRelativeHeightPropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		public static readonly BindableProperty RelativeWidthProperty =
			BindableProperty.Create(
				propertyName: "RelativeWidth",
				returnType: typeof(double),
				declaringType: typeof(CustomLabel),
				defaultValue: 0.0,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnRelativeWidthPropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		public static readonly BindableProperty CustomFontSizeProperty =
			BindableProperty.Create(
				propertyName: "CustomFontSize",
				returnType: typeof(string),
				declaringType: typeof(CustomLabel),
				defaultValue: string.Empty,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnCustomFontSizePropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		/// <summary>
		/// The 8.0 default does not fire the callback, so FontSize stays at the Label's own default
		/// until another value is set.
		/// </summary>
		public static readonly BindableProperty StandardizedFontSizeProperty =
			BindableProperty.Create(
				propertyName: "StandardizedFontSize",
				returnType: typeof(double),
				declaringType: typeof(CustomLabel),
				defaultValue: 8.0,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnStandardizedFontSizePropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		/// <summary>
		/// Defaults to null rather than a RelativeThickness, so the label's Margin is left alone
		/// until a real value is assigned.
		/// </summary>
		public static readonly BindableProperty RelativeMarginProperty =
			BindableProperty.Create(
				propertyName: "RelativeMargin",
				returnType: typeof(RelativeThickness),
				declaringType: typeof(CustomLabel),
				defaultValue: null,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnRelativeMarginPropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		public double RelativeHeight
		{
			get { return (double)GetValue(RelativeHeightProperty); }
			set { SetValue(RelativeHeightProperty, value); }
		}

		public double RelativeWidth
		{
			get { return (double)GetValue(RelativeWidthProperty); }
			set { SetValue(RelativeWidthProperty, value); }
		}

		public string CustomFontSize
		{
			get { return (string)GetValue(CustomFontSizeProperty); }
			set { SetValue(CustomFontSizeProperty, value); }
		}

		/// <summary>
		/// This should be used more than CustomFontSize in order to standardize the labels.
		/// </summary>
		/// <value>The size of the standardized font.</value>
		public double StandardizedFontSize
		{
			get { return (double)GetValue(StandardizedFontSizeProperty); }
			set { SetValue(StandardizedFontSizeProperty, value); }
		}

		[TypeConverter(typeof(RelativeThicknessTypeConverter))]
		public RelativeThickness RelativeMargin
		{
			get { return (RelativeThickness)GetValue(RelativeMarginProperty); }
			set { SetValue(RelativeMarginProperty, value); }
		}

		#endregion

		#region Methods

		private static void OnRelativeHeightPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomLabel label = (CustomLabel)bindable;
			double valueToConsider = (double)newValue;

			// Values of zero or below are skipped without resetting HeightRequest: setting 0.1 and
			// then 0 keeps the request computed for 0.1.
			if (valueToConsider > 0)
			{
				label.HeightRequest = RelativeControlHelper.GetAbsoluteHeight(valueToConsider);
			}
		}

		private static void OnRelativeWidthPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomLabel label = (CustomLabel)bindable;
			double valueToConsider = (double)newValue;

			// Same rule as for height: a width of zero or below leaves the previous WidthRequest
			// in place.
			if (valueToConsider > 0)
			{
				label.WidthRequest = RelativeControlHelper.GetAbsoluteWidth(valueToConsider);
			}
		}

		private static void OnCustomFontSizePropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomLabel label = (CustomLabel)bindable;
			// The string goes to GetValueForCustomFontSize unchanged, including the empty string
			// if the property is changed back to its default.
			label.FontSize = RelativeControlHelper.GetValueForCustomFontSize((string)newValue);
		}

		private static void OnStandardizedFontSizePropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomLabel label = (CustomLabel)bindable;
			// Overwrites any size CustomFontSize set earlier, and the reverse holds too.
			label.FontSize = RelativeControlHelper.GetAbsoluteFontSize((double)newValue);
		}

		private static void OnRelativeMarginPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			// Returns early on null, which covers changing the property back to its null default,
			// so the previous Margin is kept.
			if (newValue == null)
				return;
			
			CustomLabel control = (CustomLabel)bindable;
			control.Margin = ((RelativeThickness)newValue).Thickness;
		}

		#endregion
	}
}
