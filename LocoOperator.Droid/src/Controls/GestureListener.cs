/*
 * Turns raw touches into gestures for an ImageControlView: confirmed single taps go to the view's
 * OnSingleTapUp and long presses to its OnLongPress, and no other gesture is forwarded.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Util;

namespace LocoOperator.Droid.Controls
{
    public class GestureListener : GestureDetector.SimpleOnGestureListener
    {
        private ImageControlView _parent = null;

        public GestureListener(ImageControlView parent)
        {
            this._parent = parent;
        }

        /// <summary>
        /// The false result is ignored, since ImageControlView.OnTouchEvent consumes every event
        /// regardless of what the detector returns.
        /// </summary>
        public override bool OnDown(MotionEvent e)
        {
            return false;
        }

        public override bool OnSingleTapConfirmed(MotionEvent e)
        {
            if (_parent != null)
            {
                _parent.OnSingleTapUp(e);
            }

            return true;
        }

        public override void OnLongPress(MotionEvent e)
        {
            if (_parent != null)
            {
                _parent.OnLongPress(e);
            }
        }

    }
}
