/*
 * A stack layout whose size, padding and margin can be given as fractions of the screen; each
 * property-changed callback converts the fraction through RelativeControlHelper and writes the
 * result to HeightRequest, WidthRequest, Padding or Margin. Declaring the defaults creates
 * RelativeThickness objects when the class is first used, which also runs RelativeControlHelper's
 * static setup, so the screen size service has to be registered by then. Unlike CustomRadioButton,
 * height and width are applied for any value, including 0.
 */
using Xamarin.Forms;

namespace LorsaLio.Controls
{
    public class CustomStackLayout : StackLayout
    {
        //Least Worst place to control this control
        public CustomStackLayout()
        {
            // Starts every instance with no padding or margin; the relative defaults below do not
            // fire their callbacks, so these zeros stay until a relative value is assigned.
            Padding = 0;
            Margin = 0;
        }
        #region RelativeProperties
        /// <summary>
        /// The default 0.5 is half the screen height, but a default never reaches the callback, so
        /// HeightRequest is set only when a value is assigned.
        /// </summary>
        public static readonly BindableProperty RelativeHeightProperty = BindableProperty.Create(
            propertyName: "RelativeHeight",
            returnType: typeof(double),
            declaringType: typeof(CustomStackLayout),
            defaultValue: 0.5,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: OnRelativeHeightPropertyChanged,
            propertyChanging: null);

        public static readonly BindableProperty RelativeWidthProperty = BindableProperty.Create(
            propertyName: "RelativeWidth",
            returnType: typeof(double),
            declaringType: typeof(CustomStackLayout),
            defaultValue: 0.5,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: OnRelativeWidthPropertyChanged,
            propertyChanging: null);
      
        /// <summary>
        /// The default instance is built once and shared by all layouts; its Thickness has no
        /// setter.
        /// </summary>
        public static readonly BindableProperty RelativePaddingProperty = BindableProperty.Create(
            propertyName: "RelativePadding",
            returnType: typeof(RelativeThickness),
            declaringType: typeof(CustomStackLayout),
            defaultValue: new RelativeThickness(0),
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: OnRelativePaddingPropertyChanged,
            propertyChanging: null);

         public static readonly BindableProperty RelativeMarginProperty = BindableProperty.Create(
            propertyName: "RelativeMargin",
            returnType: typeof(RelativeThickness),
            declaringType: typeof(CustomStackLayout),
            defaultValue: new RelativeThickness(0),
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: OnRelativeMarginPropertyChanged,
            propertyChanging: null);

        #endregion
        #region Properties
        public double RelativeHeight
        {
            get => (double)GetValue(RelativeHeightProperty);

            set => SetValue(RelativeHeightProperty, value);
        }

        public double RelativeWidth
        {
            get => (double)GetValue(RelativeWidthProperty);

            set => SetValue(RelativeWidthProperty, value);
        }

        [TypeConverter(typeof(RelativeThicknessTypeConverter))]
        public RelativeThickness RelativePadding
        {
            get => (RelativeThickness)GetValue(RelativePaddingProperty);

            set => SetValue(RelativePaddingProperty, value);
        }

        [TypeConverter(typeof(RelativeThicknessTypeConverter))]
        public RelativeThickness RelativeMargin
        {
            get => (RelativeThickness)GetValue(RelativeMarginProperty);

            set => SetValue(RelativeMarginProperty, value);
        }
        #endregion
        #region PropertyChanged Functions
        /// <summary>
        /// No check for positive values: 0 requests zero height, and 0.25 on a screen 640 high
        /// requests 160.
        /// </summary>
        private static void OnRelativeHeightPropertyChanged(
            BindableObject bindable, object value, object newValue)
        {
            CustomStackLayout thisControl = (CustomStackLayout)bindable;

            double absoluteHeight = RelativeControlHelper.GetAbsoluteHeight((double)newValue);
            thisControl.HeightRequest = absoluteHeight;
        }

        private static void OnRelativeWidthPropertyChanged(
            BindableObject bindable, object value, object newValue)
        {
            CustomStackLayout thisControl = (CustomStackLayout)bindable;

            double absoluteWidth = RelativeControlHelper.GetAbsoluteWidth((double)newValue);
            thisControl.WidthRequest = absoluteWidth;
        }
     
        /// <summary>
        /// The absolute Thickness was already computed when the RelativeThickness was constructed;
        /// this only copies it.
        /// </summary>
        private static void OnRelativePaddingPropertyChanged(
            BindableObject bindable, object value, object newValue)
        {
            CustomStackLayout thisControl = (CustomStackLayout)bindable;
            RelativeThickness newThicknessObj = (RelativeThickness)newValue;
            thisControl.Padding = newThicknessObj.Thickness;
        }

        /// <summary>
        /// Same as padding: "0.1" on a 360 by 640 screen gives 36 left and right and 64 top and
        /// bottom.
        /// </summary>
        private static void OnRelativeMarginPropertyChanged(
            BindableObject bindable, object value, object newValue)
        {
            CustomStackLayout thisControl = (CustomStackLayout)bindable;
            RelativeThickness newThicknessObj = (RelativeThickness)newValue;
            thisControl.Margin = newThicknessObj.Thickness;
        }
                #endregion
    }
}
