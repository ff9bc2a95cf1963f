/*
 * Abstract device contract: play ID, last play result, sensor values and initialization.
 */
using System;
using System.Threading.Tasks;

namespace WiBle
{
	public abstract class BleBase
	{
		public abstract Task<int> Play_ID();
		public abstract Task<Int16[]> Play_LastResult();
		public abstract Task<Int16[]> SensorsResult();
		public abstract bool init();
	}
}
