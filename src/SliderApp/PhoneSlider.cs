/*
 * A slider that, whenever its size changes to a positive width and height, clips itself to its own
 * bounds widened by 12 pixels at both ends along its orientation. It also applies a margin taken
 * from its own resources when that resource is defined.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SliderApp
{
    public class PhoneSlider : Slider
    {
        public PhoneSlider() : base()
        {
            this.SizeChanged += new SizeChangedEventHandler(PhoneSlider_SizeChanged);
        }

        void PhoneSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // set the size once when the sizechanged is fired - also works for data-bound controls
            if (e.NewSize.Width > 0 && e.NewSize.Height > 0)
            {
                Rect clipView = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
                if (this.Orientation == System.Windows.Controls.Orientation.Horizontal)
                {
                    // For a horizontal slider 200 wide and 40 high, the clip becomes X = -12 with
                    // width 224 and height 40, extending 12 pixels past each end.
                    clipView.X = clipView.X - 12;
                    clipView.Width = clipView.Width + 24;

                    // apply the horizontal styled margin
                    object horizMargin = this.Resources["PhoneHorizontalMargin"];
                    // A missing resource leaves the current margin in place; a resource that is
                    // not a Thickness makes the cast throw.
                    if (horizMargin != null)
                        this.Margin = (Thickness)horizMargin;
                }
                else
                {
                    clipView.Y = clipView.Y - 12;
                    clipView.Height = clipView.Height + 24;

                    // apply the vertical styled margin
                    object vertMargin = this.Resources["PhoneVerticalMargin"];
                    if (vertMargin != null)
                        this.Margin = (Thickness)vertMargin;
                }

                // The clip is rebuilt from the new size on every SizeChanged event with a positive
                // width and height.
                this.Clip = new RectangleGeometry { Rect = clipView };
            }


        }

    }
}
