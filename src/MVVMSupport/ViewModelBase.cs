using System.ComponentModel;
using System.Linq;

namespace traffic4all.MVVMSupport
{
    /// <summary>
    /// Base for view models that raises PropertyChanged and gets page load and back-button calls,
    /// which do nothing by default.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged membres

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed.</param>
        internal void RaisePropertyChangedEvent(string propertyName)
        {
            // The handler check does nothing when there are no subscribers; the property name is
            // passed on as given.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region On Page Events

        /// <summary>
        /// Called when the view is loaded the first time.
        /// </summary>
        public virtual void OnLoaded()
        {
        }

        /// <summary>
        /// Called when the page is navigated away from
        /// </summary>
        public virtual void OnBackButton()
        {
        }

        #endregion
    }
}
