/*
 * A round gauge view. OnDraw maps values to angles through ValueToAngle, then draws a grey arc,
 * eleven labelled ticks spread evenly from Minimum to Maximum, the units text and a red needle at
 * Value. Each property setter calls Invalidate, so a new Value moves the needle on the next draw.
 * Values outside the range are pinned to the ends of the dial rather than drawn past them.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace LocoOperator.Droid.Controls
{
    /// <summary>
    /// Round gauge: a 270 degree dial from Minimum (lower left) clockwise to Maximum (lower
    /// right), ten labelled ticks, a needle at Value and UnitsText under the centre.
    /// </summary>
    public class SpeedometerView : View
    {
        /// <summary>
        /// The canvas measures angles clockwise from three o'clock, so 135 is lower left, and 135 +
        /// 270 = 405 (that is, 45) is lower right.
        /// </summary>
        private const float StartAngle = 135;
        private const float SweepAngle = 270;
        /// <summary>
        /// The number of intervals; the loop in OnDraw draws TickCount + 1 ticks, one at each end
        /// of the dial.
        /// </summary>
        private const int TickCount = 10;

        private int _minimum = 0;
        private int _maximum = 100;
        private int _value = 0;
        private string _unitsText = "";

        public int Minimum
        {
            get { return _minimum; }
            set { _minimum = value; Invalidate(); }
        }
        public int Maximum
        {
            get { return _maximum; }
            set { _maximum = value; Invalidate(); }
        }
        public int Value
        {
            get { return _value; }
            set { _value = value; Invalidate(); }
        }
        public string UnitsText
        {
            get { return _unitsText; }
            set { _unitsText = value; Invalidate(); }
        }

        public SpeedometerView(Context context) : base(context)
        {
        }

        // Degrees clockwise from three o'clock, as the canvas measures them.
        private double ValueToAngle(double value)
        {
            double fraction = (value - _minimum) / Math.Max(1, _maximum - _minimum);
            // A clamped fraction. With Minimum 0 and Maximum 100, a value of 40 gives 135 +
            // 270*0.4 = 243 degrees, -10 gives 135, and 150 gives 405. Math.Max(1, ...) avoids
            // dividing by zero when Minimum equals Maximum.
            return StartAngle + SweepAngle * Math.Max(0, Math.Min(1, fraction));
        }

        protected override void OnDraw(Canvas canvas)
        {
            float cx = Width / 2f;
            float cy = Height / 2f;
            // Leaves a 10% margin so the dial's stroke and the ticks stay inside the view.
            float radius = Math.Min(Width, Height) / 2f * 0.9f;

            var dial = new Paint(PaintFlags.AntiAlias);
            dial.SetStyle(Paint.Style.Stroke);
            dial.Color = Color.DarkGray;
            dial.StrokeWidth = radius / 20;
            canvas.DrawArc(new RectF(cx - radius, cy - radius, cx + radius, cy + radius), StartAngle, SweepAngle, false, dial);

            var tickPaint = new Paint(PaintFlags.AntiAlias);
            tickPaint.Color = Color.DarkGray;
            tickPaint.StrokeWidth = radius / 40;
            var textPaint = new Paint(PaintFlags.AntiAlias);
            textPaint.Color = Color.Black;
            textPaint.TextSize = radius / 8;
            textPaint.TextAlign = Paint.Align.Center;

            for (int i = 0; i <= TickCount; i++)
            {
                // Computed in double so uneven ranges keep fractional steps: 0..25 gives ticks 2.5
                // apart instead of truncated ones.
                double value = _minimum + (double)(_maximum - _minimum) * i / TickCount;
                double rad = ValueToAngle(value) * Math.PI / 180;
                // Labels sit at 70% of the radius, inside the tick marks, which run from 85% to
                // 100%. Adding half the text size lowers the baseline so the label is roughly
                // centred on that point.
                var tick = new Tick
                {
                    Value = value,
                    TextPosX = cx + Math.Cos(rad) * radius * 0.7,
                    TextPosY = cy + Math.Sin(rad) * radius * 0.7 + textPaint.TextSize / 2
                };
                canvas.DrawLine((float)(cx + Math.Cos(rad) * radius * 0.85), (float)(cy + Math.Sin(rad) * radius * 0.85),
                    (float)(cx + Math.Cos(rad) * radius), (float)(cy + Math.Sin(rad) * radius), tickPaint);
                canvas.DrawText(tick.ValueString, (float)tick.TextPosX, (float)tick.TextPosY, textPaint);
            }

            // A null UnitsText is drawn as empty. The text sits half a radius below the centre, in
            // the open gap at the bottom of the dial.
            canvas.DrawText(_unitsText ?? "", cx, cy + radius / 2, textPaint);

            var needle = new Paint(PaintFlags.AntiAlias);
            needle.Color = Color.Red;
            needle.StrokeWidth = radius / 30;
            double needleRad = ValueToAngle(_value) * Math.PI / 180;
            // The needle reaches 80% of the radius, short of the ticks. The circle drawn next
            // covers its root at the centre.
            canvas.DrawLine(cx, cy, (float)(cx + Math.Cos(needleRad) * radius * 0.8), (float)(cy + Math.Sin(needleRad) * radius * 0.8), needle);
            canvas.DrawCircle(cx, cy, radius / 15, needle);
        }
    }
}
