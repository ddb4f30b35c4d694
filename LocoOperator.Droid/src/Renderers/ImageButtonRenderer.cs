/*
 * Xamarin.Forms renderer for ImageButton on Android, registered by the ExportRenderer attribute.
 * It builds an ImageButtonView, copies the element's margins, enabled state and image file onto
 * it, and forwards the view's Tapped and LongPress events to the element's FireTapped and
 * FireLongPress. After that, only ImageFile and IsEnabled changes are passed on.
 */
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using LocoOperator.Controls;
using LocoOperator.Droid.Controls;
using LocoOperator.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ImageView = Android.Widget.ImageView;
using ImageButton = LocoOperator.Controls.ImageButton;

[assembly: ExportRenderer(typeof(LocoOperator.Controls.ImageButton), typeof(LocoOperator.Droid.Renderers.ImageButtonRenderer))]

namespace LocoOperator.Droid.Renderers
{
    public class ImageButtonRenderer : ViewRenderer<ImageButton, ImageButtonView>
    {

        protected override void OnElementChanged(ElementChangedEventArgs<ImageButton> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // The view is built only the first time an element arrives; a later element keeps
                // the existing view and its handlers, and none of that element's values are copied
                // here.
                if (Control == null)
                {
                    var button = e.NewElement;
                    var control = new ImageButtonView(Context);
                    control.Tapped += ImageButtonView_Tapped;
                    control.LongPress += ImageButtonView_LongPress;
                    // Margins are cast to int, dropping any fraction (10.7 becomes 10), and are
                    // copied only at this point.
                    control.LeftMargin = (int)button.Margin.Left;
                    control.TopMargin = (int)button.Margin.Top;
                    control.RightMargin = (int)button.Margin.Right;
                    control.BottomMargin = (int)button.Margin.Bottom;
                    control.Enabled = button.IsEnabled;
                    SetNativeControl(control);
                    // ImageFile is assigned after SetNativeControl; it must still be set before
                    // the view's first draw, which reads it.
                    control.ImageFile = e.NewElement.ImageFile;
                }
            }
        }

        private void ImageButtonView_LongPress(object sender, ImageControlView.ImageControlEventArgs args)
        {
            Element.FireLongPress();
        }

        /// <summary>
        /// The view raises Tapped only while it is enabled, so taps on a disabled button do not
        /// reach FireTapped.
        /// </summary>
        private void ImageButtonView_Tapped(object sender, ImageControlView.ImageControlEventArgs args)
        {
            Element.FireTapped();
        }

        protected override void OnElementPropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Changing ImageFile does not redraw the view here; the new image appears at the
            // view's next draw.
            if ((e.PropertyName == ImageButton.ImageFileProperty.PropertyName))
            {
                Control.ImageFile = Element.ImageFile;
            }
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
            {
                Control.Enabled = Element.IsEnabled;
            }
        }

        private void OnNativeValueChanged(object sender, LeverEventArgs e)
        {
        }

    }
}
