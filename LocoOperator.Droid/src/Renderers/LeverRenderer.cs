/*
 * Keeps the shared Lever element and the native LeverView in step. OnElementChanged builds the
 * view once, hooks its drag and tap events and copies the range, value, tap delta and hunting
 * flag. After that, each property change pushes just that one property to the view, skipping
 * values the view already holds. A native drag writes the view's Progress back as the element's
 * Value. A native tap fires the element's tap event with the view's Target.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using LocoOperator.Droid.Controls;
using LocoOperator.Controls;
using LocoOperator.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Color = Xamarin.Forms.Color;
using String = System.String;

[assembly: ExportRenderer(typeof(LocoOperator.Controls.Lever), typeof(LocoOperator.Droid.Renderers.LeverRenderer))]

namespace LocoOperator.Droid.Renderers
{
    /// <summary>
    /// Bridges the shared Lever, a Slider subtype, to LeverView; drags write Value back, taps
    /// report the view's Target.
    /// </summary>
    public class LeverRenderer : ViewRenderer<Lever, LeverView>
    {

        protected override void OnElementChanged(ElementChangedEventArgs<Lever> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // The view is built only for the first element. A later element keeps this view,
                // its handlers and its old settings.
                if (Control == null)
                {
                    var control = new LeverView(Context);
                    control.TrackingTouchMove += OnNativeValueChanged;
                    control.TrackingTap += OnNativeTapValueChanged;

                    SetNativeControl(control);

                    // Minimum, Maximum and Value are truncated to int, e.g. 2.9 becomes 2.
                    control.Min = (int)(e.NewElement).Minimum;
                    control.Max = (int)(e.NewElement).Maximum;
                    control.Progress = (int)(e.NewElement).Value;
                    // TapDelta and Hunting are copied without conversion, unlike the int-truncated
                    // range and value.
                    control.TapDelta = e.NewElement.TapDelta;
                    control.Hunting = e.NewElement.Hunting;
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Each notification names one property, so at most one branch of this chain runs.
            if ((e.PropertyName == Slider.MinimumProperty.PropertyName))
            {
                Control.Min = (int) (Element).Minimum;
            }
            else if ((e.PropertyName == Slider.MaximumProperty.PropertyName))
            {
                Control.Max = (int) (Element).Maximum;
            }
            else if ((e.PropertyName == Slider.ValueProperty.PropertyName))
            {
                // Skipping equal values keeps a drag that wrote Value from being pushed back onto
                // the control it came from.
                if (Control.Progress != (Element).Value)
                {
                    // The comparison is int against double. A fractional Value such as 2.5 never
                    // equals Progress, so every such change assigns 2 again.
                    Control.Progress = (int) (Element).Value;
                }
            }
            else if (e.PropertyName == Lever.TapDeltaProperty.PropertyName)
            {
                if (Control.TapDelta != Element.TapDelta)
                {
                    Control.TapDelta = Element.TapDelta;
                }
            } else if (e.PropertyName == Lever.HuntingProperty.PropertyName)
            {
                if (Control.Hunting != Element.Hunting)
                {
                    Control.Hunting = Element.Hunting;
                }
            }
            else if (e.PropertyName == Lever.TargetProperty.PropertyName)
            {
                // Target is copied to the view only here, on a change notification.
                // OnElementChanged does not set it.
                if (Control.Target != Element.Target)
                {
                    Control.Target = Element.Target;
                }
            }
        }

        /// <summary>
        /// SetValueFromRenderer updates Value without sending it back to this renderer as a new
        /// assignment.
        /// </summary>
        private void OnNativeValueChanged(object sender, LeverEventArgs e)
        {
            ((IElementController)Element).SetValueFromRenderer(Slider.ValueProperty, e.LeverView.Progress);
        }
        private void OnNativeTapValueChanged(object sender, LeverEventArgs e)
        {
            // A tap reports the view's Target rather than its Progress, and does not change Value.
            Element.FireTapEvent(e.LeverView.Target);
        }

    }
}
