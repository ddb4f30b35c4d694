/*
 * Shows one fixed image, named by ImageFile, using the drawing and tap handling of
 * ImageControlView; it adds only the file name and a measuring step.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace LocoOperator.Droid.Controls
{
    public class ImageButtonView : ImageControlView
    {
        private Context mContext = null;
        private String _imageFile;
        

        public String ImageFile { get { return _imageFile; } set { _imageFile = value; } }

        /// <summary>
        /// The drawable name is the text before the first dot, so "horn.png" gives "horn";
        /// ImageFile must be set before the first draw, or Split is called on null.
        /// </summary>
        public override String ImageResourceName
        {
            get { return _imageFile.Split('.')[0]; }
        }

        public ImageButtonView(Context context) : base(context)
        {
            init(context);
        }

        public ImageButtonView(Context context, IAttributeSet attrs): base(context, attrs)
        {
            init(context);
        }

        public ImageButtonView(Context context, IAttributeSet attrs, int defStyle ): base(context, attrs, defStyle)
        {
            init(context);
        }

        private void init(Context ctx)
        {
            mContext = ctx;

        }


        /// <summary>
        /// The two swaps cancel for the specs: the width still comes from widthMeasureSpec and the
        /// height from heightMeasureSpec, while the suggested minimum width and height trade
        /// places.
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


    }
}
