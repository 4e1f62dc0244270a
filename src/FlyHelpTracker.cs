/*
 * Caches the player in Awake, so PlayerController.instance must already be set. Update iterates
 * trackPointsList only while the player's x is strictly between leftBoundX and rightBoundX.
 */
using UnityEngine;

public class FlyHelpTracker : MonoBehaviour {
    [System.Serializable]
    public class TrackPoint {
        public Vector2 pos = Vector2.zero;
        public float   radius = 1.0f;
        public float   power  = 1.0f;
    }
    public TrackPoint[] trackPointsList;
    public float leftBoundX;
    public float rightBoundX;

    PlayerController refPlayer;
    Transform refPlayerTransform;

    void Awake() {
        refPlayer           = PlayerController.instance;
        refPlayerTransform  = refPlayer.transform;
    }
    
    void Update() {
        if (refPlayerTransform.position.x <= leftBoundX || refPlayerTransform.position.x >= rightBoundX) return;
        for (int i = 0; i < trackPointsList.Length; i++) {
        }
    }
}
