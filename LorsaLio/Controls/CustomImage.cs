/*
 * Extends Image with relative height, width and margin, converted through RelativeControlHelper
 * and RelativeThickness into HeightRequest, WidthRequest and Margin whenever they change. It is
 * also the base of CustomImageButton, which inherits these properties.
 */
using Xamarin.Forms;

namespace LorsaLio.Controls
{
	public class CustomImage : Image
	{
		#region Fields / Properties

		/// <summary>
		/// The 0.5 default does not trigger the callback, so an image whose RelativeHeight is never
		/// set keeps its inherited HeightRequest; setting 0.4 and then 0.5 does convert 0.5.
		/// </summary>
		public static readonly BindableProperty RelativeHeightProperty =
			BindableProperty.Create(
				propertyName: "RelativeHeight",
				returnType: typeof(double),
				declaringType: typeof(CustomImage),
				defaultValue: 0.5,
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
				declaringType: typeof(CustomImage),
				defaultValue: 0.5,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnRelativeWidthPropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		public static readonly BindableProperty RelativeMarginProperty =
			BindableProperty.Create(
				propertyName: "RelativeMargin",
				returnType: typeof(RelativeThickness),
				declaringType: typeof(CustomImage),
				defaultValue: new RelativeThickness(0),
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
			CustomImage image = (CustomImage)bindable;
			// No range check: zero or a negative value is passed to GetAbsoluteHeight as is,
			// unlike CustomLabel, which ignores values of zero or below.
			image.HeightRequest = RelativeControlHelper.GetAbsoluteHeight((double)newValue);
		}

		private static void OnRelativeWidthPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomImage image = (CustomImage)bindable;
			image.WidthRequest = RelativeControlHelper.GetAbsoluteWidth((double)newValue);
		}

		private static void OnRelativeMarginPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomImage control = (CustomImage)bindable;
			// Margin gets a copy of the Thickness computed at this moment.
			control.Margin = ((RelativeThickness)newValue).Thickness;
		}

		#endregion
	}
}
