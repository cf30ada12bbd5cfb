/*
 * Shows short messages to the user as a toast or a snackbar. The UI work is posted to the main
 * thread. The last toast and last snackbar are kept so a new message replaces the previous one of
 * the same kind instead of queueing behind it.
 */
using Android.Widget;
using Google.Android.Material.Snackbar;
using LorsaLio.NotificationService;
using Plugin.CurrentActivity;
using System;
using Xamarin.Forms;

namespace LorsaLio.Droid.NotificationService
{
    public class NotificationServiceAndroid : Java.Lang.Object, INotificationService
    {
        private Snackbar lastSnackBar;
        private Toast lastToast;

        public void NotifyUser(string message, bool longMessage = false, bool useSnackbarOnAndroid = false)
        {
            try
            {
                // Android UI must be touched on the main thread. This catch only covers posting
                // the work; exceptions inside the queued action are raised later on the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (useSnackbarOnAndroid)
                    {
                        // Only the previous snackbar is dismissed here. A toast that is still
                        // showing stays until it ends.
                        lastSnackBar?.Dismiss();
                        var view = CrossCurrentActivity.Current.Activity.FindViewById(Android.Resource.Id.Content);
                        // Durations are in milliseconds: 3.5 seconds for long messages, 2 seconds
                        // otherwise.
                        int duration = longMessage ? 3500 : 2000;
                        lastSnackBar = Snackbar.Make(view, message, duration);
                        var snackBarTextView = lastSnackBar.View.FindViewById<TextView>(Resource.Id.snackbar_text);
                        // Allows up to five lines before the text is cut off.
                        snackBarTextView.SetMaxLines(5);

                        // The size comes from the app's relative font size for "Fraction30" and is
                        // applied in dp, then the text is centred.
                        double textSize = LorsaLio.Controls.RelativeControlHelper.GetValueForCustomFontSize("Fraction30");
                        snackBarTextView.SetTextSize(Android.Util.ComplexUnitType.Dip, (float)textSize);
                        snackBarTextView.Gravity = Android.Views.GravityFlags.CenterHorizontal;
                        snackBarTextView.TextAlignment = Android.Views.TextAlignment.Center;
                        lastSnackBar.Show();
                        return;
                    }

                    var toastDuration = longMessage ? ToastLength.Long : ToastLength.Short;
                    // Cancelling the last toast makes a new message appear at once.
                    lastToast?.Cancel();
                    lastToast = Toast.MakeText(Android.App.Application.Context, message, toastDuration);
                    lastToast.Show();
                });
            }
            catch (Exception e)
            {
                if (ApplicationHelpers.HandleException(e))
                {
                    return;
                }
                throw;
            }
        }
    }
}
