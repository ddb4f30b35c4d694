/*
 * Base for image controls: a subclass names a drawable through ImageResourceName, and Draw looks
 * it up, decodes it and scales it to fit inside the margins while keeping its aspect ratio.
 * Touches pass through a GestureDetector to GestureListener, which calls back OnSingleTapUp and
 * OnLongPress, and these raise the Tapped and LongPress events that the renderers subscribe to.
 * The margins are plain fields that the renderers fill in before handing the control over.
 */
using System;
using System.Reflection;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace LocoOperator.Droid.Controls
{
    public abstract class ImageControlView : View
    {
        /// <summary>
        /// Each constructor wires a new detector to a GestureListener holding this view, so
        /// gestures come back to this instance's virtual handlers.
        /// </summary>
        private GestureDetector _gestureDetector;

        public abstract String ImageResourceName { get; }

        public delegate void TappedEventHandler(object sender, ImageControlEventArgs args);
        public event TappedEventHandler Tapped;
        public delegate void LongPressEventHandler(object sender, ImageControlEventArgs args);
        public event LongPressEventHandler LongPress;

        /// <summary>
        /// Carries the control that raised Tapped or LongPress; the sequence renderer reads its
        /// StateId through it.
        /// </summary>
        public class ImageControlEventArgs : System.EventArgs
        {
            public ImageControlEventArgs(ImageControlView imageButtonView)
            {
                ImageButtonView = imageButtonView;
            }

            public ImageControlView ImageButtonView { get; set; }
        }

        private int _marginLeft = 0;
        private int _marginTop = 0;
        private int _marginRight = 0;
        private int _marginBottom = 0;

        public int LeftMargin
        {
            get { return _marginLeft; }
            set { _marginLeft = value; }
        }
        public int TopMargin
        {
            get { return _marginTop; }
            set { _marginTop = value; }
        }
        public int RightMargin
        {
            get { return _marginRight; }
            set { _marginRight = value; }
        }
       public int BottomMargin
        {
            get { return _marginBottom; }
            set { _marginBottom = value; }
        }

        public ImageControlView(Context context) : base(context)
        {
            _gestureDetector = new GestureDetector(new GestureListener(this));
        }

        public ImageControlView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _gestureDetector = new GestureDetector(new GestureListener(this));
        }

        public ImageControlView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            _gestureDetector = new GestureDetector(new GestureListener(this));
        }

        public override void Draw(Canvas canvas)
        {
            var paint = new Paint();
            // The name must match a field of Resource.Drawable; GetField returns null for an
            // unknown name, and GetValue then throws. The bitmap is decoded again on every draw.
            var resId = (int)typeof(Resource.Drawable).GetField(ImageResourceName).GetValue(null);
            var bitmap = BitmapFactory.DecodeResource(Context.Resources, resId);

            int cHeight = canvas.Height - TopMargin - BottomMargin;
            int cWidth = canvas.Width - LeftMargin - RightMargin;

            int bWidth;
            int bHeight;
            // Fits the full height when the width it gives fits too, else the full width, keeping
            // aspect ratio. Example: bitmap 200x100 in a 100x100 area gives width 100 and height 50.
            if ((long)cHeight * bitmap.Width <= (long)cWidth * bitmap.Height)
            {
                bHeight = cHeight;
                bWidth = bHeight * bitmap.Width / bitmap.Height;
            }
            else
            {
                bWidth = cWidth;
                bHeight = bWidth * bitmap.Height / bitmap.Width;
            }

            // Centres the image in the margin area. Example: a 120x120 canvas with margins of 10
            // gives a 100x100 area centred at (60,60), and a 200x100 bitmap scaled to 100x50 lands
            // in the rectangle from 10,35 to 110,85.
            int cX = LeftMargin + cWidth / 2;
            int cY = TopMargin + cHeight / 2;

            int l = cX - bWidth / 2;
            int t = cY - bHeight / 2;
            int r = cX + bWidth / 2;
            int b = cY + bHeight / 2;

            canvas.DrawBitmap(bitmap,
                new Rect(0, 0, bitmap.Width, bitmap.Height),
                new Rect(l, t, r, b), paint);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            _gestureDetector.OnTouchEvent(e);
            // Returning true claims the whole gesture, so this view keeps receiving the later move
            // and up events that the detector needs.
            return true;
        }

        /// <summary>
        /// Called by GestureListener only after a single tap is confirmed; Tapped is raised only
        /// while the view is enabled.
        /// </summary>
        public virtual bool OnSingleTapUp(MotionEvent e)
        {
            if (Enabled)
            {
                this.Tapped?.Invoke(this, new ImageControlEventArgs(this));
            }
            return true;
        }

        /// <summary>
        /// Unlike taps, LongPress is raised whether or not the view is enabled.
        /// </summary>
        public virtual void OnLongPress(MotionEvent e)
        {
            this.LongPress?.Invoke(this, new ImageControlEventArgs(this));
        }
    }
}
