/*
 * Floor tile that holds a static collectible and collapses under the player. Entering plays crack
 * animations, a sound and particles; leaving plays fall animations and hands the tile to physics.
 * Once it drops below y = -3 it destroys itself. Start asks the quest handler for the collectible
 * prefab, so the active handler must be a FallingTilesQuestHandler or the cast throws.
 */
using UnityEngine;

public class DroppingTreasureTile : SpecialTile {

    private Animation[] animations;
    private ParticleSystem particleSystem;
    public string crackSound;
    public string fallSound;


    /// <summary>
    /// The added Rigidbody stays kinematic, so the tile holds still until PlayerExitedTile releases
    /// it.
    /// </summary>
    private void Awake() {
        gameObject.AddComponent<Rigidbody>();
        rigidbody.isKinematic = true;
        animations = transform.FindComponents<Animation>();
        particleSystem = transform.FindComponent<ParticleSystem>();
    }

    /// <summary>
    /// Each Animation plays the name plus '_' plus the last character of its own object's name, so
    /// an object whose name ends in "2" plays "floor_crack_2".
    /// </summary>
    private void PlayAnimation(string name) {
        foreach (Animation anim in animations) {
            string animName = name;
            string suffix = anim.name.Substring(anim.name.Length - 1);
            animName += '_' + suffix;
            anim.Play(animName);
        }
    }

    private void Start() {
        string prefabName = ((FallingTilesQuestHandler)EpicData.epicInstance.GetQuestHandler()).GetNextCollectible();
        float height = 0.3f;
        // The collectible is spawned 0.3 above the tile and marked static, so it stays in place
        // while the tile is still standing.
        GameObject go = ObjectPool.Instantiate(prefabName, transform.position + new Vector3(0f, height, 0f), Quaternion.identity);
        go.GetComponent<Collectible>().isStatic = true;
        go.GetComponent<Collectible>().SetDefaultRotation();
    }

    public override void EntityEntered(Entity entity) {
        if (entity is GameCharacter && (entity as GameCharacter).isPlayerCharacter) {
            PlayerEnteredTile();
        }
        base.EntityEntered(entity);
    }
    public override void EntityExited(Entity entity, bool destroyed) {
        if (entity is GameCharacter && (entity as GameCharacter).isPlayerCharacter) {
            PlayerExitedTile();
        }
        base.EntityExited(entity, destroyed);
    }

    private void PlayerEnteredTile() {
        PlayAnimation("floor_crack");
        SoundManager.PlaySound(gameObject, crackSound, false, 0f);
        particleSystem.Play();
    }

    private void PlayerExitedTile() {
        PlayAnimation("floor_fall");
        SoundManager.PlaySound(gameObject, fallSound, false, 0f);
        rigidbody.isKinematic = false;
        rigidbody.WakeUp();
    }

    private void Update() {
        if (transform.position.y < -3) {
            Destroy(gameObject);
        }
    }

}
