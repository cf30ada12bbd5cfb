using Xamarin.Forms;

namespace LorsaLio.Controls
{
    /// <summary>
    /// CollectionView that takes its margin as a screen-scaled RelativeThickness.
    /// </summary>
    public class CustomCollectionView : CollectionView
    {
		public static readonly BindableProperty RelativeMarginProperty =
			BindableProperty.Create(propertyName: nameof(RelativeMargin),
				returnType: typeof(RelativeThickness),
				declaringType: typeof(CustomCollectionView),
				defaultValue: new RelativeThickness(0),
				propertyChanged: OnRelativeMarginPropertyChanged);

		[TypeConverter(typeof(RelativeThicknessTypeConverter))]
		public RelativeThickness RelativeMargin
		{
			get { return (RelativeThickness)GetValue(RelativeMarginProperty); }
			set { SetValue(RelativeMarginProperty, value); }
		}

		/// <summary>
		/// Replaces the whole Margin on every change.
		/// </summary>
		private static void OnRelativeMarginPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			((CustomCollectionView)bindable).Margin = ((RelativeThickness)newValue).Thickness;
		}
	}
}
