/*
 * Wraps a Stopwatch with an offset, so Elapsed reports the measured running time plus an offset
 * that Reset(double) or the setter can preset.
 */
using System;
using System.Diagnostics;

namespace WelveRex
{
	public class THStopwatch
	{
		public THStopwatch()
		{
			mOffset = new TimeSpan(0);
			mStopwatch = new Stopwatch();
			Stopwatch.StartNew();
		}

		internal void Start()
		{
			mStopwatch.Start();
		}

		internal void Reset()
		{
			mOffset = new TimeSpan(0);
			mStopwatch.Reset();
		}

		internal void Reset(double startSeconds)
		{
			// Converts seconds to ticks at 10,000,000 per second, so 1.5 s gives 15,000,000 ticks.
			// Any fraction of a tick is truncated.
			long startTicks = (long)(startSeconds * 10000000);
			mOffset = new TimeSpan(startTicks);
			mStopwatch.Reset();
		}

		internal void Stop()
		{
			mStopwatch.Stop();
		}

		// Gets the total elapsed time measured by the current instance.
		public TimeSpan Elapsed
		{
			get
			{
				return mStopwatch.Elapsed + mOffset;
			}
			set
			{
				// This replaces only the offset. The stopwatch keeps its measured time, so Elapsed
				// becomes the new value plus the time counted so far.
				mOffset = value;
			}
		}
		Stopwatch mStopwatch;
		TimeSpan mOffset;
	}
}
