/*
 * A multi-state image button: ImageStates lists the states, each with an image file and the index
 * of the state that follows it, and StateId picks the one drawn. While enabled, a confirmed tap
 * moves to the current state's NextStateId and only then raises Tapped, so handlers already see
 * the new state. Setting StateId also redraws. Drawing and gesture handling otherwise follow
 * ImageControlView.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using LocoOperator.Controls;
using Contract;

namespace LocoOperator.Droid.Controls
{
    public class ImageSequenceButtonView : ImageControlView
    {
        private Context mContext = null;
        private String _imageFile;
        private IList<ImageState> _imageStates = null;
        /// <summary>
        /// Index into _imageStates; the image name and the tap handling both read
        /// _imageStates[_stateId], so the value must stay within the list.
        /// </summary>
        private int _stateId = 0;

        public IList<ImageState> ImageStates { get { return _imageStates; } set { _imageStates = value; } }
        public int StateId
        {
            get { return _stateId; }
            set { 
                _stateId = value;
                // Runs the size-change path with old sizes of 0, then Invalidate schedules a
                // redraw, so Draw picks up the new state's image; both happen even when the value
                // is unchanged.
                OnSizeChanged(this.Width, this.Height, 0, 0);
                Invalidate();
            }
        }

        public override String ImageResourceName
        {
            // Text before the first dot of the current state's file, for example "lamp_on.png"
            // gives "lamp_on"; ImageStates must be set first.
            get { return _imageStates[_stateId].ImageFile.Split('.')[0]; }
        }

        public ImageSequenceButtonView(Context context) : base(context)
        {
            init(context);
        }

        public ImageSequenceButtonView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init(context);
        }

        public ImageSequenceButtonView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            init(context);
        }

        private void init(Context ctx)
        {
            mContext = ctx;

        }

        /// <summary>
        /// Same fit-and-centre computation as ImageControlView.Draw, with the image taken from the
        /// current state.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            var paint = new Paint();
            var resId = (int)typeof(Resource.Drawable).GetField(ImageResourceName).GetValue(null);
            var bitmap = BitmapFactory.DecodeResource(Context.Resources, resId);

            // The margins are the base ones, which the renderer sets from the element.
            int cHeight = canvas.Height - TopMargin - BottomMargin;
            int cWidth = canvas.Width - LeftMargin - RightMargin;

            int bWidth;
            int bHeight;
            // Fits the full height when the width it gives fits too, else the full width, keeping
            // aspect ratio.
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

            int cX = LeftMargin + cWidth / 2;
            int cY = TopMargin + cHeight / 2;

            int l = cX - bWidth / 2;
            int t = cY - bHeight / 2;
            int r = cX + bWidth / 2;
            int b = cY + bHeight / 2;

            canvas.DrawBitmap(bitmap, 
                new Rect(0, 0, bitmap.Width, bitmap.Height), 
                new Rect(l, t, r, b ), paint);
        }

        /// <summary>
        /// As in ImageButtonView, the swaps cancel for the specs, so each dimension follows its own
        /// spec.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(heightMeasureSpec, widthMeasureSpec);
            SetMeasuredDimension(MeasuredHeight, MeasuredWidth);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(h, w, oldh, oldw);

        }

        /// <summary>
        /// Example: two states whose NextStateId values are 1 and 0. A tap at state 0 sets StateId
        /// to 1 and schedules a redraw before Tapped is raised, so the event carries state 1. When
        /// disabled neither happens, because the base call checks Enabled too.
        /// </summary>
        public override bool OnSingleTapUp(MotionEvent e)
        {
            if (Enabled)
            {
                this.StateId = _imageStates[_stateId].NextStateId;
            }
            base.OnSingleTapUp(e);
            return true;
        }
    }
}
