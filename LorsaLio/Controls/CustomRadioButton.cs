/*
 * Extends the radio button with bindable properties given as screen fractions or as named or
 * standardized font sizes. Each property-changed callback turns the value into an absolute one
 * through RelativeControlHelper and writes it to HeightRequest, WidthRequest, FontSize or Margin.
 * Callbacks run only when a value actually changes, so the defaults set nothing on their own, and
 * the built-in values stay as they are until a relative property is assigned. CustomFontSize and
 * StandardizedFontSize both write FontSize, so whichever was set last decides it.
 */
using Xamarin.Forms;

namespace LorsaLio.Controls
{
    public class CustomRadioButton : RadioButton
    {
        #region RelativeProperties
        /// <summary>
        /// Fraction of the screen height; the default 0 is skipped by the callback, so
        /// HeightRequest is left alone until a positive value is set.
        /// </summary>
        public static readonly BindableProperty RelativeHeightProperty = BindableProperty.Create(
            propertyName: "RelativeHeight",
            returnType: typeof(double),
            declaringType: typeof(CustomRadioButton),
            defaultValue: 0.0,
            defaultBindingMode: BindingMode.TwoWay, 
            validateValue: null,
            propertyChanged: OnRelativeHeightPropertyChanged,
            propertyChanging: null);

        /// <summary>
        /// Fraction of the screen width, handled like RelativeHeight: 0.5 on a screen 360 wide
        /// requests a width of 180.
        /// </summary>
        public static readonly BindableProperty RelativeWidthProperty = BindableProperty.Create(
            propertyName: "RelativeWidth",
            returnType: typeof(double),
            declaringType: typeof(CustomRadioButton),
            defaultValue: 0.0,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: OnRelativeWidthPropertyChanged,
            propertyChanging: null);

        /// <summary>
        /// Name looked up in RelativeControlHelper.GetValueForCustomFontSize, such as "Fraction40"
        /// or "Medium"; a name it does not know yields a font size of 0.
        /// </summary>
        public static readonly BindableProperty CustomFontSizeProperty = BindableProperty.Create(
            propertyName: "CustomFontSize",
            returnType: typeof(string),
            declaringType: typeof(CustomRadioButton),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: OnCustomFontSizePropertyChanged,
            propertyChanging: null);

        /// <summary>
        /// Size on a scale where 40 gives the base size for the screen, so setting 8.0 gives one
        /// fifth of that; the default itself never fires the callback.
        /// </summary>
        public static readonly BindableProperty StandardizedFontSizeProperty = BindableProperty.Create(
            propertyName: "StandardizedFontSize",
            returnType: typeof(double),
            declaringType: typeof(CustomRadioButton),
            defaultValue: 8.0,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: OnStandardizedFontSizePropertyChanged,
            propertyChanging: null);

        /// <summary>
        /// Margin as screen fractions; in XAML the TypeConverter on RelativeMargin turns text like
        /// "0.05,0.02" into it.
        /// </summary>
        public static readonly BindableProperty RelativeMarginProperty = BindableProperty.Create(
            propertyName: "RelativeMargin",
            returnType: typeof(RelativeThickness),
            declaringType: typeof(CustomRadioButton),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: OnRelativeMarginPropertyChanged,
            propertyChanging: null);
        #endregion

        #region Properties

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

        #region PropertyChanged Functions
        /// <summary>
        /// The second parameter carries the old value and is not used. Zero or negative values are
        /// ignored, so setting the property back to 0 keeps the HeightRequest computed earlier.
        /// </summary>
        private static void OnRelativeHeightPropertyChanged(
            BindableObject bindable, object value, object newValue)
        {
            CustomRadioButton thisControl = (CustomRadioButton)bindable;
            double relativeheight = (double)newValue;

            double absoluteHeight;

            if (relativeheight > 0)
            {
                absoluteHeight = RelativeControlHelper.GetAbsoluteHeight(relativeheight);
                thisControl.HeightRequest = absoluteHeight;
            }
        }

        private static void OnRelativeWidthPropertyChanged(
            BindableObject bindable, object value, object newValue)
        {
            CustomRadioButton thisControl = (CustomRadioButton)bindable;
            double relativeWidth = (double)newValue;

            double absoluteWidth;

            if (relativeWidth > 0)
            {
                absoluteWidth = RelativeControlHelper.GetAbsoluteWidth(relativeWidth);
                thisControl.WidthRequest = absoluteWidth;
            }
        }

        private static void OnCustomFontSizePropertyChanged(
            BindableObject bindable, object value, object newValue)
        {
            CustomRadioButton thisControl = (CustomRadioButton)bindable;
            string fontstring = (string)newValue;

            // Overwrites any size set earlier through StandardizedFontSize.
            thisControl.FontSize = RelativeControlHelper.GetValueForCustomFontSize(fontstring);
        }

        private static void OnStandardizedFontSizePropertyChanged(
            BindableObject bindable, object value, object newValue)
        {
            CustomRadioButton thisControl = (CustomRadioButton)bindable;
            double fontDouble = (double)newValue;

            // Example: on a screen whose smaller side is 360, a value of 40 gives (4/3)*360/27 ≈
            // 17.8, and 20 gives ≈ 8.9.
            thisControl.FontSize = RelativeControlHelper.GetAbsoluteFontSize(fontDouble);
        }

        private static void OnRelativeMarginPropertyChanged(
            BindableObject bindable, object value, object newValue)
        {
            // A null margin, which is also what the converter returns for text it cannot parse,
            // leaves the current Margin unchanged.
            if (newValue == null)
            {
                return;
            }

            CustomRadioButton thisControl = (CustomRadioButton)bindable;
            RelativeThickness newThicknessObj = (RelativeThickness)newValue;
            thisControl.Margin = newThicknessObj.Thickness;
        }
        #endregion
    }
}
