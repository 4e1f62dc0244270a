/*
 * On entering the trigger, copies its skin-enabled flags into LevelAttributes, switches the player
 * to startSkin and sets or clears the dying state. A one-second lockout, counted down in Update,
 * ignores repeat entries.
 */
using UnityEngine;

// Use this sc to switch skin when manyind's catched
public class SkinSwitcherTrigger : MonoBehaviour 
{
    public EPlayerSkin startSkin = EPlayerSkin.Boar;
    public bool manIsDying;
    public bool[] skinEnabled = new bool[]{true, true, true, false, true};

    private float disableTriggerTimeLeft;

    void OnTriggerEnter(Collider other)
    {
        if (disableTriggerTimeLeft > 0f)
            return;
        // The lockout starts before the Ghost check, so an entry while the player is a Ghost also
        // blocks entries for a second.
        disableTriggerTimeLeft = 1.0f;

        LevelAttributes levelAtt = LevelAttributes.instance;

        if (levelAtt.PlayerSkin == EPlayerSkin.Ghost)
            return;

        // Copies as many flags as this array holds, so the level's array must be at least that
        // long.
        for (int i = 0; i < skinEnabled.Length; i++)
        {
            levelAtt.skinEnabled[i] = skinEnabled[i];
        }

        if (startSkin >= 0 && startSkin < EPlayerSkin.Max)
        {
            PlayerController.instance.ChangeSkin(startSkin);
        }

        if (manIsDying)
        {
            PlayerController.instance.SetPlayerState(EPlayerState.manDying);
            levelAtt.isManDying = true;
        }
        else if (levelAtt.isManDying)
        {
            // A non-dying trigger returns the player to running only when the level was flagged as
            // dying.
            levelAtt.isManDying = false;
            PlayerController.instance.SetPlayerState(EPlayerState.manRun);
        }
    }

    void Update()
    {
        if (disableTriggerTimeLeft > 0f)
            disableTriggerTimeLeft -= Time.deltaTime;
    }
}
