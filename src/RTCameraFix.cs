/*
 * Sets the camera's aspect ratio from the size of its render texture when it starts, in edit mode
 * as well.
 */
using UnityEngine;
 
[ExecuteInEditMode]
[RequireComponent (typeof (Camera))]
public class RTCameraFix : MonoBehaviour
{
	private void Start ()
	{
		var cam = GetComponent<Camera>();
		if (cam.targetTexture)
		{
			Vector2 texelSize = cam.targetTexture.texelSize;
			// texelSize is (1/width, 1/height), so y/x equals width/height; a 512x256 texture
			// gives an aspect of 2.
			cam.aspect = texelSize.y / texelSize.x;
		}
	}
}
