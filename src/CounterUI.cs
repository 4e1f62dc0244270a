/*
 * Shows an integer counter on a TextMesh and animates each change. SetCounter starts a pulse
 * lasting pulseTime seconds. During the pulse, Update shrinks the text from pulsedScale back to
 * normalScale while the shown number counts toward the target. Awake must run first, because it
 * caches the transform, the reciprocal time and the scale range that Update relies on.
 */
using UnityEngine;

public class CounterUI : MonoBehaviour {
    public string prefixString = "Score: ";
    public string postfixString = string.Empty;
    public int startCounter = 0;
    public float pulseTime = 0.7f;
    public float normalScale = 1.0f;
    public float pulsedScale = 1.2f;

    int curCounter;
    int curShowingCounter;
    int prevShowingCounter;
    float pulseTimeMul = 1.43f;
    float pulseTimeLeft = -1;
    public TextMesh refText;
    float scaleAddition;
    Transform refTransform;
    int addVal;
    int begVal;

    void Awake() {
        if (!refText) {
            refText = GetComponent<TextMesh>();
        }
        refTransform = transform;
        curCounter = startCounter;
        curShowingCounter = startCounter;
        // The reciprocal replaces the field's default, so Update can map remaining time to 0..1
        // with one multiplication.
        pulseTimeMul = 1 / pulseTime;
        scaleAddition = pulsedScale - normalScale;

        refTransform.localScale = Vector3.one * normalScale;
        UpdateCounterView();
    }
    void Update() {
        if (pulseTimeLeft >= 0) {
            pulseTimeLeft -= Time.deltaTime;
            if (pulseTimeLeft <= 0) {
                refTransform.localScale = Vector3.one * normalScale;
                pulseTimeLeft = -1;
                curShowingCounter = curCounter;
            } else {
                // pulseVal falls from 1 at the start of the pulse to 0 at its end. With pulseTime
                // 0.7 and 0.35 s left it is 0.5, which gives a scale of 1.1 with the default
                // scales.
                float pulseVal = Mathf.Clamp01(pulseTimeLeft * pulseTimeMul);
                refTransform.localScale = Vector3.one * (normalScale + scaleAddition * pulseVal);
                curShowingCounter = begVal + Mathf.FloorToInt((1 - pulseVal) * addVal);
            }
            if (prevShowingCounter != curShowingCounter) {
                prevShowingCounter = curShowingCounter;
                UpdateCounterView();
            }
        }
    }
    void UpdateCounterView() {
        if (refText) {
            refText.text = prefixString + curShowingCounter + postfixString;
        }
    }
    public void SetCounter(int count) {
        if (curCounter != count) {
            curCounter = count;
            // The shown value moves one step toward the target at once, so a change of 1 appears
            // immediately. The rest of the change is spread over the pulse: going from 10 to 15
            // shows 11 first, then addVal 4 counts up to 15.
            if (curCounter > curShowingCounter) {
                ++curShowingCounter;
            } else if (curCounter < curShowingCounter) {
                --curShowingCounter;
            }
            addVal = curCounter - curShowingCounter;
            begVal = curShowingCounter;
            pulseTimeLeft = pulseTime;
        }
    }

    public void AddCounter(int amount) {
        SetCounter(curCounter + amount);
    }

    public int GetCounter() {
        return curCounter;
    }
}
