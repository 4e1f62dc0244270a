/*
 * Adjusts this object's x scale and x position once at awake to fit the camera's aspect ratio,
 * measured relative to 4:3.
 */
using UnityEngine;

public class ByScreenSetuper : MonoBehaviour
{
    public Camera               refCamera;
    public bool                 widthScaleCorrection = false;
    public eHorizontalCorrection horizontalCorrection = eHorizontalCorrection.none;

    public enum eHorizontalCorrection
    {
        none,
        left,
        right,
        byPos
    };

    private void Awake()
    {
        if(refCamera == null)
        {
            refCamera = Camera.main;
        }
        if(refCamera != null)
        {
            // This is the aspect relative to 4:3, so 4:3 gives 1 and 16:9 gives about 1.33.
            float           aspect = refCamera.aspect * 0.75f;
            if(widthScaleCorrection)
            {
                Vector3     scale = transform.localScale;
                scale.x *= aspect;
                transform.localScale = scale;
            }
            if(horizontalCorrection != eHorizontalCorrection.none && !Mathf.Approximately(aspect, 1f))
            {
                Vector3     pos = transform.position;
                // Aspect 1.33 gives floor(512 * 0.33) = 170 of outward shift; below 1 the value is
                // negative and pulls the object inward.
                float       halfW = Mathf.Floor(512f * (aspect - 1f));
                // byPos picks the side from the sign of x, so an object at exactly x 0 is not
                // moved.
                if(horizontalCorrection == eHorizontalCorrection.left || (horizontalCorrection == eHorizontalCorrection.byPos && pos.x < 0f))
                {
                    pos.x -= halfW;
                }
                else if(horizontalCorrection == eHorizontalCorrection.right || (horizontalCorrection == eHorizontalCorrection.byPos && pos.x > 0f))
                {
                    pos.x += halfW;
                }
                transform.position = pos;
            }
        }
    }
};
