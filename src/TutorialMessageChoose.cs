/*
 * Offers two clickable pictures, one per control scheme, on top of the base tutorial message. A
 * mouse click inside either picture sets the input style and saves settings, and KeyIsPressed
 * returns chooseComplete, so the base Update then dismisses the message. The second renderer
 * cycles its own frame list whenever the base steps a frame, and the score counter is hidden while
 * the message is up.
 */
using UnityEngine;

public class TutorialMessageChoose : TutorialMessage
{

    public MeshRenderer refOtherRender;
    public Texture2D backOtherTexture;
    public TextAsset[]    backOtherList;
    private int     backOtherFrame;
    private    bool chooseComplete;

    public override void ShowMessage() {
        base.ShowMessage(); 

        // Reset on each show so a choice from an earlier showing does not dismiss this one at
        // once.
        chooseComplete = false;

        if (refOtherRender != null) {
            backOtherFrame = 0;
            if (backOtherList != null && backOtherList.Length > 0) {
                GUtils.LoadPictImage(refOtherRender, backOtherList[0], ref backOtherTexture);
                backOtherFrame = 0;
            }
            refOtherRender.gameObject.SetActiveRecursively(true);
        }

        GuiGameHud.instance.scoreCounter.gameObject.active = false;
    }

    public override void HideMessage() {
        base.HideMessage();
        // Hidden tutor screen!
        if (refOtherRender != null) {
            refOtherRender.gameObject.SetActiveRecursively(false);
        }
        GuiGameHud.instance.scoreCounter.gameObject.active = true;

    }

    protected override void NextAnimFrame() {
        base.NextAnimFrame();

        backOtherFrame++;
        if (backOtherFrame >= backOtherList.Length) {
            backOtherFrame = 0;
        }

        // Called only when the base frame timer steps, which needs a non-empty backPictList;
        // backOtherList must then be non-empty as well.
        GUtils.LoadPictImage(refOtherRender, backOtherList[backOtherFrame], ref backOtherTexture);
    }
    
    public override void Update() {
        base.Update();

        // The click is tested after base.Update has already polled KeyIsPressed, so dismissal
        // happens on the following frame. If both pictures contain the point, the second choice
        // (acceleration) is the one saved.
        if (isUpdating) {
            if (Input.GetMouseButtonDown(0)) {
                if (IsInsideRender(refMessageRender, Input.mousePosition)) {
                    chooseComplete = true;

                    ChooseControl(true);
                }
                if (IsInsideRender(refOtherRender, Input.mousePosition)) {
                    chooseComplete = true;

                    ChooseControl(false);
                }
            }
        }
    }

    /// <summary>
    /// true selects virtual buttons, false selects eisAcceleration2; the setting is written out
    /// immediately.
    /// </summary>
    private void ChooseControl(bool isButton) {
        GameInput.inputStyle = (isButton) 
                        ? eInputStyle.eisVirtualButtons
                        : eInputStyle.eisAcceleration2;

        GameDataStorage.SaveGameSettings();
    }

    /// <summary>
    /// Turns the GUI camera's click ray into the mesh's local space, so the local bounds test
    /// accounts for the object's position, rotation and scale. Returns false when the renderer,
    /// filter or mesh is absent.
    /// </summary>
    private bool IsInsideRender(MeshRenderer mr, Vector2 scrPos) {
        if (mr == null)
            return false;

        MeshFilter mf = mr.GetComponent<MeshFilter>();
        if (mf == null)
            return false;
        
        if (mf.mesh == null)
            return false;

        Camera refCamera = GuiGameHud.instance.camera;

        Ray clickRay = refCamera.ScreenPointToRay(scrPos);
        clickRay.origin = mf.transform.InverseTransformPoint(clickRay.origin);
        clickRay.direction = mf.transform.InverseTransformDirection(clickRay.direction);

        return mf.mesh.bounds.IntersectRay(clickRay);
    }

    protected override bool KeyIsPressed() {
        return chooseComplete;
    }
}
