/*
 * Extends Picker with relative font size and margin properties, converted through
 * RelativeControlHelper and RelativeThickness into FontSize and Margin when they change, and
 * configures the iOS picker to commit its selection only when the user finishes choosing.
 */
using LorsaLio;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace LorsaLio.Controls
{
	public class CustomPicker : Xamarin.Forms.Picker
	{
		public CustomPicker()
		{
			// On iOS, UpdateMode.WhenFinished makes the selection change only once the user
			// confirms the choice instead of on every scroll through the wheel; on other platforms
			// this platform-specific setting has no effect.
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(On<iOS>(), UpdateMode.WhenFinished);
		}

		#region Fields / Properties

		/// <summary>
		/// CustomFontSize and StandardizedFontSize both write FontSize, so the one changed last
		/// decides the size; the empty default never runs the callback on its own.
		/// </summary>
		public static readonly BindableProperty CustomFontSizeProperty =
			BindableProperty.Create(
				propertyName: "CustomFontSize",
				returnType: typeof(string),
				declaringType: typeof(CustomPicker),
				defaultValue: string.Empty,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnCustomFontSizePropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		/// <summary>
		/// The 8.0 default does not trigger the callback, so FontSize stays at the Picker's own
		/// value until a different size is assigned.
		/// </summary>
		public static readonly BindableProperty StandardizedFontSizeProperty =
			BindableProperty.Create(
				propertyName: "StandardizedFontSize",
				returnType: typeof(double),
				declaringType: typeof(CustomPicker),
				defaultValue: 8.0,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnStandardizedFontSizePropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		/// <summary>
		/// Because the default never fires the callback, Margin keeps its inherited value until a
		/// different RelativeThickness is set.
		/// </summary>
		public static readonly BindableProperty RelativeMarginProperty =
			BindableProperty.Create(
				propertyName: "RelativeMargin",
				returnType: typeof(RelativeThickness),
				declaringType: typeof(CustomPicker),
				defaultValue: new RelativeThickness(0),
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnRelativeMarginPropertyChanged,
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

		#endregion
		#region Methods

		private static void OnCustomFontSizePropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomPicker picker = (CustomPicker)bindable;
			picker.FontSize = RelativeControlHelper.GetValueForCustomFontSize((string)newValue);
		}

		private static void OnStandardizedFontSizePropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomPicker picker = (CustomPicker)bindable;
			picker.FontSize = RelativeControlHelper.GetAbsoluteFontSize((double)newValue);
		}

		private static void OnRelativeMarginPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomPicker control = (CustomPicker)bindable;
			// Margin receives a copy of the Thickness read at this moment, so a later change
			// reported by the same instance is not applied until a different value is assigned.
			control.Margin = ((RelativeThickness)newValue).Thickness;
		}

		#endregion
	}
}
