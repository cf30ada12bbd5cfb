/*
 * Wraps a Slider with down and up buttons and labels for the current, minimum and maximum values,
 * exposed as three two-way bindable properties. A change to CurrentValue from a binding, a drag or
 * a button goes through its setter. The setter snaps single steps across an optional
 * RangeTransition, picks the decimal places for the range the value lands in, stores the value and
 * refreshes the slider and label. DecimalPlaces sets the step size, the tolerance and the display
 * format together. The bindable-property callbacks send bound changes back through the CLR
 * setters, and the limit callbacks also clamp CurrentValue into range.
 */
using System;
using Xamarin.Forms;

namespace HHDApp.Controls.CustomSlider
{
    public partial class CustomSliderContentView : ContentView
    {
        #region Public Properties

        public static readonly BindableProperty CurrentValueProperty =
            BindableProperty.Create(
                "CurrentValue", typeof(double),
                typeof(CustomSliderContentView),
                0.0,
                BindingMode.TwoWay,
                propertyChanged: CurrentValueChanged);

        /// <summary>
        /// When RangeTransition is set, LowRangeDecimalPlaces and HighRangeDecimalPlaces must both
        /// be set as well, because this setter reads their Value and a Nullable without a value
        /// throws.
        /// </summary>
        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set
            {
                double oldValue = (double)GetValue(CurrentValueProperty);
                double newValue = value;
                if (RangeTransition.HasValue)
                {
                    // One step from RangeTransition lands on the first value of the range it moves
                    // into: with a transition of 10, one place below and none above, down lands on
                    // 9.9 and up on 11. A value further away, as a drag gives, is kept.
                    if (Math.Abs(oldValue - RangeTransition.Value) < 0.001 && Math.Abs(value - oldValue) <= stepSize + eps)
                    {
                        if (value < oldValue)
                        {
                            newValue = RangeTransition.Value - Math.Pow(10.0, -LowRangeDecimalPlaces.Value);
                        }
                        else if (value > oldValue)
                        {
                            newValue = RangeTransition.Value + Math.Pow(10.0, -HighRangeDecimalPlaces.Value);
                        }
                    }
                    // Precision follows the side of the transition the value is on. A value
                    // exactly at RangeTransition keeps the current DecimalPlaces.
                    if (newValue < RangeTransition)
                    {
                        DecimalPlaces = LowRangeDecimalPlaces.Value;
                    }
                    else if (newValue > RangeTransition)
                    {
                        DecimalPlaces = HighRangeDecimalPlaces.Value;
                    }
                }
                // Only a new value is set: setting the one already held would re-enter through
                // CurrentValueChanged and, with a bound value queued in between, never stop.
                if (newValue != oldValue)
                {
                    SetValue(CurrentValueProperty, newValue);
                }
                // A bound source may have changed the value while it was being set (the cadence
                // snaps to 5 bpm); the slider and label show the value held.
                newValue = CurrentValue;
                //SLIDER FRIENDS
                MainSlider.Value = newValue;
                CurrentValueLabel.Text = newValue.ToString(decimalFormat);
            }
        }

        public static readonly BindableProperty MaximumValueProperty =
            BindableProperty.Create(
                "MaximumValue", typeof(double),
                typeof(CustomSliderContentView),
                100.0,
                BindingMode.TwoWay,
                propertyChanged: MaximumValueChanged);

        public double MaximumValue
        {
            get { return (double)GetValue(MaximumValueProperty); }
            set
            {
                SetValue(MaximumValueProperty, value);
                //SLIDER FRIENDS
                MainSlider.Maximum = value;
                // Reassigning Value after the new Maximum lets the inner slider take CurrentValue
                // again once the range allows it.
                MaximumLabel.Text = value.ToString(decimalFormat);
                //RANGE CHECKING
                MainSlider.Value = CurrentValue;
            }
        }

