/*
 * Turns CustomImage into a tappable button: one TapGestureRecognizer, created in the constructor,
 * both runs the bound TapCommand and raises Tapped, which plays a click sound and briefly dims the
 * image. Opacity also tracks IsEnabled, half transparent when disabled and faded back to full when
 * enabled.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace LorsaLio.Controls
{
	public class CustomImageButton : CustomImage
	{
		#region Fields

		public static readonly BindableProperty TapCommandProperty =
			BindableProperty.Create(
				propertyName: "TapCommand",
				returnType: typeof(ICommand),
				declaringType: typeof(CustomImageButton),
				defaultValue: null,
				defaultBindingMode: BindingMode.TwoWay,
				propertyChanged: OnTapCommandPropertyChanged);

		#endregion
		#region Properties

		public ICommand TapCommand
		{
			get { return (ICommand)GetValue(TapCommandProperty); }
			set { SetValue(TapCommandProperty, value); }
		}

		public TapGestureRecognizer TapGesture { get; set; }

		#endregion

		public CustomImageButton() : base()
		{
			// TapGesture must exist before TapCommand is assigned, because
			// OnTapCommandPropertyChanged only forwards the command to an existing recognizer.
			this.TapGesture = new TapGestureRecognizer();
			this.TapGesture.Tapped += TapGestureTapped;
			if (TapCommand != null)
			{
				this.TapGesture.Command = TapCommand;
			}

			this.GestureRecognizers.Add(TapGesture);
		}

        #region Methods
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "IsEnabled")
            {
                if (this.IsEnabled)
                    this.FadeTo(1.0, 250);
                else
                    this.Opacity = 0.5;
            }
        }

        private static void OnTapCommandPropertyChanged(BindableObject bindable, object value, object newValue)
		{
			var imageButton = bindable as CustomImageButton;
			// Skips forwarding when the object is not a CustomImageButton or TapGesture has been
			// set to null; a null newValue clears the recognizer's command.
			if (imageButton != null && imageButton.TapGesture != null)
			{
				imageButton.TapGesture.Command = (ICommand)newValue;
			}
		}

		private void TapGestureTapped(object sender, System.EventArgs e)
		{
			ApplicationHelpers.PlaySound(LorsaLio.SoundPlayer.SoundType.InputClick);
			this.Opacity = 0.5;
			// Restores opacity after 500 ms with a 250 ms fade, but only while still enabled;
			// returning false runs the timer once. If the button was disabled meanwhile, the 0.5
			// dimming stays, matching the disabled look.
			Device.StartTimer(System.TimeSpan.FromMilliseconds(500), () =>
			{
				if (this.IsEnabled)
					this.FadeTo(1.0, 250);
				return false;
			});
        }

		#endregion
	}
}
