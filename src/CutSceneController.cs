/*
 * Plays scripted cut scenes. StartCutScene starts the clock at 0; Update then advances timeFollow
 * each frame and fires the opacity and text fades whose times that frame crosses. Fired fades are
 * copied into a fixed pool of ten slots, and each slot's material alpha is interpolated every
 * frame until its fade ends. The static methods reach the instance through _singleton, so Awake
 * must run before any of them. A negative timeFollow means no scene is running.
 */
using UnityEngine;

public class CutSceneController : MonoBehaviour {
    /// <summary>
    /// Inspector data for one scene: an animation to play, material fades keyed to scene time, and
    /// timed text lines.
    /// </summary>
    [System.Serializable]
    public class CutSceneDescribe {
        [System.Serializable]
        public class OpacityTiming {
            public float startTime = 0;
            public float timeLength = 1.0f;
            public float startAlpha = 0;
            public float endAlpha = 1.0f;
            public Renderer render;
        }
        public Animation sceneAni;
        public OpacityTiming[] opacityTimings;
        public TextSceneDescribe sceneText;
    }
    [System.Serializable]
    public class TextSceneDescribe {
        [System.Serializable]
        public class TextString {
            public float startTime = 0;
            public float timeLength = 3.0f;
            public float fadeinTime = 1.0f;
            public float fadeoutTime = 1.0f;
            public string str = string.Empty;
            public Vector2 pos = Vector2.zero;
            public int size = 20;
            public int renderIndex;
        }
        public TextMesh textMesh1;
        public TextMesh textMesh2;
        public TextMesh textMesh3;
        public TextMesh textMesh4;
        public TextString[] texts;
    }
    public CutSceneDescribe[] cutScenes;
    int curSceneIndex;

    float timeFollow = -1;

    /// <summary>
    /// A running fade; a null mat marks the slot as free.
    /// </summary>
    [System.Serializable]
    public class ProcessingMaterials
    {
        public Material mat = null;
        public float alphaBeg = 0.0f;
        public float alphaEnd = 1.0f;
        public float startTime = 0;
        public float timeLength = 1.0f;
    }
    /// <summary>
    /// The pool has ten slots, filled in Awake; more than ten overlapping fades are dropped with a
    /// warning.
    /// </summary>
    ProcessingMaterials[] processingMaterials = new ProcessingMaterials[10];

    static CutSceneController _singleton = null;

    void Awake() {
        _singleton = this;

        for (int i = 0; i < processingMaterials.Length; ++i) {
            processingMaterials[i] = new ProcessingMaterials();
        }
    }

    void Update() {
        if (timeFollow < 0) {
            return;
        }
        // Each entry fires once, in the frame whose interval [begtime, timeFollow) contains its
        // time. A frame advancing from 0.98 to 1.01 fires an entry at 1.0, and entries at time 0
        // fire on the first frame.
        float begtime = timeFollow;
        timeFollow += Time.deltaTime;
        // Running fades are evaluated before new ones are added, so a fade added this frame is
        // evaluated only once, inside AddProcessingMaterial.
        for (int i = 0; i < processingMaterials.Length; ++i) {
            if (processingMaterials[i].mat) {
                EvaluateAlpha(processingMaterials[i]);
            }
        }

        if (cutScenes[curSceneIndex].opacityTimings != null) {
            for (int i = 0; i < cutScenes[curSceneIndex].opacityTimings.Length; ++i) {
                float stime = cutScenes[curSceneIndex].opacityTimings[i].startTime;
                if (stime >= begtime && stime < timeFollow) {
                    AddProcessingMaterial(cutScenes[curSceneIndex].opacityTimings[i]);
                }
            }
        }

        if (cutScenes[curSceneIndex].sceneText.texts != null) {
            for (int i = 0; i < cutScenes[curSceneIndex].sceneText.texts.Length; ++i) {
                float stime = cutScenes[curSceneIndex].sceneText.texts[i].startTime;
                if (stime >= begtime && stime < timeFollow) {
                    AddProcessingString(cutScenes[curSceneIndex].sceneText.texts[i], true);
                }
                // The fade-out fires at startTime + timeLength, so timeLength is counted from the
                // start of the fade-in.
                stime += cutScenes[curSceneIndex].sceneText.texts[i].timeLength;
                if (stime >= begtime && stime < timeFollow) {
                    AddProcessingString(cutScenes[curSceneIndex].sceneText.texts[i], false);
                }
            }
        }
    }

    public void AddProcessingMaterial(CutSceneDescribe.OpacityTiming descr) {
        // The first slot with a null mat is taken; when all are busy the fade is skipped.
        int free = 0;
        for (; free < processingMaterials.Length; ++free) {
            if (!processingMaterials[free].mat) {
                break;
            }
        }
        if (free >= processingMaterials.Length) {
            Debug.LogWarning(Time.time + ": ProcessingMaterial list is overflow by scene timing " + timeFollow);
            return;
        }
        processingMaterials[free].mat = descr.render.material;
        processingMaterials[free].alphaBeg = descr.startAlpha;
        processingMaterials[free].alphaEnd = descr.endAlpha;
        processingMaterials[free].startTime = descr.startTime;
        processingMaterials[free].timeLength = descr.timeLength;
        // Evaluating right away applies the alpha for the current time, because the start time has
        // already been passed this frame.
        EvaluateAlpha(processingMaterials[free]);
    }

