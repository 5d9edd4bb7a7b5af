/*
 * Coaster kinds, from None (0) through LogFlume (9).
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum CoasterTypeEnum
	{
		None,
		Wooden,
		Hyper,
		Metallic,
		Winged,
		Dive,
		Inverted,
		Accelerator,
		Aquatube,
		LogFlume
	}
}
