/*
 * Builds the OxyPlot model shared by the live and review trial graphs. The x axis runs from zero
 * to the test duration. The y axis starts at zero and is titled with the force unit. A single blue
 * line series draws from GraphDataPoints. Derived classes add to or clear that list in place, then
 * call InvalidatePlot to redraw. The unit is fixed in the constructor before the plot is built.
 */
using HHDApp.DranoNex;
using HHDApp.SelectionHelpers;
using LorsaLio.AppStructure;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using System.Collections.Generic;
using HHDApp.Database.Repositories;

namespace HHDApp.Trial
{
    public abstract class TrialGraphViewModelBase : BaseViewModel
    {
        #region Constructors

        public TrialGraphViewModelBase(double testDuration, bool usesKilopascals)
        {
            // ForceUnits must be set before InitializePlot, because the y-axis title reads it.
            if (usesKilopascals)
            {
                ForceUnits = ForceUnitsEnum.Kilopascals;
            }
            else
            {
                ForceUnits = AppSettingRepository.Instance.ForceUnits;
            }

            InitializePlot(testDuration);
        }

        #endregion

        #region Member Fields

        private PlotModel plot;

        /// <summary>
        /// This exact list becomes the series' ItemsSource, so points must be added to it in place;
        /// a list assigned later through the setter is not seen by the series.
        /// </summary>
        private List<DataPoint> graphDataPoints = new List<DataPoint>();
        #endregion

        #region Publically Used Properties

        public PlotModel Plot
        {
            get => plot;

            set => SetProperty(ref plot, value, nameof(Plot));
        }

        public List<DataPoint> GraphDataPoints
        {
            get => graphDataPoints;

            set => SetProperty(ref graphDataPoints, value, nameof(GraphDataPoints));
        }

        protected ForceUnitsEnum ForceUnits { get; }

        #endregion

        #region Functions

        private void InitializePlot(double testDuration)
        {
            PlotModel newModel = new PlotModel();
            newModel.Legends.Add(new Legend
            {
                LegendOrientation = LegendOrientation.Horizontal,
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.BottomCenter
            });

            LinearAxis xAxis = new LinearAxis()
            {
                Title = "Elapsed Time (s)",
                Position = AxisPosition.Bottom,
                Minimum = 0,
                Maximum = testDuration
            };
            newModel.Axes.Add(xAxis);

            // No Maximum is set, so OxyPlot scales the top of the force axis to the data.
            LinearAxis yAxis = new LinearAxis
            {
                Title = "Force (" + ForceUnits.GetAbbreviationForForceUnits() + ")",
                Minimum = 0,
                MajorGridlineStyle = LineStyle.Solid
            };
            newModel.Axes.Add(yAxis);

            LineSeries newLine = new LineSeries
            {
                Color = OxyColors.Blue,
                StrokeThickness = 3,
                ItemsSource = GraphDataPoints
            };
            newModel.Series.Add(newLine);

            // The setter raises a change notification, so a bound view picks up the finished
            // model.
            Plot = newModel;
        }

        #endregion
    }
}
