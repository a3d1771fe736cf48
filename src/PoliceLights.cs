/*
 * Blinks a police car's light bar while it is switched on. TurnOn and TurnOff set every assigned
 * light active or inactive and set a flag. Update toggles two light groups on their own intervals,
 * with even and odd indices in opposite states so that neighbouring lights alternate.
 */
using UnityEngine;
using System;

public class PoliceLights : MonoBehaviour {
    public GameObject[] lights;
    public GameObject[] littleLights;
    public float lightsBlinkInterval = 0.05f;
    public float littleLightsblinkInterval = 0.2f;

    private float _lastTime;
    private float _lastLittleTime;
    private bool _odd;
    private bool _oddLittle;
    private bool _turnOn;

    private void Start() {
        TurnOff();
    }

    private void Update() {
        Action();
    }

    public void TurnOff() {
        foreach (GameObject go in lights) {
            if (go) {
                go.SetActive(false);
            }
        }

        foreach (GameObject go in littleLights) {
            if (go) {
                go.SetActive(false);
            }
        }

        _turnOn = false;
    }

    public void TurnOn() {
        foreach (GameObject go in lights) {
            if (go) {
                go.SetActive(true);
            }
        }

        foreach (GameObject go in littleLights) {
            if (go) {
                go.SetActive(true);
            }
        }

        _turnOn = true;
    }

    private void Action() {
        if (!_turnOn) {
            return;
        }

        // Zero marks an idle timer; it restarts on the frame after each toggle, so one period is
        // the interval plus up to one frame.
        if (_lastTime == 0) {
            _lastTime = Time.time;
        }
        // Unassigned entries are skipped, as in TurnOn and TurnOff.
        if (Time.time - _lastTime > lightsBlinkInterval) {
            for (int i = 0; i < lights.Length; i++) {
                if (!lights[i]) {
                    continue;
                }
                // With _odd false, four lights go on, off, on, off; the next toggle swaps them.
                if (i % 2 == 0) {
                    lights[i].SetActive(!_odd);
                } else {
                    lights[i].SetActive(_odd);
                }

            }

            _odd = !_odd;
            _lastTime = 0;
        }

        if (_lastLittleTime == 0) {
            _lastLittleTime = Time.time;
        }
        // The little lights repeat the same scheme with their own timer, interval and phase.
        if (Time.time - _lastLittleTime > littleLightsblinkInterval) {
            for (int i = 0; i < littleLights.Length; i++) {
                if (!littleLights[i]) {
                    continue;
                }
                if (i % 2 == 0) {
                    littleLights[i].SetActive(!_oddLittle);
                } else {
                    littleLights[i].SetActive(_oddLittle);
                }

            }

            _oddLittle = !_oddLittle;
            _lastLittleTime = 0;
        }
    }
}
