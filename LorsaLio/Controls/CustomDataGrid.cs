using Xamarin.Forms;
using Xamarin.Forms.DataGrid;

namespace LorsaLio.Controls
{
    public class CustomDataGrid : DataGrid
    {
		public static readonly BindableProperty StandardizedFontSizeProperty =
			BindableProperty.Create(propertyName: nameof(StandardizedFontSize),
				returnType: typeof(double),
				declaringType: typeof(CustomDataGrid),
				defaultValue: 8.0,
				propertyChanged: OnStandardizedFontSizePropertyChanged);

		public double StandardizedFontSize
		{
			get { return (double)GetValue(StandardizedFontSizeProperty); }
			set { SetValue(StandardizedFontSizeProperty, value); }
		}

		public static readonly BindableProperty RelativeRowHeightProperty =
			BindableProperty.Create(propertyName: nameof(RelativeRowHeight),
				returnType: typeof(double),
				declaringType: typeof(CustomDataGrid),
				defaultValue: 0.0,
				propertyChanged: OnRelativeRowHeightPropertyChanged);

		public double RelativeRowHeight
		{
			get { return (double)GetValue(RelativeRowHeightProperty); }
			set { SetValue(RelativeRowHeightProperty, value); }
		}

		public static readonly BindableProperty RelativeHeaderHeightProperty =
			BindableProperty.Create(propertyName: nameof(RelativeHeaderHeight),
				returnType: typeof(double),
				declaringType: typeof(CustomDataGrid),
				defaultValue: 0.0,
				propertyChanged: OnRelativeHeaderHeightPropertyChanged);

		public double RelativeHeaderHeight
		{
			get { return (double)GetValue(RelativeHeaderHeightProperty); }
			set { SetValue(RelativeHeaderHeightProperty, value); }
		}

		public static readonly BindableProperty RelativeMarginProperty =
			BindableProperty.Create(propertyName: nameof(RelativeMargin),
				returnType: typeof(RelativeThickness),
				declaringType: typeof(CustomDataGrid),
				defaultValue: new RelativeThickness(0),
				propertyChanged: OnRelativeMarginPropertyChanged);

		[TypeConverter(typeof(RelativeThicknessTypeConverter))]
		public RelativeThickness RelativeMargin
		{
			get { return (RelativeThickness)GetValue(RelativeMarginProperty); }
			set { SetValue(RelativeMarginProperty, value); }
		}

		/// <summary>
		/// FontSize is rewritten on every change, with no range check on the number.
		/// </summary>
		private static void OnStandardizedFontSizePropertyChanged(BindableObject bindable, object value, object newValue)
		{
			var CustomDataGrid = (CustomDataGrid)bindable;
			CustomDataGrid.FontSize = RelativeControlHelper.GetAbsoluteFontSize((double)newValue);
		}

		/// <summary>
		/// RowHeight is an int, so the converted height is truncated toward zero, e.g. 41.8 becomes
		/// 41. Zero or negative input leaves RowHeight as it was.
		/// </summary>
		private static void OnRelativeRowHeightPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			var CustomDataGrid = (CustomDataGrid)bindable;
            var newDoubleValue = (double)newValue;
            if(newDoubleValue > 0)
            {
				CustomDataGrid.RowHeight = (int)RelativeControlHelper.GetAbsoluteHeight(newDoubleValue);
            }
		}

		/// <summary>
		/// The same truncation and positive-only rule as row height applies here to HeaderHeight,
		/// e.g. a converted 27.6 sets 27.
		/// </summary>
		private static void OnRelativeHeaderHeightPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			var CustomDataGrid = (CustomDataGrid)bindable;
			var newDoubleValue = (double)newValue;
			if (newDoubleValue > 0)
			{
				CustomDataGrid.HeaderHeight = (int)RelativeControlHelper.GetAbsoluteHeight(newDoubleValue);
			}
		}

		/// <summary>
		/// Only the Thickness part of the RelativeThickness reaches Margin, replacing whatever
		/// Margin was there.
		/// </summary>
		private static void OnRelativeMarginPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			((CustomDataGrid)bindable).Margin = ((RelativeThickness)newValue).Thickness;
		}

	}
}
