/*
 * Extends Grid so its requested size, padding and margin can be given in relative units that
 * RelativeControlHelper or RelativeThickness turn into absolute values. Each bindable property's
 * changed callback converts the new value and writes it to the matching inherited member:
 * RelativeHeight to HeightRequest, RelativeWidth to WidthRequest, RelativePadding to Padding and
 * RelativeMargin to Margin. Callbacks run only when a value actually changes, so a grid left at
 * the defaults keeps the zero padding and margin set in its constructor and its inherited size
 * requests.
 */
using LorsaLio;
using Xamarin.Forms;

namespace LorsaLio.Controls
{
	public class CustomGrid : Grid
	{
		#region Fields

		/// <summary>
		/// The 0.0 default leaves HeightRequest untouched. Unlike CustomLabel, any later value,
		/// including zero or a negative one, goes straight to GetAbsoluteHeight with no range
		/// check.
		/// </summary>
		public static readonly BindableProperty RelativeHeightProperty =
			BindableProperty.Create(
				propertyName: "RelativeHeight",
				returnType: typeof(double),
				declaringType: typeof(CustomGrid),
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
				declaringType: typeof(CustomGrid),
				defaultValue: 0.0,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnRelativeWidthPropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		public static readonly BindableProperty RelativePaddingProperty =
			BindableProperty.Create(
				propertyName: "RelativePadding",
				returnType: typeof(RelativeThickness),
				declaringType: typeof(CustomGrid),
				defaultValue: new RelativeThickness(0),
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnRelativePaddingPropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);
			
		public static readonly BindableProperty RelativeMarginProperty =
			BindableProperty.Create(
				propertyName: "RelativeMargin",
				returnType: typeof(RelativeThickness),
				declaringType: typeof(CustomGrid),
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
		public RelativeThickness RelativePadding
		{
			get { return (RelativeThickness)GetValue(RelativePaddingProperty); }
			set { SetValue(RelativePaddingProperty, value); }
		}

		[TypeConverter(typeof(RelativeThicknessTypeConverter))]
		public RelativeThickness RelativeMargin
		{
			get { return (RelativeThickness)GetValue(RelativeMarginProperty); }
			set { SetValue(RelativeMarginProperty, value); }
		}

		#endregion

		/// <summary>
		/// Sets Padding and Margin to zero explicitly so the grid starts with no spacing;
		/// RelativePadding and RelativeMargin override these only once they are changed from their
		/// defaults.
		/// </summary>
		public CustomGrid() : base()
		{
			this.Padding = new Thickness(0);
			this.Margin = new Thickness(0);
		}

		#region Methods

		private static void OnRelativeHeightPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomGrid control = (CustomGrid)bindable;
			// HeightRequest receives the converted height; setting RelativeHeight back to 0.0 from
			// another value passes 0.0 to the helper rather than clearing the request.
			control.HeightRequest = RelativeControlHelper.GetAbsoluteHeight((double)newValue);
		}

		private static void OnRelativeWidthPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomGrid control = (CustomGrid)bindable;
			control.WidthRequest = RelativeControlHelper.GetAbsoluteWidth((double)newValue);
		}

		private static void OnRelativePaddingPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomGrid control = (CustomGrid)bindable;
			// Thickness is a value type, so Padding receives a copy read at this moment; whatever
			// the same RelativeThickness instance reports later is not seen until a different
			// value is assigned.
			control.Padding = ((RelativeThickness)newValue).Thickness;
		}

		private static void OnRelativeMarginPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomGrid control = (CustomGrid)bindable;
			control.Margin = ((RelativeThickness)newValue).Thickness;
		}

		#endregion
	}
}
