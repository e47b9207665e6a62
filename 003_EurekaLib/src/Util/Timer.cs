/*
 * Measures milliseconds between Start and Stop using Environment.TickCount.
 */
using System;

namespace Eureka.Lib.Util
{
	public class Timer
	{
		private long start;
		private long stop;
		private long elapsed;

		public Timer()
		{
			Reset();
		}

		public long Elapsed
		{
			get 
			{ 
				// While the timer runs, the reading is live: started at tick 1000 and read at
				// 1250, Elapsed is 250.
				if(stop != 0)
					return elapsed;
				else
					return System.Environment.TickCount - start;
			}
		}

		public void Reset()
		{
			start = 0;
			stop = 0;
			elapsed = 0;
		}

		public void Start()
		{
			start = System.Environment.TickCount;
			stop = 0;
		}

		public void Stop()
		{
			stop = System.Environment.TickCount;
			elapsed = stop - start;
		}
	}
}
