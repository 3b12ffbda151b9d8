/*
 * Declares an empty MonoBehaviour in the Prime31 namespace.
 */
using UnityEngine;


namespace Prime31
{
	public class GoogleIABEventListener : MonoBehaviour
	{
	}
}
