// Stands in for Android.Views, Android.Util and Android.Widget of Mono.Android: View with measure,
// layout and draw (an invalidated view that has a size is drawn later on the main thread), touch
// events, and GestureDetector (down then up is a tap: OnSingleTapUp at once, OnSingleTapConfirmed
// 300 ms later unless a second tap starts; held 500 ms or more is a long press: OnLongPress).
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        // A 1080x1920 phone at 420 dpi.
        public float Density { get; } = 2.625f;
        public float ScaledDensity { get; } = 2.625f;
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 1920;
    }
}

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Mask = 255
    }

    public enum MetaState
    {
        None = 0
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1 << 30,
        AtMost = 2 << 30
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        private MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y)
        {
            DownTime = downTime;
            EventTime = eventTime;
            Action = action;
            _x = x;
            _y = y;
        }

        // Times are SystemClock.UptimeMillis() values.
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaState metaState)
        {
            return new MotionEvent(downTime, eventTime, action, x, y);
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent(downTime, eventTime, action, x, y);
        }

        public static MotionEvent Obtain(MotionEvent other)
        {
            return new MotionEvent(other.DownTime, other.EventTime, other.Action, other._x, other._y);
        }

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public long DownTime { get; }
        public long EventTime { get; }
        public int PointerCount => 1;
        public float X => _x;
        public float Y => _y;
        /// <summary>
        /// RawX and RawY repeat the view-relative X and Y, and PointerCount is fixed at 1, unlike
        /// Android, where raw values are screen coordinates and several pointers can be down.
        /// </summary>
        public float RawX => _x;
        public float RawY => _y;

        public float GetX() => _x;
        public float GetY() => _y;
        public float GetX(int pointerIndex) => _x;
        public float GetY(int pointerIndex) => _y;

        /// <summary>
        /// Does nothing, unlike Android, which returns the event to its pool, so an event here
        /// stays usable after Recycle.
        /// </summary>
        public void Recycle()
        {
        }
    }

    public class View : Java.Lang.Object
    {
        private bool _drawPending;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.App.Application.Context.Resources;
        public virtual bool Enabled { get; set; } = true;
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        /// <summary>
        /// Padding and suggested minimum sizes are fixed at 0, unlike Android, where they come from
        /// attributes and the background.
        /// </summary>
        public int PaddingLeft => 0;
        public int PaddingTop => 0;
        public int PaddingRight => 0;
        public int PaddingBottom => 0;
        protected int SuggestedMinimumWidth => 0;
        protected int SuggestedMinimumHeight => 0;

        public static class MeasureSpec
        {
            public static int GetMode(int measureSpec) => measureSpec & (3 << 30);
            public static int GetSize(int measureSpec) => measureSpec & ~(3 << 30);
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~(3 << 30)) | (int)mode;
        }

        public static int GetDefaultSize(int size, int measureSpec)
        {
            return MeasureSpec.GetMode(measureSpec) == (int)MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(GetDefaultSize(SuggestedMinimumWidth, widthMeasureSpec), GetDefaultSize(SuggestedMinimumHeight, heightMeasureSpec));
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public void Layout(int l, int t, int r, int b)
        {
            int oldWidth = Width;
            int oldHeight = Height;
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            bool changed = oldWidth != Width || oldHeight != Height;
            if (changed)
            {
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
                Invalidate();
            }
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        /// <summary>
        /// Schedules nothing, unlike Android, so a view gets a new size only when Layout is called
        /// on it directly.
        /// </summary>
        public void RequestLayout()
        {
        }

        // Drawn once, later, on the main thread, while the view has a size.
        public void Invalidate()
        {
            if (_drawPending || Looper.MainLooper == null)
            {
                return;
            }
            _drawPending = true;
            Looper.MainLooper.Post(() =>
            {
                _drawPending = false;
                if (Width > 0 && Height > 0)
                {
                    Draw(new Canvas(Width, Height));
                }
            }, 0);
        }

        public void PostInvalidate() => Invalidate();

        public virtual void Draw(Canvas canvas)
        {
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }
    }

    /// <summary>
    /// Has no children: unlike Android, no views can be added to it and touch events are not passed
    /// down.
    /// </summary>
    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }
    }

    public class GestureDetector : Java.Lang.Object
    {
        private const int LongPressTimeout = 500;
        private const int DoubleTapTimeout = 300;
        private const float TouchSlop = 21;

        private readonly IOnGestureListener _listener;
        private readonly IOnDoubleTapListener _doubleTapListener;
        private readonly Handler _handler;
        private MotionEvent _currentDown;
        private bool _stillDown;
        private bool _inLongPress;
        private bool _inTapRegion;
        private bool _isDoubleTapping;
        private bool _confirmPending;
        private int _longPressGeneration;
        private int _confirmGeneration;

        public GestureDetector(IOnGestureListener listener) : this(null, listener)
        {
        }

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            _listener = listener;
            _doubleTapListener = listener as IOnDoubleTapListener;
            _handler = new Handler();
        }

        /// <summary>
        /// OnShowPress and OnFling are never called here, unlike Android, which reports a press
        /// held briefly without moving and a fast release after a move.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            bool handled = false;
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    // Any down while a confirmation is pending counts as a double tap, whatever
                    // its distance from the first tap or the time between them, unlike Android,
                    // which also checks both.
                    if (_confirmPending)
                    {
                        // A second tap: a double tap, and no confirmed single tap.
                        _confirmPending = false;
                        _confirmGeneration++;
                        _isDoubleTapping = true;
                        handled |= _doubleTapListener.OnDoubleTap(_currentDown);
                        handled |= _doubleTapListener.OnDoubleTapEvent(e);
                    }
                    _currentDown = MotionEvent.Obtain(e);
                    _stillDown = true;
                    _inLongPress = false;
                    _inTapRegion = true;
                    int longPress = ++_longPressGeneration;
                    _handler.PostDelayed(() =>
                    {
                        if (longPress == _longPressGeneration)
                        {
                            DispatchLongPress();
                        }
                    }, Math.Max(0, e.DownTime + LongPressTimeout - SystemClock.UptimeMillis()));
                    handled |= _listener.OnDown(e);
                    break;

                case MotionEventActions.Move:
                    if (_currentDown == null || _inLongPress)
                    {
                        break;
                    }
                    if (_isDoubleTapping)
                    {
                        handled |= _doubleTapListener.OnDoubleTapEvent(e);
                    }
                    else if (!_inTapRegion || Math.Abs(e.GetX() - _currentDown.GetX()) > TouchSlop || Math.Abs(e.GetY() - _currentDown.GetY()) > TouchSlop)
                    {
                        _inTapRegion = false;
                        _longPressGeneration++;
                        handled |= _listener.OnScroll(_currentDown, e, _currentDown.GetX() - e.GetX(), _currentDown.GetY() - e.GetY());
                    }
                    break;

                case MotionEventActions.Up:
                    _stillDown = false;
                    _longPressGeneration++;
                    if (_currentDown == null)
                    {
                        break;
                    }
                    // Held long enough by the events' own times, even if the timer has not run yet.
                    if (!_inLongPress && !_isDoubleTapping && _inTapRegion && e.EventTime - _currentDown.DownTime >= LongPressTimeout)
                    {
                        DispatchLongPress();
                    }
                    if (_isDoubleTapping)
                    {
                        handled |= _doubleTapListener.OnDoubleTapEvent(e);
                    }
                    else if (_inLongPress)
                    {
                        _inLongPress = false;
                    }
                    else if (_inTapRegion)
                    {
                        handled = _listener.OnSingleTapUp(e);
                        if (_doubleTapListener != null)
                        {
                            _confirmPending = true;
                            int confirm = ++_confirmGeneration;
                            MotionEvent down = _currentDown;
                            _handler.PostDelayed(() =>
                            {
                                if (confirm == _confirmGeneration && !_stillDown)
                                {
                                    _confirmPending = false;
                                    _doubleTapListener.OnSingleTapConfirmed(down);
                                }
                            }, DoubleTapTimeout);
                        }
                    }
                    _isDoubleTapping = false;
                    break;

                case MotionEventActions.Cancel:
                    _stillDown = false;
                    _inLongPress = false;
                    _isDoubleTapping = false;
                    _confirmPending = false;
                    _longPressGeneration++;
                    _confirmGeneration++;
                    break;
            }
            return handled;
        }

        private void DispatchLongPress()
        {
            _confirmPending = false;
            _confirmGeneration++;
            _inLongPress = true;
            _listener.OnLongPress(_currentDown);
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public interface IOnDoubleTapListener
        {
            bool OnDoubleTap(MotionEvent e);
            bool OnDoubleTapEvent(MotionEvent e);
            bool OnSingleTapConfirmed(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e) { }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
            public virtual bool OnDoubleTap(MotionEvent e) => false;
            public virtual bool OnDoubleTapEvent(MotionEvent e) => false;
            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
        }
    }
}

namespace Android.Widget
{
    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }
}
