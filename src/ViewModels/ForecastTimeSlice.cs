/*
 * Supplies the labels of a looping time picker: a now entry followed by 67 short-time labels at
 * 15-minute steps, each mapped in indexes to its position and time. ReloadTimeSlices must run
 * first, since it builds both collections and sets the initial selection. GetNext and GetPrevious
 * walk the list by position and wrap at both ends. Each change of SelectedItem raises
 * SelectionChanged and passes the slice's time to the app, with DateTime.MinValue standing for
 * now.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using Microsoft.Phone.Controls.Primitives;
using traffic4all.Utilities;

namespace traffic4all.ViewModels
{
    public class ForecastTimeSlice : ILoopingSelectorDataSource
    {
        List<string> timeSlices;
        /// <summary>
        /// Maps each label to its position in timeSlices and its time; the now label maps to
        /// position 0 and DateTime.MinValue.
        /// </summary>
        public Dictionary<string, Utilities.Tuple<int, DateTime>> indexes;
        object selectedItem;

        public ForecastTimeSlice()
        {
        }

        /// <summary>
        /// Throws KeyNotFoundException for a label not in indexes; from the last slice it wraps to
        /// the now entry.
        /// </summary>
        public object GetNext(object relativeTo)
        {
            string relativeToString = (string)relativeTo;
            int currentIndex = indexes[relativeToString].Item1;
            if (currentIndex == timeSlices.Count - 1)
            {
                return timeSlices[0];
            }
            else
            {
                return timeSlices[++currentIndex];
            }
        }

        /// <summary>
        /// From the now entry it wraps to the last slice.
        /// </summary>
        public object GetPrevious(object relativeTo)
        {
            string relativeToString = (string)relativeTo;
            int currentIndex = indexes[relativeToString].Item1;
            if (currentIndex == 0)
            {
                return timeSlices[timeSlices.Count - 1];
            }
            else
            {
                return timeSlices[--currentIndex];
            }
        }

        public object SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                string oldSelectedItem = (string)selectedItem;
                selectedItem = value;

                // Only a real change raises the event and notifies the app; on the first set the
                // old item is null. The new value must be a key of indexes, or the lookup throws
                // after the event has fired.
                if (oldSelectedItem != (string)value)
                {
                    this.OnSelectedChanged(new SelectionChangedEventArgs(new string[] { oldSelectedItem }, new object[] { selectedItem }));
                    App.OnForecastTimeSelected(indexes[(string)value].Item2);
                }
            }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        protected virtual void OnSelectedChanged(SelectionChangedEventArgs e)
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, e);
            }
        }

        public TimeSpan ReloadTimeSlices(object obj)
        {

            timeSlices = new List<string>();
            indexes = new Dictionary<string, Utilities.Tuple<int, DateTime>>();
            timeSlices.Add(StringResource.TXT_NOW);
            DateTime dtAnchor = DateTime.Now;
            indexes.Add(StringResource.TXT_NOW, new Utilities.Tuple<int, DateTime>(0, DateTime.MinValue));
            // Minutes to the next quarter-hour boundary. At 10:07 it is 15 - 7 = 8, giving a first
            // slice at 10:15; at exactly 10:15 it is 15, so the first slice is 10:30 and never the
            // current minute.
            int minutes = Constants.ForecastTimeSliceInterval - dtAnchor.Minute % Constants.ForecastTimeSliceInterval;
            // Slice i sits at minutes + 15 * i, so the last one (i = 66) is 990 minutes after the
            // first.
            for (int i = 0; i < 67; ++i)
            {
                /* continue up to 16 hours in the future adding slices with 15 minute 
                 * increment to at least cover both the 15 and 30 minute forecasts
                */
                DateTime dt = dtAnchor.AddMinutes(i * Constants.ForecastTimeSliceInterval + minutes);
                string str = dt.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortTimePattern);
                timeSlices.Add(str);
                // If two slices give the same label, Add throws and is ignored. The first time is
                // kept for that label while timeSlices still holds both entries.
                try
                {
                    indexes.Add(str, new Utilities.Tuple<int, DateTime>(i + 1, dt));
                }
                catch
                {
                }
            }
            try
            {
                // obj must be a boxed DateTime; anything else, including null, fails the cast and
                // the catch selects now.
                if ((DateTime)obj != DateTime.MinValue)
                {

                    // The label is built with the same culture as the slices, so a kept time finds
                    // its slice again.
                    string timeString = ((DateTime)obj).ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortTimePattern);
                    if (timeSlices.Contains(timeString))
                    {
                        this.SelectedItem = timeString;
                    }
                    else
                    {
                        this.SelectedItem = timeSlices[0];
                    }
                }
                else
                {
                    this.SelectedItem = timeSlices[0];
                }
            }
            catch
            {
                this.SelectedItem = timeSlices[0]; 
            }

            // Returns the wait until the first slice, 8 minutes in the 10:07 example.
            return TimeSpan.FromMinutes(minutes);
        }
    }
}
