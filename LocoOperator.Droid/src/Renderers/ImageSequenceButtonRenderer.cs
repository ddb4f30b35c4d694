/*
 * Xamarin.Forms renderer for ImageSequenceButton on Android, registered by ExportRenderer. It
 * builds an ImageSequenceButtonView from the element's margins, enabled state, image states and
 * state index, forwards long presses, and forwards taps together with the view's state. Later
 * changes to the element's StateId, ImageStates and IsEnabled flow on to the view.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using LocoOperator.Controls;
using LocoOperator.Droid.Controls;
using LocoOperator.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(LocoOperator.Controls.ImageSequenceButton), typeof(LocoOperator.Droid.Renderers.ImageSequenceButtonRenderer))]

namespace LocoOperator.Droid.Renderers
{
    public class ImageSequenceButtonRenderer : ViewRenderer<ImageSequenceButton, ImageSequenceButtonView>
    {

        protected override void OnElementChanged(ElementChangedEventArgs<ImageSequenceButton> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Only the first element builds the view; a later element keeps it and its
                // handlers, and that element's values are not copied.
                if (Control == null)
                {
                    var button = e.NewElement;
                    var control = new ImageSequenceButtonView(Context);
                    control.Tapped += ImageButtonView_Tapped;
                    control.LongPress += ImageButtonView_LongPress;
                    // Margins are truncated to int and copied only at this point.
                    control.LeftMargin = (int)button.Margin.Left;
                    control.TopMargin = (int)button.Margin.Top;
                    control.RightMargin = (int)button.Margin.Right;
                    control.BottomMargin = (int)button.Margin.Bottom;
                    control.Enabled = button.IsEnabled;
                    // ImageStates is set after SetNativeControl; the view reads ImageStates at
                    // draw time, so it must be set before the first draw. The view then starts at
                    // the element's state.
                    SetNativeControl(control);
                    control.ImageStates = e.NewElement.ImageStates;
                    // Setting StateId also schedules the view's redraw, so the first state appears
                    // without a separate Invalidate. It comes after ImageStates, whose entries
                    // that redraw indexes.
                    control.StateId = e.NewElement.StateId;
                }
            }
        }

        private void ImageButtonView_LongPress(object sender, ImageControlView.ImageControlEventArgs args)
        {
            Element.FireLongPress();
        }

        private void ImageButtonView_Tapped(object sender, ImageControlView.ImageControlEventArgs args)
        {
            // By the time Tapped fires, the view has already moved to the next state, so the
            // element receives the new StateId, not the one that was tapped.
            ImageSequenceButtonView senderView = args.ImageButtonView as ImageSequenceButtonView;
            Element.FireTapped(senderView.StateId);
        }

        protected override void OnElementPropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if ((e.PropertyName == ImageSequenceButton.ImageStatesProperty.PropertyName))
            {
                // A new list alone does not redraw; the view shows it at its next draw or when
                // StateId changes.
                Control.ImageStates = Element.ImageStates;
            }
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
            {
                Control.Enabled = Element.IsEnabled;
            }
            if ((e.PropertyName == ImageSequenceButton.StateIdProperty.PropertyName))
            {
                // Any StateId the element sets must be a valid index into the current ImageStates
                // list.
                Control.StateId = Element.StateId;
            }
        }

        private void OnNativeValueChanged(object sender, LeverEventArgs e)
        {
        }

    }
}