        public static readonly BindableProperty MinimumValueProperty =
            BindableProperty.Create(
                "MinimumValue", typeof(double),
                typeof(CustomSliderContentView),
                0.0,
                BindingMode.TwoWay,
                propertyChanged: MinimumValueChanged);

        public double MinimumValue
        {
            get { return (double)GetValue(MinimumValueProperty); }
            set
            {
                SetValue(MinimumValueProperty, value);
                //SLIDER FRIENDS
                MainSlider.Minimum = value;
                MinimumLabel.Text = value.ToString(decimalFormat);
            }
        }

        private int decimalPlaces;
        /// <summary>
        /// Step size, tolerance and format all derive from this one number. With 1, the step is
        /// 0.1, eps is 0.001 and the format is "F1", so 3.456 shows as "3.5".
        /// </summary>
        public int DecimalPlaces
        {
            get { return decimalPlaces; }
            set
            {
                decimalPlaces = value;
                stepSize = Math.Pow(10.0, -value);
                eps = stepSize / 100.0;
                decimalFormat = "F" + value;
                // The constructor sets DecimalPlaces before InitializeComponent creates the label,
                // so the label can still be null here.
                if (CurrentValueLabel != null)
                {
                    CurrentValueLabel.Text = CurrentValue.ToString(decimalFormat);
                }
            }
        }

        #region Range Properties

        private int? lowRangeDecimalPlaces;

        /// <summary>
        /// Each of the three range setters calls SetRangeDecimalPlaces, which acts only once all
        /// three hold values, so they may be assigned in any order.
        /// </summary>
        public int? LowRangeDecimalPlaces
        {
            get { return lowRangeDecimalPlaces; }
            set
            {
                lowRangeDecimalPlaces = value;
                SetRangeDecimalPlaces();
            }
        }

        private int? highRangeDecimalPlaces;

        public int? HighRangeDecimalPlaces
        {
            get { return highRangeDecimalPlaces; }
            set
            {
                highRangeDecimalPlaces = value;
                SetRangeDecimalPlaces();
            }
        }

        private double? rangeTransition;

        public double? RangeTransition
        {
            get { return rangeTransition; }
            set
            {
                rangeTransition = value;
                SetRangeDecimalPlaces();
            }
        }

        #endregion

        #endregion

        #region Private Variables

        private double stepSize;
        private double eps;
        private string decimalFormat;

        #endregion

        #region Constructor

