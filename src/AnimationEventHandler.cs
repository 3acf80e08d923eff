/*
 * Turns animation callbacks into sounds, camera-shake events and footstep trails. Awake caches the
 * Water layer mask and the parent ICombatEntity, which Footstep needs to choose between a water
 * effect and a dust effect.
 */
using UnityEngine;

public class AnimationEventHandler : MonoBehaviour {

    private int mWaterLayerMask;
    /// <summary>
    /// Found once in Awake by searching this object and its parents, then compared by reference
    /// against Game.instance.player in Footstep.
    /// </summary>
    private ICombatEntity owner;

    //SFX
    const string sfx_footstep = "sfx_footstep";
    const string sfx_water_splash = "sfx_water_splash";
    const string sfx_roll = "sfx_roll";
    const string sfx_slash = "sfx_slash";
    

    // Use this for initialization
    void Awake() {
        mWaterLayerMask = LayerMask.GetMask(new string[] { "Water" });
        owner = GetComponentInParent<ICombatEntity>();
    }

    //should really only be used for player (or other boss type enemies)
    public void CameraShake(string strength) {
        Game.gameStream.Publish(new GBCameraEvent() {
            type = GBCameraEvent.EventType.Shake,
            info = new GBCameraEvent.EventInfo() {
                strength = strength,
            }
        });
    }

    public void PlaySound(string id) {
        Game.instance.audioManager.PlayEffect(id);
    }

    public void PlayChime(string id) {
        Game.instance.audioManager.PlayChime(id);
    }

    public void Footstep() {
        // Footsteps of any entity other than the player produce no sound or trail.
        if(owner == Game.instance.player) {
            // The test uses the player's stored world-map position, not this object's transform,
            // so any collider on the Water layer at that point counts as water.
            var overlap = Physics2D.OverlapPoint(Game.instance.gameData.player.worldmap.position.Value, mWaterLayerMask);
            if(overlap != null) {
                VFXSystem.current.PlayTrail(VFXSystem.VFXTrail.WaterSplash, Game.instance.player);
                Game.instance.audioManager.PlayEffect(sfx_water_splash);
            }
            else {
                VFXSystem.current.PlayTrail(VFXSystem.VFXTrail.Dust, Game.instance.player);
                Game.instance.audioManager.PlayEffect(sfx_footstep);
            }
        }
    }

    public void Roll() {
        Game.instance.audioManager.PlayEffect(sfx_roll);
    }

    public void Slash() {
        Game.instance.audioManager.PlayEffect(sfx_slash);
    }

    public void Takeoff() { }

    public void Land() {
        // Landing reuses the roll sound effect.
        Game.instance.audioManager.PlayEffect(sfx_roll);
    }

}
