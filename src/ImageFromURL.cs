using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ImageFromURL : MonoBehaviour {

	[Header("Defaults")]
	public string ImageUrl = string.Empty;
	
	/// <summary>
	/// Falls back to the Image on this object when Target is left empty.
	/// </summary>
	[Tooltip("If Target is not set, will use the Image component if present.")]
	public Image Target;

	private bool image_loaded = false;
	private Sprite loaded_sprite;

	void Start()
	{
		if(!Target)
		{
			//Get the Image
			Target = gameObject.GetComponent<Image>();
		}
		// Called again here because OnEnable runs before Start, when Target may not yet be found.
		OnEnable();
	}

	void OnEnable()
	{
		// Skips when nothing is set or the image is already loaded, so re-enabling does not
		// download again.
		if(Target && ImageUrl!=string.Empty && Target.isActiveAndEnabled && image_loaded == false)
		{
			StartCoroutine(_LoadImage(ImageUrl));
		}
	}

	/// <summary>
	/// Loads the image from web URL And Replaces the Current Image
	/// </summary>
	public void LoadImage(string url)
	{	
		this.ImageUrl = url;
		// Clears the flag so a new URL is loaded even after an earlier image succeeded.
		image_loaded = false;
		if(Target && Target.isActiveAndEnabled)
		{
			StartCoroutine(_LoadImage(url));
		}
	}
		
	private System.Collections.IEnumerator _LoadImage(string url)
	{
		if(!Target || image_loaded==true)
			yield break;
		
		WWW www = new WWW(url); // Start a download of the given URL
		yield return www;
		if(!string.IsNullOrEmpty(www.error))
		{
			www.Dispose();
			yield break;
		}
		
		// The texture is sized from the downloaded image, for example 256 by 128 pixels, before
		// the data is copied in.
		Texture2D downloaded = www.texture;
		Texture2D texture = new Texture2D(downloaded.width, downloaded.height, TextureFormat.DXT1,false); // Create a new Texture2D with the size of the loaded image
		Destroy(downloaded);
		www.LoadImageIntoTexture(texture); // Load it into the texture
		
		Rect rec = new Rect(0,0, texture.width, texture.height);
		// Pivot at the centre with 100 pixels per unit.
		Sprite spriteToUse = Sprite.Create(texture, rec, new Vector2(0.5f, 0.5f), 100);
		Target.sprite = spriteToUse; // Put the sprite on the target image
		if(loaded_sprite)
		{
			Destroy(loaded_sprite.texture);
			Destroy(loaded_sprite);
		}
		loaded_sprite = spriteToUse;
		
		//Clean Memory
		www.Dispose();
		www =null;
		// Set only after the sprite is assigned, so an interrupted load is retried on the next
		// enable.
		image_loaded = true;
	}
}
