/*
 * A Slider that also carries a bindable UnitsText string, which defaults to an empty string.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LocoOperator.Controls
{
    public class Speedometer : Slider
    {
        public static readonly BindableProperty UnitsTextProperty =
            BindableProperty.Create(
                propertyName: "UnitsText",
                returnType: typeof(string),
                declaringType: typeof(Speedometer),
                defaultValue: "",
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnUnitsTextChanged);

        public string UnitsText
        {
            get { return (string)GetValue(UnitsTextProperty); }
            set { SetValue(UnitsTextProperty, value); }
        }

        /// <summary>
        /// Raises PropertyChanged again under "UnitsText" after the value changes, so listeners
        /// keyed to that name are notified.
        /// </summary>
        private static void OnUnitsTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as Speedometer;
            ctrl.OnPropertyChanged("UnitsText");
        }
    }
}
