/*
 * Media datum event data with a signed Index added, zero by default.
 */
using System;

namespace Peldevio.KazooLib
{
	public class IndexedMediaDatumEventArgs : MediaDatumEventArgs
	{
		public int Index
		{
			get;
			set;
		}
	}
}
