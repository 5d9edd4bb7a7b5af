/*
 * Contract whose single method is called once dex loading completes.
 */
namespace Helpshift
{
	public interface IDexLoaderListener
	{
		void onDexLoaded();
	}
}
