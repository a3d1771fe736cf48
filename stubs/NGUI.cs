// Stand-in for the NGUI widgets that the game's screens use: widgets keep their colour and text,
// a button calls its onClick when clicked, a tween fades its widget's alpha. Nothing is drawn.
using System;
using UnityEngine;

public class UIWidget : MonoBehaviour {
    public Color color = Color.white;
}

public class UISprite : UIWidget {
}

public class UILabel : UIWidget {
    public string text = "";
}

public class UIButton : MonoBehaviour {
    public Action onClick;
}

public class TweenAlpha : MonoBehaviour {
    private float _factor;

    public float from = 1f;
    public float to = 0f;
    public float duration = 1f;

    public void ResetToBeginning() {
        _factor = 0f;
        Apply();
    }

    public void PlayForward() {
        enabled = true;
    }

    private void Update() {
        _factor = Mathf.Clamp(_factor + Time.deltaTime / duration, 0f, 1f);
        Apply();
        if (_factor >= 1f) {
            enabled = false;
        }
    }

    private void Apply() {
        UIWidget widget = GetComponent<UIWidget>();
        widget.color = new Color(widget.color.r, widget.color.g, widget.color.b, from + (to - from) * _factor);
    }
}

public static class NGUITools {
    public static void SetActive(GameObject go, bool state) {
        go.SetActive(state);
    }

    public static void SetActiveSelf(GameObject go, bool state) {
        if (go.activeSelf != state) {
            go.SetActive(state);
        }
    }
}
