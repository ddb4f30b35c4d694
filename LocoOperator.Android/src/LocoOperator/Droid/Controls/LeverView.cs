/*
 * A vertical lever control that maps integer values between Min and Max to heights on a track. It
 * draws the track, a handle at Progress and, while Hunting, a yellow line at Target, and it turns
 * touches into value changes. OnTouchEvent tells a drag from a tap by how far the finger has moved
 * since Down, measured against an 8 dp slop. Drags and taps both convert the finger's height
 * through YToValue, which inverts ValueToY and clamps to the range. Every property setter calls
 * Invalidate, so OnDraw repaints with the new values. Events come only from touches, never from
 * setting properties in code.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace LocoOperator.Droid.Controls
{
    /// <summary>
    /// Event data carrying the lever view that raised the event.
    /// </summary>
    public class LeverEventArgs : EventArgs
    {
        public LeverEventArgs(LeverView leverView)
        {
            LeverView = leverView;
        }

        public LeverView LeverView { get; set; }
    }

    /// <summary>
    /// Vertical lever: the top of the track is Max, the bottom Min. Dragging moves Progress with
    /// the finger and raises TrackingTouchMove; a tap moves Progress and Target by TapDelta towards
    /// the tapped side of the handle and raises TrackingTouchMove and TrackingTap, or, with a
    /// TapDelta of 0 (auto mode), moves Target to the tapped place and raises TrackingTap.
    /// </summary>
    public class LeverView : View
    {
        /// <summary>
        /// A distance in dp, turned into pixels with the display density in OnTouchEvent; a gesture
        /// that never moves further than this from Down counts as a tap.
        /// </summary>
        private const float TouchSlopDp = 8;

        private int _min = 0;
        private int _max = 100;
        private int _progress = 0;
        private int _target = 0;
        /// <summary>
        /// When true, OnDraw draws a line across the track at Target before drawing the handle.
        /// </summary>
        private bool _hunting = false;
        private float _downY;
        /// <summary>
        /// Set once a Move passes the slop; at Up it decides whether the gesture was a drag or a
        /// tap.
        /// </summary>
        private bool _dragging;

        public delegate void LeverEventHandler(object sender, LeverEventArgs e);
        public event LeverEventHandler TrackingTouchMove;
        public event LeverEventHandler TrackingTap;

        public int Min
        {
            get { return _min; }
            set { _min = value; Invalidate(); }
        }
        public int Max
        {
            get { return _max; }
            set { _max = value; Invalidate(); }
        }
        public int Progress
        {
            get { return _progress; }
            set { _progress = value; Invalidate(); }
        }
        public int Target
        {
            get { return _target; }
            set { _target = value; Invalidate(); }
        }
        public bool Hunting
        {
            get { return _hunting; }
            set { _hunting = value; Invalidate(); }
        }
        /// <summary>
        /// Neither checked nor clamped; a negative value reverses which side of the handle steps
        /// towards Max.
        /// </summary>
        public int TapDelta { get; set; }

        public LeverView(Context context) : base(context)
        {
        }

        // Half the handle's height; the track runs between the centres of its two end positions.
        private float HandleHalf
        {
            // A quarter of the smaller side. In a 100x400 view the handle is 50 tall (twice this)
            // and 100 wide (four times this).
            get { return Math.Min(Width, Height) / 4f; }
        }

        private float ValueToY(int value)
        {
            float top = HandleHalf;
            float bottom = Height - HandleHalf;
            // A linear map with Max at the top. Example: a 100x400 view gives top 25 and bottom
            // 375; with Min 0 and Max 100, a value of 40 lands at 375 - 350*40/100 = 235.
            // Math.Max(1, ...) keeps a range of zero from dividing by zero.
            return bottom - (bottom - top) * (value - _min) / Math.Max(1, _max - _min);
        }

        private int YToValue(float y)
        {
            float top = HandleHalf;
            float bottom = Height - HandleHalf;
            // Inverts ValueToY, rounds to the nearest integer and clamps, so a finger beyond
            // either end gives Max or Min. In the example above, y 235 gives round(140/350*100) =
            // 40.
            int value = _min + (int)Math.Round((bottom - y) / Math.Max(1, bottom - top) * (_max - _min));
            return Clamp(value);
        }

        private int Clamp(int value)
        {
            return Math.Max(_min, Math.Min(_max, value));
        }

        /// <summary>
        /// The drawing order sets the stacking: track, then target line, then handle, so the handle
        /// covers the target line where they overlap.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            float cx = Width / 2f;
            float half = HandleHalf;

            var track = new Paint(PaintFlags.AntiAlias);
            track.Color = Color.DarkGray;
            track.StrokeWidth = Width / 8f;
            canvas.DrawLine(cx, half, cx, Height - half, track);

            if (_hunting)
            {
                var target = new Paint(PaintFlags.AntiAlias);
                target.Color = Color.Yellow;
                target.StrokeWidth = half / 4;
                float ty = ValueToY(_target);
                canvas.DrawLine(cx - half * 2, ty, cx + half * 2, ty, target);
            }

            var handle = new Paint(PaintFlags.AntiAlias);
            // A disabled lever is drawn grey, and OnTouchEvent ignores its touches.
            handle.Color = Enabled ? Color.Red : Color.Gray;
            float hy = ValueToY(_progress);
            canvas.DrawRoundRect(new RectF(cx - half * 2, hy - half, cx + half * 2, hy + half), half / 2, half / 2, handle);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Returning false declines the gesture, so Android sends this view no further events
            // for it.
            if (!Enabled)
            {
                return false;
            }

            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    // Move measures against this Down point, not against the previous Move.
                    _downY = e.GetY();
                    _dragging = false;
                    break;

                case MotionEventActions.Move:
                    // Once the finger has gone past the slop, the gesture stays a drag until Up or
                    // Cancel, even if the finger comes back.
                    if (!_dragging && Math.Abs(e.GetY() - _downY) > TouchSlopDp * Resources.DisplayMetrics.Density)
                    {
                        _dragging = true;
                    }
                    if (_dragging)
                    {
                        // Follows the finger and raises TrackingTouchMove on every Move after the
                        // slop, so listeners see each intermediate value.
                        Progress = YToValue(e.GetY());
                        TrackingTouchMove?.Invoke(this, new LeverEventArgs(this));
                    }
                    break;

                case MotionEventActions.Up:
                    // A drag ends with one last update at the release point.
                    if (_dragging)
                    {
                        _dragging = false;
                        Progress = YToValue(e.GetY());
                        TrackingTouchMove?.Invoke(this, new LeverEventArgs(this));
                    }
                    else if (TapDelta == 0)
                    {
                        // Auto mode: only Target moves, Progress stays where it was, and only
                        // TrackingTap fires.
                        Target = YToValue(e.GetY());
                        TrackingTap?.Invoke(this, new LeverEventArgs(this));
                    }
                    else
                    {
                        // Above the handle is towards Max; the lever and its target step together.
                        Progress = Target = Clamp(_progress + (e.GetY() < ValueToY(_progress) ? TapDelta : -TapDelta));
                        // Example: with Progress 50 and TapDelta 10, a tap above the handle sets
                        // both values to 60, and a tap below sets them to 40. From 95 with Max
                        // 100, a tap above clamps to 100. TrackingTouchMove fires before
                        // TrackingTap.
                        TrackingTouchMove?.Invoke(this, new LeverEventArgs(this));
                        TrackingTap?.Invoke(this, new LeverEventArgs(this));
                    }
                    break;

                case MotionEventActions.Cancel:
                    // A cancelled gesture changes no value and raises no event; the next Down
                    // starts afresh.
                    _dragging = false;
                    break;
            }
            // Consuming every event while enabled keeps the Move and Up events of a gesture coming
            // to this view.
            return true;
        }
    }
}
