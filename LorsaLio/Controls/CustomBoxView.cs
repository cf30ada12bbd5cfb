using Xamarin.Forms;

namespace LorsaLio.Controls
{
    public class CustomBoxView : BoxView
    {
		public static readonly BindableProperty RelativeHeightProperty =
			BindableProperty.Create(propertyName: nameof(RelativeHeight),
				returnType: typeof(double),
				declaringType: typeof(CustomBoxView),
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
				declaringType: typeof(CustomBoxView),
				defaultValue: 0.5,
				propertyChanged: OnRelativeWidthPropertyChanged);

		public double RelativeWidth
		{
			get { return (double)GetValue(RelativeWidthProperty); }
			set { SetValue(RelativeWidthProperty, value); }
		}

		public static readonly BindableProperty HeightRelativeWidthProperty =
			BindableProperty.Create(propertyName: nameof(HeightRelativeWidth),
				returnType: typeof(double),
				declaringType: typeof(CustomBoxView),
				defaultValue: 0.5,
				propertyChanged: OnHeightRelativeWidthPropertyChanged);

		public double HeightRelativeWidth
		{
			get { return (double)GetValue(HeightRelativeWidthProperty); }
			set { SetValue(HeightRelativeWidthProperty, value); }
		}

		public static readonly BindableProperty RelativeMarginProperty =
			BindableProperty.Create(propertyName: nameof(RelativeMargin),
				returnType: typeof(RelativeThickness),
				declaringType: typeof(CustomBoxView),
				defaultValue: new RelativeThickness(0),
				propertyChanged: OnRelativeMarginPropertyChanged);

		/// <summary>
		/// RelativeThicknessTypeConverter turns a markup string into a RelativeThickness before
		/// this setter receives it.
		/// </summary>
		[TypeConverter(typeof(RelativeThicknessTypeConverter))]
		public RelativeThickness RelativeMargin
		{
			get { return (RelativeThickness)GetValue(RelativeMarginProperty); }
			set { SetValue(RelativeMarginProperty, value); }
		}

		/// <summary>
		/// There is no sign check here, so zero or a negative number is handed to the helper as it
		/// is.
		/// </summary>
		private static void OnRelativeHeightPropertyChanged(BindableObject bindable, object value, object newValue)
        {
			((CustomBoxView)bindable).HeightRequest = RelativeControlHelper.GetAbsoluteHeight((double)newValue);
		}

		private static void OnRelativeWidthPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			((CustomBoxView)bindable).WidthRequest = RelativeControlHelper.GetAbsoluteWidth((double)newValue);
		}

		/// <summary>
		/// Width is computed with the height conversion, not the width one, so setting this and
		/// RelativeHeight to the same number, e.g. 0.3, gives equal HeightRequest and WidthRequest.
		/// RelativeWidth writes the same WidthRequest, so whichever of the two changed last decides
		/// the width.
		/// </summary>
		private static void OnHeightRelativeWidthPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			((CustomBoxView)bindable).WidthRequest = RelativeControlHelper.GetAbsoluteHeight((double)newValue);
		}

		/// <summary>
		/// Only the Thickness part of the new RelativeThickness reaches Margin, and it replaces any
		/// Margin set before.
		/// </summary>
		private static void OnRelativeMarginPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			((CustomBoxView)bindable).Margin = ((RelativeThickness)newValue).Thickness;
		}
	}
}
