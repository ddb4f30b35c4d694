/*
 * A Slider extended with three bindable values: TapDelta, Target and Hunting. Each has a change
 * callback that raises PropertyChanged under the property's name. Taps are not detected here;
 * outside code calls FireTapEvent, which sets Target first and then raises Tap, so handlers
 * already see the new Target.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LocoOperator.Controls
{
    public class Lever : Slider
    {
        public event EventHandler<ValueChangedEventArgs> Tap;

        /// <summary>
        /// The default of 10 is only stored; nothing in this class applies TapDelta to the slider's
        /// Value.
        /// </summary>
        public static readonly BindableProperty TapDeltaProperty =
            BindableProperty.Create(
                propertyName: "TapDelta",
                returnType: typeof(int),
                declaringType: typeof(Lever),
                defaultValue: 10,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnTapDeltaChanged);

        public static readonly BindableProperty TargetProperty =
            BindableProperty.Create(
                propertyName: "Target",
                returnType: typeof(int),
                declaringType: typeof(Lever),
                defaultValue: 0,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnTargetChanged);

        /// <summary>
        /// A flag that starts false and drives no behaviour within this class.
        /// </summary>
        public static readonly BindableProperty HuntingProperty =
            BindableProperty.Create(
                propertyName: "Hunting",
                returnType: typeof(bool),
                declaringType: typeof(Lever),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnHuntingChanged);

        public int TapDelta
        {
            get { return (int)GetValue(TapDeltaProperty); }
            set { SetValue(TapDeltaProperty, value); }
        }
        public int Target
        {
            get { return (int)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }
        public bool Hunting
        {
            get { return (bool)GetValue(HuntingProperty); }
            set { SetValue(HuntingProperty, value); }
        }

        /// <summary>
        /// Runs after the stored value changes and raises PropertyChanged again under the plain
        /// property name.
        /// </summary>
        private static void OnTapDeltaChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as Lever;
            ctrl.OnPropertyChanged("TapDelta");
        }

        private static void OnTargetChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as Lever;
            ctrl.OnPropertyChanged("Target");
        }

        private static void OnHuntingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as Lever;
            ctrl.OnPropertyChanged("Hunting");
        }

        /// <summary>
        /// The event's old value is always 0 rather than the previous Target: FireTapEvent(40) sets
        /// Target to 40 and raises Tap with OldValue 0 and NewValue 40.
        /// </summary>
        public void FireTapEvent(int target)
        {
            Target = target;
            Tap?.Invoke(this, new ValueChangedEventArgs(0, target));
        }
    }
}
