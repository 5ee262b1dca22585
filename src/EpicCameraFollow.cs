/*
 * Moves or turns the main camera to follow a transform, blended toward the current room's camera
 * midpoint by the room's cameraMultiplier. In Translate mode the camera keeps a fixed offset,
 * which is measured once and shared across rooms, and its height stays fixed. In Rotate mode the
 * camera only looks at the blended point and keeps its roll. CenterOnTarget changes what is
 * followed, and ResetCamera puts this object back where the last instance awoke.
 */
using UnityEngine;

public class EpicCameraFollow : MonoBehaviour {
    public static EpicCameraFollow instance;
    
    public enum FollowType {
        Translate,
        Rotate
    };
    
    public FollowType followType;
    private Transform camTransform;
    private Transform myTransform;
    private float originalAngle;
    
    public bool panX = true;
    public bool panY = true;
    
    private void Awake() {
        instance = this;
        originalPos = transform.position;
    }
    
    /// <summary>
    /// Static, so the camera offset from the point followed in the first scene carries over to
    /// later rooms.
    /// </summary>
    private static Vector3? distance;
    /// <summary>
    /// Written by every Awake, so ResetCamera returns to the position of the most recently awakened
    /// instance.
    /// </summary>
    private static Vector3 originalPos;
    
    /// <summary>
    /// Passing null goes back to following this object itself.
    /// </summary>
    public void CenterOnTarget(Transform target) {
        if (target != null) {
            myTransform = target;
        } else {
            myTransform = transform;
        }
    }

    private void Start() {
        camTransform = GameObject.FindWithTag("MainCamera").transform;
        myTransform = transform;
        originalAngle = myTransform.rotation.eulerAngles.z;
        if (distance == null) {
            // The offset is measured only while still null, so later rooms reuse the first room's
            // value even if their midpoint or multiplier differ.
            distance = camTransform.position - Vector3.Lerp(myTransform.position, EpicLevel.currentRoom.cameraMidPoint, EpicLevel.currentRoom.cameraMultiplier);
        }
    }
    
    public void ResetCamera() {
        transform.position = originalPos;
    }
    
    private Transform centerOnTarget;

    private void LateUpdate() {
        float multiplier = EpicLevel.currentRoom.cameraMultiplier;
        // A multiplier of 0 follows the target, 1 holds on the room midpoint, and 0.5 stays
        // halfway between them.
        Vector3 centerPosition = Vector3.Lerp(myTransform.position, EpicLevel.currentRoom.cameraMidPoint, multiplier);
        if (followType == FollowType.Rotate) {
            camTransform.LookAt(centerPosition);
            Vector3 rotation = camTransform.rotation.eulerAngles;
            // originalAngle is taken from the followed object's z rotation in Start and is forced
            // onto the camera's roll each frame.
            rotation.z = originalAngle;
            camTransform.rotation = Quaternion.Euler(rotation);
        } 
        if (followType == FollowType.Translate) {
            Vector3 targetPosition = centerPosition + distance.Value;
            // The camera's height never changes; panX freezes x, and panY freezes the ground-plane
            // z axis.
            targetPosition.y = camTransform.position.y;
            if (!panX) {
                targetPosition.x = camTransform.position.x;
            }
            if (!panY) {
                targetPosition.z = camTransform.position.z;
            }
            camTransform.position = targetPosition;
        }
    }
}
