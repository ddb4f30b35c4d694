/*
 * A tappable image view; detecting taps and long presses happens elsewhere, and that code calls
 * FireTapped or FireLongPress to raise the matching event. ImageFile holds the image to show and
 * starts as an empty string.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LocoOperator.Controls
{
    public class ImageButton : ImageControl
    {
        public event TapDelegate Tapped;
        public event LongPressDelegate LongPressed;
        /// <summary>
        /// These nested delegates are separate types from the same-named ones in
        /// ImageSequenceButton.
        /// </summary>
        public delegate void TapDelegate(object sender, EventArgs args);
        public delegate void LongPressDelegate(object sender, EventArgs args);

        //Bindable property definitions
        public static readonly BindableProperty ImageFileProperty =
            BindableProperty.Create(
                propertyName: "ImageFile",
                returnType: typeof(string),
                declaringType: typeof(ImageButton),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay);

        public string ImageFile
        {
            get { return (string)GetValue(ImageFileProperty); }
            set { SetValue(ImageFileProperty, value); }
        }

        public ImageButton()
        {
        }

        public void FireTapped()
        {
            // With no subscribers the null-conditional call does nothing.
            Tapped?.Invoke(this, new EventArgs());
        }

        public void FireLongPress()
        {
            LongPressed?.Invoke(this, new EventArgs());
        }

    }
}
