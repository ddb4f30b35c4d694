/*
 * Holds small data types for a speedometer: event arguments that carry the SpeedometerView raising
 * an event, and Tick, a plain record of an angle, a value and a text position.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Runtime;
using Android.Systems;
using Android.Views;
using Android.Widget;
using Java.Util;

namespace LocoOperator.Droid.Controls
{
    public class SpeedometerViewEventArgs : EventArgs
    {
        public SpeedometerViewEventArgs(SpeedometerView speedometerView)
        {
            this.SpeedometerView = speedometerView;   
        }

        public SpeedometerView SpeedometerView { get; set; }
    }

    public class Tick
    {
        public double Angle { get; set; }
        public double Value { get; set; }
        /// <summary>
        /// Formats with no decimals, so a Value of 42.6 gives "43".
        /// </summary>
        public String ValueString { get { return Value.ToString("F0"); } }
        public double TextPosX { get; set; }
        public double TextPosY { get; set; }
    }

}
