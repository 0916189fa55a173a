/*
 * Defines event arguments carrying one string, plus a matching handler delegate hidden from COM.
 */
using System;

namespace Lormerio.Platforms
{
	public class SkipEventArgs: EventArgs
	{
		public string Str;

		public SkipEventArgs( string str )
		{
			Str = str;
		}
	}
	
	[System.Runtime.InteropServices.ComVisible(false)]
	public delegate void SkipEventHandler( object sender, SkipEventArgs e );

}
