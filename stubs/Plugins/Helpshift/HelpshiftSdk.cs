// Stand-in for the Helpshift support SDK: the FAQ screen is not available, so calls do nothing.
namespace Helpshift
{
	public class HelpshiftSdk
	{
		static readonly HelpshiftSdk instance = new HelpshiftSdk();
		public static HelpshiftSdk getInstance() { return instance; }
		public void showFAQs() { }
		public void onApplicationQuit() { }
	}
}
