using System;
using Xamarin.Forms;

namespace LorsaLio.Controls
{
    public class CustomDatePicker : DatePicker
    {
        /// <summary>
        /// XAML attributes and bindings are applied after the constructor runs, so any Date given
        /// there replaces this initial local-time value.
        /// </summary>
        public CustomDatePicker()
        {
            //If the date isn't set by code, sets it to DateTime.Now.
            Date = DateTime.Now;
        }

		public static readonly BindableProperty CustomFontSizeProperty =
			BindableProperty.Create(propertyName: nameof(CustomFontSize),
				returnType: typeof(string),
				declaringType: typeof(CustomDatePicker),
				defaultValue: string.Empty,
				propertyChanged: OnCustomFontSizePropertyChanged);

		public string CustomFontSize
		{
			get { return (string)GetValue(CustomFontSizeProperty); }
			set { SetValue(CustomFontSizeProperty, value); }
		}

		public static readonly BindableProperty StandardizedFontSizeProperty =
			BindableProperty.Create(propertyName: nameof(StandardizedFontSize),
				returnType: typeof(double),
				declaringType: typeof(CustomDatePicker),
				defaultValue: 8.0,
				propertyChanged: OnStandardizedFontSizePropertyChanged);

		public double StandardizedFontSize
		{
			get { return (double)GetValue(StandardizedFontSizeProperty); }
			set { SetValue(StandardizedFontSizeProperty, value); }
		}

		public static readonly BindableProperty RelativeMarginProperty =
			BindableProperty.Create(propertyName: nameof(RelativeMargin),
				returnType: typeof(RelativeThickness),
				declaringType: typeof(CustomDatePicker),
				defaultValue: new RelativeThickness(0),
				propertyChanged: OnRelativeMarginPropertyChanged);

		[TypeConverter(typeof(RelativeThicknessTypeConverter))]
		public RelativeThickness RelativeMargin
		{
			get { return (RelativeThickness)GetValue(RelativeMarginProperty); }
			set { SetValue(RelativeMarginProperty, value); }
		}

		/// <summary>
		/// The string goes straight to GetValueForCustomFontSize, and its result overwrites
		/// FontSize whatever StandardizedFontSize set before.
		/// </summary>
		private static void OnCustomFontSizePropertyChanged(BindableObject bindable, object value, object newValue)
		{
			((CustomDatePicker)bindable).FontSize = RelativeControlHelper.GetValueForCustomFontSize((string)newValue);
		}

		/// <summary>
		/// Every changed number is converted with no sign check and overwrites FontSize, including
		/// a size that came from CustomFontSize.
		/// </summary>
		private static void OnStandardizedFontSizePropertyChanged(BindableObject bindable, object value, object newValue)
		{
			var CustomDatePicker = (CustomDatePicker)bindable;
			CustomDatePicker.FontSize = RelativeControlHelper.GetAbsoluteFontSize((double)newValue);
		}

		/// <summary>
		/// The new RelativeThickness's Thickness replaces Margin as a whole.
		/// </summary>
		private static void OnRelativeMarginPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			((CustomDatePicker)bindable).Margin = ((RelativeThickness)newValue).Thickness;
		}
	}
}
