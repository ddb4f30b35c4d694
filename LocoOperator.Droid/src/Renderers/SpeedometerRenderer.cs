/*
 * Bridges the Forms Speedometer element to the native SpeedometerView. OnElementChanged builds the
 * native view once and copies minimum, maximum, value and units text into it.
 * OnElementPropertyChanged then pushes later changes onto that same Control, so it depends on
 * OnElementChanged having run first with a non-null element.
 */
using Android.Views;
using LocoOperator.Controls;
using LocoOperator.Droid.Controls;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(LocoOperator.Controls.Speedometer), typeof(LocoOperator.Droid.Renderers.SpeedometerRenderer))]

namespace LocoOperator.Droid.Renderers
{
    public class SpeedometerRenderer : ViewRenderer<Speedometer, SpeedometerView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Speedometer> e)
        {
            base.OnElementChanged(e);

            // NewElement is null when the renderer is being detached, and then nothing is built.
            if (e.NewElement != null)
            {
                // A renderer that already has a native view keeps it instead of creating a second
                // one.
                if (Control == null)
                {
                    var speedometerView = new SpeedometerView(Context);
                    // The native view takes ints, so fractional Forms values are truncated, e.g.
                    // 12.9 becomes 12.
                    speedometerView.Minimum = (int)Element.Minimum;
                    speedometerView.Maximum = (int)Element.Maximum;
                    speedometerView.Value = (int)Element.Value;
                    speedometerView.UnitsText = Element.UnitsText;
                    
                    // After this call the view is available as Control, which the property handler
                    // below writes to.
                    SetNativeControl(speedometerView);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the four properties matched below are copied to the native view; any other
            // change is handled by the base call alone.
            base.OnElementPropertyChanged(sender, e);
            // Compares against Slider property names, so the Speedometer element's bindable
            // properties must share those names for updates to arrive.
            if (e.PropertyName == Slider.MinimumProperty.PropertyName)
                Control.Minimum = (int)Element.Minimum;
            else if (e.PropertyName == Slider.MaximumProperty.PropertyName)
                Control.Maximum = (int)Element.Maximum;
            else if (e.PropertyName == Slider.ValueProperty.PropertyName)
            {
                // Skips reassigning an unchanged value to avoid redundant redraws.
                if (Control.Value != Element.Value) Control.Value = (int)Element.Value;
            }
            else if (e.PropertyName == Speedometer.UnitsTextProperty.PropertyName)
            {
                if (Control.UnitsText != Element.UnitsText) Control.UnitsText = Element.UnitsText;
            }
        }
    }
}
