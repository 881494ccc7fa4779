/*
 * Holds a frame span as a start position and a length.
 */
namespace Ralleria.VOCALOID.VAE
{
	public struct VEFrameRange
	{
		public long Pos { get; set; }
		public long Len { get; set; }
	}
}
