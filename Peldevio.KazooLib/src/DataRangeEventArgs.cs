/*
 * Event data holding an unsigned start and end index, both zero until set.
 */
using System;

namespace Peldevio.KazooLib
{
	public class DataRangeEventArgs : EventArgs
	{
		public DataRangeEventArgs()
		{
			StartIndex = 0;
			EndIndex = 0;
		}
		public uint StartIndex
		{
			get;
			set;
		}
		public uint EndIndex
		{
			get;
			set;
		}
	}
}
