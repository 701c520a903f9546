// Stand-in for Mono.Android's Android.Views: View with its touch events, measuring and drawing
// entry points, and a GestureDetector that turns a press and release into a single tap.
using System;

namespace Android.Views
{
	public enum MotionEventActions { Down = 0, Up = 1 }

	public class MotionEvent
	{
		readonly float x, y;
		public MotionEventActions Action { get; }
		public MotionEvent(MotionEventActions action, float x, float y) { Action = action; this.x = x; this.y = y; }
		public float GetX() { return x; }
		public float GetY() { return y; }
	}

	public interface IOnTouchListener { }

	public class View
	{
		public class TouchEventArgs : EventArgs
		{
			public MotionEvent Event { get; }
			public bool Handled { get; set; }
			public TouchEventArgs(MotionEvent e) { Event = e; }
		}

		public class GenericMotionEventArgs : EventArgs
		{
			public MotionEvent Event { get; }
			public bool Handled { get; set; }
			public GenericMotionEventArgs(MotionEvent e) { Event = e; }
		}

		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<GenericMotionEventArgs> GenericMotion;
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public bool invalidated { get; set; } = true;

		public View(Android.Content.Context context) { }

		public void SetOnTouchListener(IOnTouchListener listener) { Touch = null; }

		public bool DispatchTouchEvent(MotionEvent e)
		{
			var args = new TouchEventArgs(e);
			Touch?.Invoke(this, args);
			return args.Handled;
		}

		public void Measure(int widthMeasureSpec, int heightMeasureSpec) { OnMeasure(widthMeasureSpec, heightMeasureSpec); }
		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { SetMeasuredDimension(widthMeasureSpec, heightMeasureSpec); }
		protected void SetMeasuredDimension(int width, int height) { MeasuredWidth = width; MeasuredHeight = height; }
		/** Measure specs here are plain sizes: the size asked for is taken. */
		public static int ResolveSizeAndState(int size, int measureSpec, int childMeasuredState) { return size; }

		public void Draw(Android.Graphics.Canvas canvas) { invalidated = false; OnDraw(canvas); }
		protected virtual void OnDraw(Android.Graphics.Canvas canvas) { }
		public void Invalidate() { invalidated = true; }
		public void Invalidate(int l, int t, int r, int b) { invalidated = true; }
	}

	public interface IOnGestureListener { }

	public class GestureDetector
	{
		public class SimpleOnGestureListener : IOnGestureListener
		{
			public virtual bool OnDown(MotionEvent e) { return false; }
			public virtual bool OnSingleTapConfirmed(MotionEvent e) { return false; }
		}

		readonly SimpleOnGestureListener listener;
		bool down;

		/// <summary>
		/// The cast throws InvalidCastException for any listener not derived from
		/// SimpleOnGestureListener; Android accepts any gesture listener.
		/// </summary>
		public GestureDetector(Android.Content.Context context, IOnGestureListener listener) { this.listener = (SimpleOnGestureListener)listener; }

		public bool OnTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down) { down = true; return listener.OnDown(e); }
			// The first event after a Down confirms a single tap at once, with no wait for a
			// possible second tap as on Android.
			if (down) { down = false; return listener.OnSingleTapConfirmed(e); }
			return false;
		}
	}
}