        /// <summary>
        /// DecimalPlaces is set first so that stepSize, eps and decimalFormat are ready before any
        /// value is shown. With the range properties left null, SetRangeDecimalPlaces does nothing.
        /// </summary>
        public CustomSliderContentView()
        {
            DecimalPlaces = 0;
            LowRangeDecimalPlaces = null;
            HighRangeDecimalPlaces = null;
            RangeTransition = null;
            InitializeComponent();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Copies the bindable values into the inner slider and labels, since a new binding context
        /// can change them after construction.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            MainSlider.Maximum = MaximumValue;
            MaximumLabel.Text = MaximumValue.ToString(decimalFormat);

            MainSlider.Minimum = MinimumValue;
            MinimumLabel.Text = MinimumValue.ToString(decimalFormat);

            MainSlider.Value = CurrentValue;
            CurrentValueLabel.Text = CurrentValue.ToString(decimalFormat);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Chooses the precision for CurrentValue as it stands. With a transition of 10, a value of
        /// 5 takes the low-range places and a value of 15 the high-range places.
        /// </summary>
        private void SetRangeDecimalPlaces()
        {
            if (RangeTransition.HasValue && LowRangeDecimalPlaces.HasValue && HighRangeDecimalPlaces.HasValue)
            {
                if (CurrentValue < RangeTransition)
                {
                    DecimalPlaces = LowRangeDecimalPlaces.Value;
                }
                else if (CurrentValue > RangeTransition)
                {
                    DecimalPlaces = HighRangeDecimalPlaces.Value;
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// During a drag only the label follows the thumb. CurrentValue is committed when the drag
        /// ends.
        /// </summary>
        private void MainSliderOnValueChanged(object sender, ValueChangedEventArgs e)
        {
            CurrentValueLabel.Text = e.NewValue.ToString(decimalFormat);
        }

        private void MainSliderOnDragCompleted(object sender, EventArgs e)
        {
            // The thumb position is snapped to the step. With a step of 0.1, 3.4567 becomes
            // round(34.567) × 0.1 = 3.5. A drag that ends within eps of the held value changes
            // nothing.
            double newValue = RoundValue(MainSlider.Value);
            if (Math.Abs(newValue - CurrentValue) < eps)
            {
                return;
            }
            CurrentValue = newValue;
        }

        private void DownButtonOnClicked(object sender, EventArgs e)
        {
            // The value is rounded to the step and held at MinimumValue: with a minimum of 0 and a
            // value of 0, a press gives −1, which is clamped back to 0.
            double newValue = RoundValue(CurrentValue - stepSize);
            if (newValue < MinimumValue)
            {
                newValue = MinimumValue;
            }
            CurrentValue = newValue;
        }

        private void UpButtonOnClicked(object sender, EventArgs e)
        {
            // The value is rounded to the step and held at MaximumValue, the same way Down is held
            // at the minimum.
            double newValue = RoundValue(CurrentValue + stepSize);
            if (newValue > MaximumValue)
            {
                newValue = MaximumValue;
            }
            CurrentValue = newValue;
        }
        #endregion

        #region Notify Property Changed Methods
        /// <summary>
        /// The detour through 0 makes the inner slider raise ValueChanged even when the value is
        /// unchanged, so the label is rewritten with the current format.
        /// </summary>
        private void SetMainSliderToValue(double newValue)
        {
            //if the slider already holds newValue, move it away first
            //so that setting newValue still registers as a change.
            if (MainSlider.Value != newValue)
            {
                MainSlider.Value = newValue;
            }
            else
            {
                MainSlider.Value = 0;
                MainSlider.Value = newValue;
            }
        }

        #endregion

        #region Private Helpers

        private double RoundValue(double valueToRound)
        {
            // The value snaps to the nearest multiple of stepSize. With a step of 1, 7.6 gives 8.
            return Math.Round(valueToRound / stepSize) * stepSize;
        }

        #endregion

        #region Bindable Property Methods
        /// <summary>
        /// A bound change has already been stored when this runs. The setter then finds the old and
        /// new values equal, skips SetValue and only refreshes the slider and label.
        /// </summary>
        private static void CurrentValueChanged(BindableObject obj, object oldValue, object newValue)
        {
            if (obj is CustomSliderContentView slider)
            {
                slider.CurrentValue = (double)newValue;
            }
        }

        private static void MaximumValueChanged(BindableObject obj, object oldValue, object newValue)
        {
            if (obj is CustomSliderContentView slider)
            {
                // The setter's SetValue passes the value already stored, so this callback is not
                // raised again.
                slider.MaximumValue = (double)newValue;
                // Pulls CurrentValue down when the new maximum falls below it: with a value of 80
                // and a new maximum of 50, the value becomes 50.
                if (slider.CurrentValue > slider.MaximumValue)
                {
                    slider.CurrentValue = slider.MaximumValue;
                }
                slider.SetMainSliderToValue(slider.CurrentValue);
            }
        }

        private static void MinimumValueChanged(BindableObject obj, object oldValue, object newValue)
        {
            if (obj is CustomSliderContentView slider)
            {
                slider.MinimumValue = (double)newValue;
                // Raises CurrentValue when the new minimum is above it, in the same way the
                // maximum callback lowers it.
                if (slider.CurrentValue < slider.MinimumValue)
                {
                    slider.CurrentValue = slider.MinimumValue;
                }
                slider.SetMainSliderToValue(slider.CurrentValue);
            }
        }
        #endregion
    }
}
