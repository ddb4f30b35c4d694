/*
 * An image button that steps through a list of ImageState entries and tracks the current one in
 * the bindable StateId. Whatever handles a tap passes the new state to FireTapped, which stores it
 * before raising Tapped, so subscribers already read the updated StateId. FireLongPress raises
 * LongPressed without touching the state.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LocoOperator.Controls
{
    public class ImageSequenceButton : ImageControl
    {
        public event TapDelegate Tapped;
        public event LongPressDelegate LongPressed;
        public delegate void TapDelegate(object sender, EventArgs args);
        public delegate void LongPressDelegate(object sender, EventArgs args);

        /// <summary>
        /// This default list is created once and would be shared by every instance that never sets
        /// its own, which is why the constructor assigns a fresh list.
        /// </summary>
        public static readonly BindableProperty ImageStatesProperty =
            BindableProperty.Create(
                propertyName: "ImageStates",
                returnType: typeof(System.Collections.IList),
                declaringType: typeof(ImageSequenceButton),
                defaultValue: new List<ImageState>(),
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Starts at 0, while ImageState ids default to 1.
        /// </summary>
        public static readonly BindableProperty StateIdProperty =
            BindableProperty.Create(
                propertyName: "StateId",
                returnType: typeof(int),
                declaringType: typeof(ImageSequenceButton),
                defaultValue: 0, //initial state default
                defaultBindingMode: BindingMode.TwoWay);

        public int StateId
        {
            get { return (int)GetValue(StateIdProperty); }
            set { SetValue(StateIdProperty, value); }
        }

        /// <summary>
        /// The getter casts the stored value to IList&lt;ImageState&gt;, so any bound collection
        /// must implement that interface.
        /// </summary>
        public IList<ImageState> ImageStates
        {
            get { return (IList<ImageState>)GetValue(ImageStatesProperty); }
            set { SetValue(ImageStatesProperty, value); }
        }

        public ImageSequenceButton()
        {
            this.SetValue(ImageStatesProperty, new List<ImageState>());
        }

        /// <summary>
        /// Called from events of children ImageStates so they can do event+state transition
        /// </summary>
        public void FireTapped(int stateId)
        {
            StateId = stateId;
            Tapped?.Invoke(this, new EventArgs());
        }

        public void FireLongPress()
        {
            LongPressed?.Invoke(this, new EventArgs());
        }
    }
}
