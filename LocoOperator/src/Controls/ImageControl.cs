/*
 * Base view for the image controls, adding only a bindable CommandParameter that subclasses
 * inherit.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LocoOperator.Controls
{
    public class ImageControl : View
    {
        //Bindable property definitions
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(
                propertyName: "CommandParameter",
                returnType: typeof(object),
                declaringType: typeof(ImageButton),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Typed as object so any value can be bound; until set it returns the empty-string
        /// default, not null.
        /// </summary>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
