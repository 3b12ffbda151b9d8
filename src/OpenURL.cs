/*
 * Opens the string in the public URL field through Application.OpenURL when OnClick runs.
 */
using UnityEngine;

public class OpenURL : MonoBehaviour
{
	public	string	URL	=	"http://medalsofwar-crosspromo.example";
	
	private void OnClick()
	{
		Application.OpenURL(URL);
	}
}
