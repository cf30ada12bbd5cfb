/*
 * Drives a popup that asks the user which of two differing force-unit settings to keep. The
 * constructor turns both enum values into abbreviations once, and the three display strings are
 * built from those stored abbreviations. Each command raises its event before popping the popup,
 * so subscribers run while the popup is still shown.
 */
using HHDApp.SelectionHelpers;
using LorsaLio.AppStructure;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace HHDApp.Pages.ForceUnitsDifferPopup
{
    public class ForceUnitsDifferViewModel : BaseViewModel
    {
        #region Constructor

        public ForceUnitsDifferViewModel(ForceUnitsEnum dynoDataForceUnits, ForceUnitsEnum hhdForceUnits)
        {
            // Only the abbreviations are kept; the enum values themselves are not stored on this
            // view model.
            this.dynoDataForceUnits = ForceUnitsEnumHelper.GetAbbreviationForForceUnits(dynoDataForceUnits);
            this.hhdForceUnits = ForceUnitsEnumHelper.GetAbbreviationForForceUnits(hhdForceUnits);

            SelectDynoDataCommand = new Command(async exec => 
            {
                DynoDataSelected?.Invoke(this, EventArgs.Empty);
                await Navigation.PopPopupAsync();
            });

            SelectHhdCommand = new Command(async exec => 
            {
                HhdSelected?.Invoke(this, EventArgs.Empty);
                await Navigation.PopPopupAsync();
            });
        }

        #endregion
        #region Events

        public event EventHandler DynoDataSelected;
        public event EventHandler HhdSelected;

        #endregion
        #region Commands

        public ICommand SelectDynoDataCommand { get; }
        public ICommand SelectHhdCommand { get; }

        #endregion
        #region Properties

        private string dynoDataForceUnits;
        private string hhdForceUnits;

        public string DescriptionString => $"Force units differ between DynoData ({dynoDataForceUnits}) and the HHD ({hhdForceUnits}). Which force units do you want to use?";
        /// <summary>
        /// The option labels state the side effect of each choice: picking the DynoData unit
        /// changes the HHD setting, and the reverse. This class only raises DynoDataSelected or
        /// HhdSelected and leaves those changes to subscribers.
        /// </summary>
        public string SelectDynoDataString => $"{dynoDataForceUnits} (Force unit setting will be changed on the HHD)";
        public string SelectHhdString => $"{hhdForceUnits} (Force unit setting will be changed in DynoData)";

        #endregion
    }
}