    public void AddProcessingString(TextSceneDescribe.TextString descr, bool isFadein) {
        CutSceneDescribe.OpacityTiming rez = new CutSceneDescribe.OpacityTiming();
        TextMesh passText = null;
        switch (descr.renderIndex) {
            case 0:
                passText = cutScenes[curSceneIndex].sceneText.textMesh1;
                break;
            case 1:
                passText = cutScenes[curSceneIndex].sceneText.textMesh2;
                break;
            case 2:
                passText = cutScenes[curSceneIndex].sceneText.textMesh3;
                break;
            case 3:
                passText = cutScenes[curSceneIndex].sceneText.textMesh4;
                break;
        }
        rez.render = passText.renderer;
        // Only the fade-in writes the text, size and position, so the fade-out fades whatever that
        // mesh shows by then. The position adds pos to the parent's x and y and keeps the mesh's
        // own z.
        if (isFadein) {
            passText.text = descr.str;
            passText.characterSize = descr.size;
            passText.transform.position = new Vector3(descr.pos.x + passText.transform.parent.position.x, descr.pos.y + passText.transform.parent.position.y, passText.transform.position.z);
            rez.startAlpha = 0;
            rez.endAlpha = 1.0f;
            rez.startTime = descr.startTime;
            rez.timeLength = descr.fadeinTime;
        } else {
            rez.startAlpha = 1.0f;
            rez.endAlpha = 0.0f;
            rez.startTime = descr.startTime + descr.timeLength;
            rez.timeLength = descr.fadeoutTime;
        }
        AddProcessingMaterial(rez);
    }

    void EvaluateAlpha(ProcessingMaterials processing) {
        // This is the elapsed fraction of the fade. For example, startTime 2, timeLength 0.5 and
        // timeFollow 2.25 give 0.5, an alpha halfway between alphaBeg and alphaEnd. Before
        // startTime the color is not written.
        float pathAlpha = (timeFollow - processing.startTime) / processing.timeLength;
        if (pathAlpha < 0) {
            pathAlpha = 0;
        } else if (pathAlpha >= 1.0f) {
            Color curColor = processing.mat.color;
            curColor.a = processing.alphaEnd;
            processing.mat.color = curColor;
            // The exact end alpha is written before mat is cleared to free the slot, so the fade
            // never stops short of alphaEnd.
            processing.mat = null;
        } else {
            Color curColor = processing.mat.color;
            curColor.a = Mathf.Lerp(processing.alphaBeg, processing.alphaEnd, pathAlpha);
            processing.mat.color = curColor;
        }
    }

    public static void StartCutScene() {
        if (_singleton.cutScenes!=null && _singleton.cutScenes.Length>0) {
            _singleton.timeFollow = 0;
            _singleton.curSceneIndex = 0;
            if (_singleton.cutScenes[_singleton.curSceneIndex].sceneAni) {
                _singleton.cutScenes[_singleton.curSceneIndex].sceneAni.Play();
            }
        }
        // The intro movie plays even when no scene is configured.
        IngameVideoPlayer.PlayMovie("intro");
    }
    public static void StopCutScene() {
        if (_singleton.cutScenes!=null && _singleton.curSceneIndex<_singleton.cutScenes.Length && _singleton.cutScenes[_singleton.curSceneIndex].sceneAni) {
            _singleton.cutScenes[_singleton.curSceneIndex].sceneAni.Stop();
        }
        _singleton.timeFollow = -1;
        // Clearing every slot stops the running fades where they are; the materials keep their
        // current alpha.
        for (int i = 0; i < _singleton.processingMaterials.Length; ++i) {
            _singleton.processingMaterials[i].mat = null;
        }
        IngameVideoPlayer.StopMovie();
    }

    public static bool IsFinishedCutScene() {
        // This returns false only while the movie is playing and either no scene runs or the
        // scene's animation is still playing. An out-of-range index or a missing animation counts
        // as finished.
        if (_singleton.timeFollow >= 0) {
            if (_singleton.curSceneIndex < 0 || _singleton.curSceneIndex >= _singleton.cutScenes.Length) {
                return true;
            }
            if (_singleton.cutScenes[_singleton.curSceneIndex].sceneAni == null) {
                return true;
            }
            if (!_singleton.cutScenes[_singleton.curSceneIndex].sceneAni.isPlaying) {
                return true;
            }
        }
        if (!IngameVideoPlayer.IsPlaying()) {
            return true;
        }
        return false;
    }
}
