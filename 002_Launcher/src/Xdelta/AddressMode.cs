/*
 * Address encoding modes for delta copy instructions, plus an Invalid marker.
 */
namespace Xdelta
{
	public enum AddressMode
	{
		Self,
		Here,
		Near,
		Same,
		Invalid
	}
}
