/*
 * Treats all police cars found in the scene as one team and decides how the chase ends. A car's
 * trigger calls BeginTeamPersuit, which records the target and starts every enabled car. Update
 * then derives a team state from the cars' radius checks and two timers, repaths cars through a
 * staggered coroutine and tints an on-screen marker by state. An escape returns every car to its
 * start pose, and an arrest freezes the target and halts the cars.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PoliceTeamAI : MonoBehaviour {
    [Tooltip("demora al realizar cálculos de equipo")]
    public float teamRepathDelay = 1.0f;
    [Tooltip("demora al realizar cálculos de policia individualmente, usado al recorrer el listado de policías")]
    public float policeRepathDelay = 1.0f;
    [Tooltip("umbral de diferencua entre destinos")]
    public float predictedDesinationThreshold = 0.15f;
    [Tooltip("layers perseguibles")]
    public LayerMask persuitCollisionMask;
    [Tooltip("demora de reacción de la policia al chocar")]
    public float reactingDelay = 1f;
    [Tooltip("radio de escape")]
    public float escapingRadius = 30f;
    [Tooltip("tiempo necesario para escapar después de salir del radio de escape")]
    public float escapingTime = 30f;
    [Tooltip("radio de arresto")]
    public float catchingRadius = 15f;
    [Tooltip("tiempo para el arresto si está dentro del radio")]
    public float catchingTime = 10f;
    [Tooltip("velocidad mínima a partir del cual se comienza a contar el tiempo de arresto dentro del radio de arresto")]
    public float catchingVelocityThreshold = 5f;
    [Tooltip("distancia mínima para espawnear un policia trabado")]
    public float spawnDistanceToTarget = 20f;
    [Tooltip("tiempo de predicción en el cálculo de destino")]
    public float precictionTime = 0.5f;
    [Tooltip("intervalo de intermitencia")]
    public float scapingBlinkInterval = 0.05f;
    [Tooltip("")]
    public GUIGameLogic guiGameLogic;
    [Tooltip("textura del indicador de persecución")]
    public UISprite texturePoliceStateMark;
    /// <summary>
    /// Squared in Start from the public values so PoliceAI can compare sqrMagnitude directly; for
    /// example, escapingRadius 30 gives 900.
    /// </summary>
    [HideInInspector] public float sqrEscapingRadius;
    [HideInInspector] public float sqrCatchingRadius;
    [HideInInspector] public float sqrPredictedDesinationThreshold;
    [HideInInspector] public PersuitState state;
    [HideInInspector] public List<PoliceAI> policeCars;

    private GameObject _target;
    /// <summary>
    /// The timers hold the Time.time at which a countdown began, with zero meaning not running.
    /// </summary>
    private float _startEscapingTimer;
    private float _startCatchingTimer;
    private float _sqrCatchingVelocityThreshold;
    private float _blinkTimer;
    private Color _alphaInactive;

    private void Start() {
        policeCars = new List<PoliceAI>();
        // Only cars present when Start runs are registered, and this list is the team for all
        // later checks.
        policeCars.AddRange(FindObjectsOfType<PoliceAI>());
        if (policeCars.Count == 0) {
            Debug.LogError("No hay policias en la escena");
        }
        sqrEscapingRadius = escapingRadius * escapingRadius;
        sqrCatchingRadius = catchingRadius * catchingRadius;
        sqrPredictedDesinationThreshold = predictedDesinationThreshold * predictedDesinationThreshold;
        _sqrCatchingVelocityThreshold = catchingVelocityThreshold * catchingVelocityThreshold;
        _alphaInactive = new Color(1, 1, 1, 0.3f);
        NGUITools.SetActive(texturePoliceStateMark.gameObject, true);
    }

    private void Update() {
        // Any persecuting car puts the team into a chase; with none, the state falls back to
        // Normal.
        if (policeCars.Any(p => p.IsPersecuiting())) {
            state = PersuitState.Persuiting;
            // Escaping begins when no car has the target within escapingRadius, and cars without a
            // target count as outside. After escapingTime seconds out of range, for example 30,
            // the state becomes Escaped; any car back in range clears the timer.
            if (policeCars.All(p => !p.IsTargetInEscapingRadius())) {
                if (_startEscapingTimer == 0) {
                    _startEscapingTimer = Time.time;
                }       
                state = PersuitState.Escaping;        
                if (Time.time - _startEscapingTimer > escapingTime) {
                    state = PersuitState.Escaped;
                }   
            } else if (_startEscapingTimer > 0) {
                _startEscapingTimer = 0;
            }

            // Checked after the escape branch, so Arresting or Arrested overrides Escaping. The
            // arrest clock runs only while some car is within catchingRadius and the target moves
            // slower than catchingVelocityThreshold (5, compared as 25 squared). Speeding up or
            // leaving the radius clears it.
            if (policeCars.Any(p => p.IsTargetInCatchingRadius())) {
                if (_target.rigidbody.velocity.sqrMagnitude < _sqrCatchingVelocityThreshold) {
                    if (_startCatchingTimer == 0) {
                        _startCatchingTimer = Time.time;
                    }
                    state = PersuitState.Arresting;                    
                    if (Time.time - _startCatchingTimer > catchingTime) {
                        state = PersuitState.Arrested;
                    }    
                } else if (_startCatchingTimer > 0) {
                    _startCatchingTimer = 0;
                }
            } else if (_startCatchingTimer > 0) {
                _startCatchingTimer = 0;
            }
        } else {
            state = PersuitState.Normal;
        }

        // ResetPersuit sets Normal in this same frame, so the marker below is drawn for Normal
        // rather than Escaped.
        if (state == PersuitState.Escaped) {
            Manager.Instance.gameLogic.guiLogic.ShowSuccessfullyEscaped();
            ResetPersuit();
        } else if (state == PersuitState.Arrested) {
            // Arrested clears every car's target, so no car is persecuting and the next frame's
            // state is Normal.
            Arrested();
        }

        StartCoroutine(UpdatePersuit());
        UpdateTexturePoliceStateMark();
    }

    public void BeginTeamPersuit(GameObject target) {
        _target = target;
        Manager.Instance.gameLogic.guiLogic.RestartEscapeModeGUI();
        foreach (PoliceAI policeAI in policeCars) {
            // Disabled PoliceAI components are skipped, so they neither chase nor receive a
            // target.
            if (policeAI.enabled) {
                policeAI.BeginPersuit(target);
            }
        }
    }

    private IEnumerator UpdatePersuit() {
        // Waits teamRepathDelay, then policeRepathDelay before each persecuting car. With both at
        // 1 and three pursuers, their destinations update 2, 3 and 4 seconds after the pass
        // starts.
        yield return new WaitForSeconds(teamRepathDelay);
        foreach (PoliceAI police in policeCars) {
            if (police.IsPersecuiting()) {
                yield return new WaitForSeconds(policeRepathDelay);
                police.UpdateDestination();
            }
        }
    }

    private void UpdatePoliceAIAproachRole() {
        foreach (PoliceAI police in policeCars) {
            if (!police.IsTargetInCatchingRadius()) {
                police.aproachRole = PoliceAIAproachRole.Normal;
                continue;
            }
                
            if (Mathf.Abs(police.signedAngleToTarget) < 90f) {
                if (!policeCars.Any(p => p.aproachRole == PoliceAIAproachRole.Right) && !policeCars.Any(p => p.aproachRole == PoliceAIAproachRole.Left)) {
                    if (police.signedAngleToTarget >= 0) {
                        Ray rayRight = new Ray(_target.transform.position, _target.transform.right);
                        if (!Physics.Raycast(rayRight, police.halfSizes.x * 3, ~LayerMask.GetMask("PoliceTarget"))) {
                            police.aproachRole = PoliceAIAproachRole.Right;
                        }
                    }
                    if (police.signedAngleToTarget < 0 || police.aproachRole != PoliceAIAproachRole.Right) {
                        Ray rayLeft = new Ray(_target.transform.position, -_target.transform.right);
                        if (!Physics.Raycast(rayLeft, police.halfSizes.x * 3, ~LayerMask.GetMask("PoliceTarget"))) {
                            police.aproachRole = PoliceAIAproachRole.Left;
                        }
                    }
                    if (police.aproachRole != PoliceAIAproachRole.Right && police.aproachRole != PoliceAIAproachRole.Left) {
                        police.aproachRole = PoliceAIAproachRole.Normal;
                    }
                } else {
                    if (!policeCars.Any(p => p.aproachRole == PoliceAIAproachRole.Right)) {
                        Ray rayRight = new Ray(_target.transform.position, _target.transform.right);
                        if (!Physics.Raycast(rayRight, police.halfSizes.x * 3, ~LayerMask.GetMask("PoliceTarget"))) {
                            police.aproachRole = PoliceAIAproachRole.Right;
                        } else {
                            police.aproachRole = PoliceAIAproachRole.Normal;
                        }
                    } else if (!policeCars.Any(p => p.aproachRole == PoliceAIAproachRole.Left)) {
                        Ray rayLeft = new Ray(_target.transform.position, -_target.transform.right);
                        if (!Physics.Raycast(rayLeft, police.halfSizes.x * 3, ~LayerMask.GetMask("PoliceTarget"))) {
                            police.aproachRole = PoliceAIAproachRole.Left;
                        } else {
                            police.aproachRole = PoliceAIAproachRole.Normal;
                        }
                    }
                }
            } else {
                police.aproachRole = PoliceAIAproachRole.Normal;
            }
        }
    }

    private void SetPoliceAIAproachRole() {
        int aproachRoleInt = 0;
        for (int i = 0; i < policeCars.Count; i++) {
            if (policeCars[i].enabled) {
                policeCars[i].aproachRole = (PoliceAIAproachRole) aproachRoleInt;
                aproachRoleInt++;
                if (aproachRoleInt == 5) {
                    aproachRoleInt = 0;
                }
            }
        }
    }

    private void UpdateTexturePoliceStateMark() {
        if (texturePoliceStateMark == null) {
            Debug.LogError("Falta establecer texturePoliceStateMark...");
            return;
        }
        switch (state) {
            case PersuitState.Normal:
                // The component-wise product keeps white but sets alpha to 0.3, dimming the marker
                // while no chase runs.
                texturePoliceStateMark.color = Color.white * _alphaInactive;
                break;
            case PersuitState.Persuiting:
                texturePoliceStateMark.color = Color.white;
                break;
            case PersuitState.Arresting:
                // Shades from white toward red as the arrest clock runs: with catchingTime 10,
                // four seconds in gives a factor of 0.4.
                texturePoliceStateMark.color = Color.Lerp(Color.white, Color.red, GetFactor(_startCatchingTimer, catchingTime));
                break;
            case PersuitState.Arrested:
                texturePoliceStateMark.color = Color.red;
                break;
            case PersuitState.Escaping:
                if (_blinkTimer == 0) {
                    _blinkTimer = Time.time;
                }
                // The blink gap grows as the escape timer runs; 1.001 keeps the divisor above
                // zero, so at the end the gap is about 0.05 / 0.001 = 50 s.
                if (Time.time - _blinkTimer > scapingBlinkInterval / (1.001f - GetFactor(_startEscapingTimer, escapingTime))) {
                    // Flips alpha between a and 1 - a, so from full white the marker alternates
                    // between invisible and opaque.
                    texturePoliceStateMark.color = new Color(texturePoliceStateMark.color.r, texturePoliceStateMark.color.g, texturePoliceStateMark.color.b, 1 - texturePoliceStateMark.color.a);
                    _blinkTimer = 0;
                }
                break;
            case PersuitState.Escaped:
                break;
        }
    }

    private void Arrested() {
        // Disabling the target's SteeringController stops keyboard input from driving it, and a
        // kinematic rigidbody stops physics from moving it.
        _target.GetComponent<SteeringController>().enabled = false;
        _target.rigidbody.isKinematic = true;
        foreach (PoliceAI policeAI in policeCars) {
            policeAI.ClearTarget();
            policeAI.EndPersuit();
            policeAI.StopCar();
        }
        guiGameLogic.ShowArrested();
    }

    private void ResetPersuit() {
        _target = null;
        _startCatchingTimer = 0;
        _startEscapingTimer = 0;
        state = PersuitState.Normal;
        // Cancels the UpdatePersuit passes started by this component so that no repath runs after
        // the reset.
        StopAllCoroutines();
        foreach (PoliceAI policeAI in policeCars) {
            policeAI.ClearTarget();
            policeAI.StopCar();
            policeAI.EndPersuit();
            policeAI.ResetPosition();
            policeAI.StopPersuit();
        }
    }

    /// <summary>
    /// Returns the fraction of timeout elapsed since startTime, capped at 1 once the timeout has
    /// passed.
    /// </summary>
    private float GetFactor(float startTime, float timeout) {
        if (Time.time - startTime <= timeout) {
            return (Time.time - startTime) / timeout;
        }
        return 1f;
    }
}
