/*
 * Scrolls the renderer's main texture offset by scrollSpeed each frame, wrapping or clamping each
 * axis at 1, and can start from a random offset.
 */
using UnityEngine;

public class AnimateUVs : MonoBehaviour {
    public Vector2 scrollSpeed;
    public bool loop;
    public bool randomizeStartPosition;
    Material myMaterial;
    Vector2 currentOffset;

    void Awake() {
        myMaterial = renderer.material;
        // Only axes that actually scroll get a random start between 0 and 1.
        if (randomizeStartPosition) {
            if (scrollSpeed.x != 0)
                currentOffset.x = Random.value;

            if (scrollSpeed.y != 0)
                currentOffset.y = Random.value;
        }
    }
    void Update() {
        currentOffset += scrollSpeed * Time.deltaTime;
        currentOffset.x = CapOrLoop(currentOffset.x);
        currentOffset.y = CapOrLoop(currentOffset.y);
        myMaterial.mainTextureOffset = currentOffset;
    }

    /// <summary>
    /// With loop, 1.25 becomes 0.25; without it, the value is held at 1. Values below 1 come back
    /// unchanged.
    /// </summary>
    float CapOrLoop(float f) {
        if (f >= 1) {
            if (loop)
                f--;
            else
                f = 1;
        }
        return f;
    }
}
