/*
 * Base pickup class. ObjectAwake records the start position and puts the item in the inactive
 * state. ObjectEnable switches it to fly, where Update moves it along x at
 * movementHorizontalSpeed, and any trigger contact switches it to taken, which plays the take
 * animation and sound. ObjectDisable returns it to its start position as inactive. Subclasses
 * react to each state change through OnSetItemState, which is called before the new state is
 * stored.
 */
using UnityEngine;

public class BonusItem : ObjectEnabledByDistance {
    public float movementHorizontalSpeed;
    public enum eItemState {
        inactive = 0,
        fly      = 1,
        taken    = 2,
        undefine = -1,
    }
    /// <summary>
    /// Starts as undefine so the first SetItemState(inactive) call in ObjectAwake is not skipped by
    /// the same-state check.
    /// </summary>
    private eItemState curItemState = eItemState.undefine;
    public Animation anim;
    public AudioClip takeSound;
    
    public virtual void OnSetItemState(eItemState state) {
    } 
    
    public override void ObjectAwake() {
        base.ObjectAwake();
        // The Animation is taken from the children and must exist before SetItemState runs.
        anim = GetComponentInChildren<Animation>();
        SetItemState(eItemState.inactive);
    }
    
    void Update() {
        if (curItemState == eItemState.inactive) return;
        switch (curItemState) {
            case eItemState.fly:
                Vector3 pos = transform.position;
                pos.x += movementHorizontalSpeed*Time.deltaTime;
                transform.position = pos;
                break;
        }
    }
    
    /// <summary>
    /// Any collider entering the trigger takes the item; the same-state check keeps later contacts
    /// from repeating the take.
    /// </summary>
    public void OnTriggerEnter(Collider col) {
        SetItemState(eItemState.taken);
    }

    public void SetItemState(eItemState state) {
        if (state == curItemState) {
            return;
        }
        switch (state) {
            case eItemState.inactive:
                anim.Stop();
                break;
            case eItemState.fly:
                anim.Play("idle");
                break;
            case eItemState.taken:
                anim.Play("take");
                if (takeSound != null) {
                    SoundEnvironment.Launch3DSoundOnce(takeSound, transform.position);
                }
                break;
        }
        OnSetItemState(state);
        curItemState = state;
    }
    
    public override void ObjectEnable() {
        gameObject.SetActiveRecursively(true);
        SetItemState(eItemState.fly);
    }

    public override void ObjectDisable() {
        transform.position = startPosition;
        SetItemState(eItemState.inactive);
        base.ObjectDisable();
    }
}
