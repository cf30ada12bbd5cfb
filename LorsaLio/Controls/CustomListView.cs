/*
 * Extends ListView so its overall height and row height can be given as relative values converted
 * by RelativeControlHelper, plus a relative margin converted by RelativeThickness. Heights of zero
 * or below are ignored, leaving the previous HeightRequest or RowHeight in place.
 */
using LorsaLio;
using Xamarin.Forms;

namespace LorsaLio.Controls
{
	public class CustomListView : ListView
	{
		#region Fields

		/// <summary>
		/// The 0.1 default does not fire its callback, so HeightRequest keeps the inherited value
		/// until another height is set.
		/// </summary>
		public static readonly BindableProperty ListViewRelativeHeightProperty =
			BindableProperty.Create(
				propertyName: "ListViewRelativeHeight",
				returnType: typeof(double),
				declaringType: typeof(CustomListView),
				defaultValue: 0.1,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnListViewRelativeHeightPropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		/// <summary>
		/// The 0.02 default likewise leaves RowHeight at the ListView default until a different
		/// value is assigned.
		/// </summary>
		public static readonly BindableProperty RowRelativeHeightProperty =
			BindableProperty.Create(
				propertyName: "RowRelativeHeight",
				returnType: typeof(double),
				declaringType: typeof(CustomListView),
				defaultValue: 0.02,
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnRowRelativeHeightPropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		public static readonly BindableProperty RelativeMarginProperty =
			BindableProperty.Create(
				propertyName: "RelativeMargin",
				returnType: typeof(RelativeThickness),
				declaringType: typeof(CustomListView),
				defaultValue: new RelativeThickness(0),
				defaultBindingMode: BindingMode.TwoWay,
				validateValue: null,
				propertyChanged: OnRelativeMarginPropertyChanged,
				propertyChanging: null,
				coerceValue: null,
				defaultValueCreator: null);

		public double ListViewRelativeHeight
		{
			get { return (double)GetValue(ListViewRelativeHeightProperty); }
			set { SetValue(ListViewRelativeHeightProperty, value); }
		}

		public double RowRelativeHeight
		{
			get { return (double)GetValue(RowRelativeHeightProperty); }
			set { SetValue(RowRelativeHeightProperty, value); }
		}

		[TypeConverter(typeof(RelativeThicknessTypeConverter))]
		public RelativeThickness RelativeMargin
		{
			get { return (RelativeThickness)GetValue(RelativeMarginProperty); }
			set { SetValue(RelativeMarginProperty, value); }
		}

		#endregion

		#region Methods

		private static void OnListViewRelativeHeightPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomListView listView = (CustomListView)bindable;
			double valueToConsider = (double)newValue;

			// Zero or a negative value is skipped rather than clearing the request: setting 0.3
			// and then 0 keeps the height computed for 0.3.
			if (valueToConsider > 0)
			{
				listView.HeightRequest = RelativeControlHelper.GetAbsoluteHeight(valueToConsider);
			}
		}

		private static void OnRowRelativeHeightPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomListView listView = (CustomListView)bindable;
			double valueToConsider = (double)newValue;

			if (valueToConsider > 0)
			{
				// RowHeight is an int, so the cast truncates the converted height toward zero: a
				// result of 37.8 becomes 37.
				listView.RowHeight = (int)RelativeControlHelper.GetAbsoluteHeight(valueToConsider);
			}
		}

		private static void OnRelativeMarginPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			CustomListView control = (CustomListView)bindable;
			// No null check here, unlike CustomLabel, and the default is a RelativeThickness
			// rather than null.
			control.Margin = ((RelativeThickness)newValue).Thickness;
		}

		#endregion
	}
}
