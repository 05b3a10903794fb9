/*
 * Code-behind that gives its ForecastViewModel a reference to the view's ForecastSlider once the
 * control has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using traffic4all.ViewModels;

namespace traffic4all
{
	public partial class ForecastView : UserControl
	{
        public ForecastViewModel model;
        private void ForecastView_Loaded(object o, RoutedEventArgs e)
        {
            this.model = this.DataContext as ForecastViewModel;
            this.model.ForecastSlider = ForecastSlider;
        }

		public ForecastView()
		{
			InitializeComponent();
            // By Loaded, the DataContext must already be a ForecastViewModel; otherwise model is
            // null and the next assignment throws.
            this.Loaded += (o, e) =>
            {
                this.model = this.DataContext as ForecastViewModel;
                this.model.ForecastSlider = this.ForecastSlider;
            };
		}
    }
}
