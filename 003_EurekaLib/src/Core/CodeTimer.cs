/*
 * Measures wall-clock intervals in milliseconds using the Win32 GetTickCount counter. Start
 * records a tick and Stop fixes the difference, while Elapsed reads either that stored value or
 * the time run so far.
 */
using System.Runtime.InteropServices;

namespace Eureka.Lib.Core
{
	public class TimedEvalResult
	{
		private object result;
		private long elapsed;

		public TimedEvalResult(object result, long elapsed)
		{
			this.result = result;
			this.elapsed = elapsed;
		}

		public object Result {
			get {
				return result;
			}
		}

		public long Elapsed {
			get {
				return elapsed;
			}
		}
	}

	public class CodeTimer
	{
		#region GetTickCount Import

		private long start;
		private long stop;
		private long elapsed;
		[DllImport("kernel32.dll")]
		public static extern uint GetTickCount();

		#endregion

		public CodeTimer()
		{
			Reset();
		}

		public long Elapsed {
			get {
				if (stop != 0) {
					return elapsed;
				} else {
					return GetTickCount() - start;
				}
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
			start = GetTickCount();
			stop = 0;
		}

		public void Stop()
		{
			stop = GetTickCount();
			// The subtraction is done in long, so a Start at 1000 and a Stop at 1250 give 250.
			elapsed = stop - start;
		}

	}
}
