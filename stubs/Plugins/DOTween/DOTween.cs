// Stand-in for the DOTween plug-in (DG.Tweening). The game's only call is DOTween.KillAll(); no tween is ever
// started here, so there is nothing to kill.
namespace DG.Tweening
{
	public static class DOTween
	{
		public static int KillAll(bool complete = false) { return 0; }
	}
}
