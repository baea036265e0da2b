/*
 * Supplies the recognition adapter; every call constructs a fresh instance.
 */
namespace Calbelia.Pen.CommonIcr
{
	internal sealed class IcrFactory
	{
		public static IcrAdapter Create()
		{
			return new SmartWriterAdapter();
		}
	}
}
