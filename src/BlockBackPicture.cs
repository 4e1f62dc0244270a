/*
 * On Awake, when a main camera exists, multiplies this object's local scale by a size derived from
 * the camera's pixel width and height.
 */
using UnityEngine;

public class BlockBackPicture : MonoBehaviour 
{
    void Awake()
    {
        if (Camera.main != null)
        {
            Camera mainCamera = Camera.main;

            Vector3 scaleValue = transform.localScale;

            // The camera's pixel sizes are floats: 1920 / 1080 gives 1.78, times 0.75 is 1.33.
            Vector3 desiredLocalSize = new Vector3(mainCamera.pixelWidth / mainCamera.pixelHeight * 3.0f / 4.0f, 1f, 1f);
            // InverseTransformDirection applies only the inverse rotation, so the ratio lands on
            // whichever local axis faces world x.
            Vector3 localScale = transform.InverseTransformDirection(desiredLocalSize);

            localScale.x *= scaleValue.x;
            localScale.y *= scaleValue.y;
            localScale.z *= scaleValue.z;

            transform.localScale = localScale;
        }
    }
}
