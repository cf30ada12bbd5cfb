/*
 * A date picker that can show no date: NullableDate mirrors Date, and when it is null UpdateDate
 * swaps the display format for a quoted placeholder text and a placeholder color, restoring the
 * saved format once a date returns. UpdateDate runs on binding context changes and whenever
 * NullableDate or NullDateText is set through their properties.
 */
using System;
using Xamarin.Forms;

namespace LorsaLio.Controls
{
    public class NullableCustomDatePicker : CustomDatePicker
    {
        private readonly string validDateformat;
        public NullableCustomDatePicker()
        {
            // Saved before any placeholder replaces Format, so UpdateDate can put the date format
            // back.
            validDateformat = base.Format;
            base.Date = DateTime.Now.AddDays(1);

        }

        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(
            propertyName: "NullableDate",
            returnType: typeof(DateTime?),
            declaringType: typeof(NullableCustomDatePicker),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: null,
            propertyChanging: null);

        public static readonly BindableProperty NullDateTextProperty = BindableProperty.Create(
            propertyName: "NullDateText",
            returnType: typeof(string),
            declaringType: typeof(NullableCustomDatePicker),
            defaultValue: "pick ...",
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: null,
            propertyChanging: null);

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);

            set { SetValue(NullableDateProperty, value); UpdateDate(); }
        }

        public string NullDateText
        {
            get => GetValue(NullDateTextProperty).ToString();

            set { SetValue(NullDateTextProperty, value); UpdateDate(); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateDate();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "Date")
            {
                //record as nullable date
                NullableDate = Date;
            }
        }


        private void UpdateDate()
        {
            if (NullableDate != null)
            {
                // Both color keys must exist in the application resources as Color values.
                TextColor = (Color)Application.Current.Resources["NormalTextColor"];
                Format = validDateformat;
                // If this changes Date, OnPropertyChanged sets NullableDate to the same value and
                // UpdateDate runs once more; Date is then unchanged, so the cycle stops.
                Date = NullableDate.Value;
            }
            else
            {
                TextColor = (Color)Application.Current.Resources["PlaceholderTextColor"];

                // Single quotes make the whole text a literal in the date format, so the picker
                // displays the placeholder instead of a date.
                Format = "'" + NullDateText + "'";
            }
        }

    }
}
