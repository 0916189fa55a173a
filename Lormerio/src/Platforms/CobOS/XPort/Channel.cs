namespace Lormerio.Platforms.CobOS.XPort
{
	/// <summary>
	/// Wireless channel; the value is the channel number.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public enum Channel
	{
		_1 = 1,
		_2,
		_3,
		_4,
		_5,
		_6,
		_7,
		_8,
		_9,
		_10,
		_11,
		_12,
		_13,
		_14
	}
}
