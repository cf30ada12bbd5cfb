/*
 * Opening the manual from the menu places the bundled PDF in the external files folder and sends a
 * VIEW intent for it through the file provider, while the privacy policy opens as a web link.
 */
using System;
using System.IO;
using Android.StandIn;
using Xunit;

namespace HHDApp.Tests
{
    [Collection("App")]
    public class ManualTests
    {
        [Fact]
        public void ManualOpensInAPdfViewerAndPrivacyPolicyInABrowser()
        {
            Ui.Home();
            var manual = Path.Combine(Android.App.Application.Context.GetExternalFilesDir(null).Path, "DynoDataManual.pdf");
            Ui.Menu("Show Manual");
            Ui.WaitForLog("[intent] android.intent.action.VIEW type=application/pdf data=content://com.dynodata.hhdapp.fileprovider" + manual);
            // The placed copy must match the bundled asset byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Assets", "DynoDataManual.pdf")), File.ReadAllBytes(manual));

            Ui.Menu("Privacy Policy");
            Ui.WaitForLog("[intent] android.intent.action.VIEW data=https://vendor.example/pages/privacy-policy-dynodata-app");
            Ui.NoErrors();
        }
    }
}
