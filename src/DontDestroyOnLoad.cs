/*
 * Marks an object that lives across scene loads; a restart finds these and destroys them.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
	private void Awake()
	{
		if (transform.parent == null)
		{
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
		}
	}
}
