/*
 * Describes one step of an ImageSequenceButton: the image to show, its own id and the id of the
 * step that follows. All three are bindable and two-way. Both ids default to 1, so an unconfigured
 * state names itself as its next state.
 */
using Xamarin.Forms;

namespace LocoOperator.Controls
{
    public class ImageState : BindableObject
    {
        public static readonly BindableProperty ImageFileProperty =
            BindableProperty.Create(
                propertyName: "ImageFile",
                returnType: typeof(string),
                declaringType: typeof(ImageState),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty StateIdProperty =
            BindableProperty.Create(
                propertyName: "StateId",
                returnType: typeof(int),
                declaringType: typeof(ImageState),
                defaultValue: 1,
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty NextStateIdProperty =
            BindableProperty.Create(
                propertyName: "NextStateId",
                returnType: typeof(int),
                declaringType: typeof(ImageState),
                defaultValue: 1,
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Defaults to an empty string rather than null, so readers get a string even when unset.
        /// </summary>
        public string ImageFile
        {
            get { return (string)GetValue(ImageFileProperty); }
            set { SetValue(ImageFileProperty, value); }
        }

        public int StateId
        {
            get { return (int)GetValue(StateIdProperty); }
            set { SetValue(StateIdProperty, value); }
        }

        /// <summary>
        /// Only stored here; no code in this class reads it to change any state.
        /// </summary>
        public int NextStateId
        {
            get { return (int)GetValue(NextStateIdProperty); }
            set { SetValue(NextStateIdProperty, value); }
        }
    }
}
