// Stand-in for Prime31's FacebookEventListener component (the plug-in's script that logs Facebook events):
// there are no Facebook events to log, so it does nothing.
using UnityEngine;

namespace Prime31
{
	public class FacebookEventListener : MonoBehaviour { }
}
