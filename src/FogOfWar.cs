/*
 * Builds a size-by-size Alpha8 texture in Start, with every pixel at zero alpha.
 */
using UnityEngine;

public class FogOfWar: MonoBehaviour {
	public int size;
	Texture2D fowTexture;
	Color32[] pixels;
	void Start() {
		fowTexture = new Texture2D( size , size , TextureFormat.Alpha8 , false );
		pixels = new Color32[ size * size ];
		pixels.Memset( new Color32( 0 , 0 , 0 , 0 ) );
		fowTexture.SetPixels32( pixels );
		fowTexture.Apply();
	}

	void Update() {

	}
}
