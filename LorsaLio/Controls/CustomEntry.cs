/*
 * Extends the text entry with bindable properties that set its font size and margin through
 * RelativeControlHelper and RelativeThickness instead of absolute values. Each property's changed
 * callback converts the new value and writes it to the inherited FontSize or Margin, so those
 * inherited members hold the last converted result. CustomFontSize and StandardizedFontSize both
 * write FontSize, so whichever was changed most recently decides the size. ShowLine has no
 * callback and only stores a flag for other code to read.
 */
using Xamarin.Forms;

namespace LorsaLio.Controls
{
	public class CustomEntry : Entry
	{
		#region Fields / Properties
		/// <summary>
		/// Defaults to the empty string. As with every property here, the changed callback runs
		/// only when a value different from the current one is set, so the default alone never
		/// touches FontSize.
		/// </summary>
		public static readonly BindableProperty CustomFontSizeProperty =
			BindableProperty.Create(
				propertyName: "CustomFontSize",
				returnType: typeof(string),
				declaringType: typeof(CustomEntry),
				defaultValue: string.Empty,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnCustomFontSizePropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		public static readonly BindableProperty StandardizedFontSizeProperty =
			BindableProperty.Create(
				propertyName: "StandardizedFontSize",
				returnType: typeof(double),
				declaringType: typeof(CustomEntry),
				defaultValue: 8.0,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnStandardizedFontSizePropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		/// <summary>
		/// Because the default never fires the callback, Margin keeps its inherited value until a
		/// different RelativeThickness is assigned.
		/// </summary>
		public static readonly BindableProperty RelativeMarginProperty =
			BindableProperty.Create(
				propertyName: "RelativeMargin",
				returnType: typeof(RelativeThickness),
				declaringType: typeof(CustomEntry),
				defaultValue: new RelativeThickness(0),
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnRelativeMarginPropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		/// <summary>
		/// Only stored: no callback is attached, so setting it changes nothing in this class.
		/// </summary>
		public static readonly BindableProperty ShowLineProperty =
			BindableProperty.Create(
				propertyName: "ShowLine",
				returnType: typeof(bool),
				declaringType: typeof(CustomEntry),
				defaultValue: false,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: null,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		public string CustomFontSize
		{
			get { return (string)GetValue(CustomFontSizeProperty); }
			set { SetValue(CustomFontSizeProperty, value); }
		}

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

		public bool ShowLine
		{
			get { return (bool)GetValue(ShowLineProperty); }
			set { SetValue(ShowLineProperty, value); }
		}

		#endregion
		#region Methods

		private static void OnCustomFontSizePropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomEntry entry = (CustomEntry)bindable;
			// The string is passed to GetValueForCustomFontSize unchanged, and the result replaces
			// any size that StandardizedFontSize wrote earlier.
			entry.FontSize = RelativeControlHelper.GetValueForCustomFontSize((string)newValue);
		}

		private static void OnStandardizedFontSizePropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomEntry entry = (CustomEntry)bindable;
			// Setting 8.0 while the value is still the default 8.0 is no change, so the conversion
			// only runs once some other value has been assigned.
			entry.FontSize = RelativeControlHelper.GetAbsoluteFontSize((double)newValue);
		}

		private static void OnRelativeMarginPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomEntry control = (CustomEntry)bindable;
			control.Margin = ((RelativeThickness)newValue).Thickness;
		}

		#endregion
	}
}
