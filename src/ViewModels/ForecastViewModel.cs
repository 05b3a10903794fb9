using Microsoft.Phone.Controls.Primitives;
using System;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using traffic4all.MVVMSupport;


namespace traffic4all.ViewModels
{
    /// <summary>
    /// Holds the forecast time slices shown in the looping selector and rebuilds them on a timer so
    /// the list stays current while it is visible.
    /// </summary>
    public class ForecastViewModel : ViewModelBase
    {

        private DispatcherTimer reloadSliderTimer;
        public LoopingSelector ForecastSlider;
         
        public ForecastTimeSlice Data
        {
            get;
            set;
        }

        public String ForecastTitle
        {
            get;
            set;
        }

        public ForecastViewModel()
        {
            reloadSliderTimer = new DispatcherTimer();
            Data = new ForecastTimeSlice();
            ForecastTitle = StringResource.TXT_FORECAST;
            // The selection is carried over to the rebuilt slices only when its slice still exists;
            // otherwise ReloadTimeSlices selects Now.
            reloadSliderTimer.Tick += (o, e) =>
            {
                reloadSliderTimer.Stop();
                DateTime itemTime = Data.indexes[(string)Data.SelectedItem].Item2;
                Data = new ForecastTimeSlice();
                // The selected slice's time is passed, as the show event passes its sender, so the
                // rebuild keeps that slice instead of switching to Now first; the returned span
                // becomes the delay before the next rebuild.
                reloadSliderTimer.Interval = Data.ReloadTimeSlices(itemTime);
                ForecastSlider.DataSource = Data;
                reloadSliderTimer.Start();
            };

            App.ShowForecastSlider +=  (o, e) =>
             {
                 if (ForecastSlider != null)
                 {
                     Data = new ForecastTimeSlice();
                     reloadSliderTimer.Interval = Data.ReloadTimeSlices(o);
                     ForecastSlider.DataSource = Data;
                     reloadSliderTimer.Start();
                     // Called directly with empty event args so the selector lays itself out again
                     // for the new data source.
                     LoopingSelector.OnIsExpandedChanged(ForecastSlider, new System.Windows.DependencyPropertyChangedEventArgs());
                 }
             };

            App.HideForecastSlider += (o, e) => 
            {
                reloadSliderTimer.Stop();
            }; 

            // Only relayout is needed on rotation; the data and timer are left untouched.
            App.OrientationChanged += (o, e) =>
            {
                if (ForecastSlider != null)
                {
                    LoopingSelector.OnIsExpandedChanged(ForecastSlider, new System.Windows.DependencyPropertyChangedEventArgs());
                }
            };

        }

    }
}
