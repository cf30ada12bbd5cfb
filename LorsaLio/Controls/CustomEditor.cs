using Xamarin.Forms;

namespace LorsaLio.Controls
{
    public class CustomEditor : Editor
    {
        /// <summary>
        /// Invalidating the measure on each text change makes the parent layout measure the editor
        /// again for its new content instead of keeping the size measured for the earlier text.
        /// </summary>
        public CustomEditor()
        {
            this.TextChanged += (sender, e) => InvalidateMeasure();
        }

		public static readonly BindableProperty RelativeHeightProperty =
			BindableProperty.Create(propertyName: nameof(RelativeHeight),
				returnType: typeof(double),
				declaringType: typeof(CustomEditor),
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
                declaringType: typeof(CustomEditor), 
                defaultValue: 0.5,
                propertyChanged: OnRelativeWidthPropertyChanged);

        public double RelativeWidth
		{
            get { return (double)GetValue(RelativeWidthProperty); }
            set { SetValue(RelativeWidthProperty, value); }
		}

		public static readonly BindableProperty CustomFontSizeProperty =
			BindableProperty.Create(propertyName: nameof(CustomFontSize),
				returnType: typeof(string),
				declaringType: typeof(CustomEditor),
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
				declaringType: typeof(CustomEditor),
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
				declaringType: typeof(CustomEditor),
				defaultValue: new RelativeThickness(0),
				propertyChanged: OnRelativeMarginPropertyChanged);

		[TypeConverter(typeof(RelativeThicknessTypeConverter))]
		public RelativeThickness RelativeMargin
		{
			get { return (RelativeThickness)GetValue(RelativeMarginProperty); }
			set { SetValue(RelativeMarginProperty, value); }
		}

		/// <summary>
		/// This property is registered without a propertyChanged callback, so changing it only
		/// stores the value and raises the usual property-change notification.
		/// </summary>
		public static readonly BindableProperty ShowLineProperty =
			BindableProperty.Create(propertyName: nameof(ShowLine),
				returnType: typeof(bool),
				declaringType: typeof(CustomEditor),
				defaultValue: false);

		public bool ShowLine
        {
			get { return (bool)GetValue(ShowLineProperty); }
			set { SetValue(ShowLineProperty, value); }
		}

		/// <summary>
		/// A value of 0 or below is ignored and leaves the current HeightRequest, so 0.25 followed
		/// by -1 keeps the height derived from 0.25.
		/// </summary>
		private static void OnRelativeHeightPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			var CustomEditor = (CustomEditor)bindable;
			var newDoubleValue = (double)newValue;
            if (newDoubleValue > 0)
            {
                CustomEditor.HeightRequest = RelativeControlHelper.GetAbsoluteHeight(newDoubleValue);
            }
		}

		/// <summary>
		/// This is positive-only like height, and the converted width replaces WidthRequest.
		/// </summary>
		private static void OnRelativeWidthPropertyChanged(BindableObject bindable, object value, object newValue)
		{
            var CustomEditor = (CustomEditor)bindable;
            var newDoubleValue = (double)newValue;
            if(newDoubleValue > 0)
            {
				CustomEditor.WidthRequest = RelativeControlHelper.GetAbsoluteWidth(newDoubleValue);
			}
		}

		/// <summary>
		/// Whatever GetValueForCustomFontSize returns for the string replaces FontSize, overriding
		/// StandardizedFontSize if that was applied before.
		/// </summary>
		private static void OnCustomFontSizePropertyChanged(BindableObject bindable, object value, object newValue)
		{
			((CustomEditor)bindable).FontSize = RelativeControlHelper.GetValueForCustomFontSize((string)newValue);
		}

		/// <summary>
		/// The number is converted with no sign check, and a later change to either font property
		/// replaces this FontSize.
		/// </summary>
		private static void OnStandardizedFontSizePropertyChanged(BindableObject bindable, object value, object newValue)
		{
			var CustomEditor = (CustomEditor)bindable;
			CustomEditor.FontSize = RelativeControlHelper.GetAbsoluteFontSize((double)newValue);
		}

		/// <summary>
		/// Only the Thickness part of the RelativeThickness reaches Margin.
		/// </summary>
		private static void OnRelativeMarginPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			((CustomEditor)bindable).Margin = ((RelativeThickness)newValue).Thickness;
		}
	}
}
