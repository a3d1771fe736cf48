/*
 * Decides whether the thief has escaped the police car, and drives the star and message UI for it.
 * Each frame Update runs three steps in order. UpdatePoliceStar blinks the star at a rate set by
 * the escape countdown. CheckEscaping starts, keeps or clears that countdown in _timeToEscaping
 * and raises onEscaped when it runs out. CheckChangingDirection raises onGoingToPoliceDirection
 * when the thief faces the car at close range. _timeToEscaping is 0 while no countdown runs;
 * otherwise it holds the deadline in Time.time seconds.
 */
using UnityEngine;

public class ThiefEscapingBehaviour : MonoBehaviour
{
	public OnScaped onEscaped;
	public OnGoingToPoliceDirection onGoingToPoliceDirection;

	public float escapingRadius = 50.0f;
	public float escapingTime = 25.0f;
	public float escapingFOVAngle = 45.0f;
	public float escapingFOVDistance = 100.0f;
	public UISprite spPoliceStar;
	public UILabel lbMessage;
	public float escapingBlinkInterval = 0.05f;
    public float changingDirectionDistance = 100;

	float _blinkTimer = 0.0f;
	float _timeToEscaping = 0.0f;
    bool _changingDirection = false;

	void OnEnable()
    {
		// Clearing the deadline here means each pursuit starts with no countdown; SetActiveSelf
		// hides only the message object itself.
		_timeToEscaping = 0.0f;
		NGUITools.SetActive (spPoliceStar.gameObject, true);
		NGUITools.SetActiveSelf (lbMessage.gameObject, false);
	}

	void OnDisable()
	{
		NGUITools.SetActive (spPoliceStar.gameObject, false);
	}

	void Update ()
	{
		UpdatePoliceStar ();
		CheckEscaping ();
        CheckChangingDirection();
    }

    void CheckEscaping()
    {
		Vector3 fromCarVector = transform.position - Manager.Instance.gameLogic.car.transform.position;
		float angle = Vector3.Angle (Manager.Instance.gameLogic.car.forward, fromCarVector);
		// Case one: the thief is farther than escapingRadius and outside the car's forward cone of
		// escapingFOVAngle degrees.
		if (fromCarVector.sqrMagnitude > escapingRadius * escapingRadius && angle > escapingFOVAngle) {
			if (_timeToEscaping == 0.0f) {
				// The countdown starts only once, so later frames keep the same deadline.
				_timeToEscaping = Time.time + escapingTime;
			}
			if (_timeToEscaping > 0.0f) {
				if (Time.time > _timeToEscaping) {
					// The message is deactivated, its fade tween is rewound and replayed, and it
					// is reactivated, so the message replays from the start.
					NGUITools.SetActive (lbMessage.gameObject, false);
					lbMessage.GetComponent<TweenAlpha> ().ResetToBeginning ();
					lbMessage.GetComponent<TweenAlpha> ().PlayForward ();
					NGUITools.SetActive (lbMessage.gameObject, true);
					Manager.Instance.gameLogic.TurnOffSirens ();
					// ThiefListener's handler calls Restart, which disables this component.
					if (onEscaped != null) {
						onEscaped ();
					}
				}
			}
		} else {
			// Case two: the thief is inside the cone but beyond escapingFOVDistance. Any other
			// position, such as near the car and in view, clears the countdown.
			if (angle < escapingFOVAngle && fromCarVector.sqrMagnitude > escapingFOVDistance * escapingFOVDistance) {
				if (_timeToEscaping == 0.0f) {
					_timeToEscaping = Time.time + escapingTime;
				}
				if (_timeToEscaping > 0.0f) {
					// Escape handling is the same as in case one.
					if (Time.time > _timeToEscaping) {
						NGUITools.SetActive (lbMessage.gameObject, false);
						lbMessage.GetComponent<TweenAlpha> ().ResetToBeginning ();
						lbMessage.GetComponent<TweenAlpha> ().PlayForward ();
						NGUITools.SetActive (lbMessage.gameObject, true);
						Manager.Instance.gameLogic.TurnOffSirens ();
						if (onEscaped != null) {
							onEscaped ();
						}
					}
				}
			} else {
				_timeToEscaping = 0.0f;
			}
		}
	}

    void CheckChangingDirection()
    {
        Vector3 toCarVector = Manager.Instance.gameLogic.car.transform.position -transform.position;
        float angle = Vector3.Angle(transform.forward, toCarVector);
        // The event is edge-triggered. It fires on the first frame the thief faces the car inside
        // changingDirectionDistance, and not again until that condition has been false for a
        // frame.
        if(angle < escapingFOVAngle && toCarVector.sqrMagnitude < changingDirectionDistance * changingDirectionDistance)
        {
            if(!_changingDirection)
            {
                _changingDirection = true;
                if(onGoingToPoliceDirection != null)
                {
                    onGoingToPoliceDirection(toCarVector.normalized);
                }
            }
        }
        else
        {
            _changingDirection = false;
        }
    }

	public float GetTimeToEscaping()
    {
		// Returns the seconds left on the countdown. The value turns negative once the deadline
		// has passed, and is 0 when no countdown runs.
		if (_timeToEscaping > 0.0f) {
			return _timeToEscaping - Time.time;
		}
		return 0.0f;
	}

	void UpdatePoliceStar()
    {
		if (_blinkTimer == 0.0f) {
			_blinkTimer = Time.time;
		}
		float factor = 0.001f;
		if (_timeToEscaping > 0.0f) {
			// _timeToEscaping - escapingTime is the moment the countdown began. For example, with
			// escapingTime 25 and a start at t=100, the factor at t=110 is 10/25 = 0.4.
			factor = GetFactor (_timeToEscaping - escapingTime, escapingTime);
		} 
		// The wait between flips grows with the factor. With no countdown it is 0.05/(1.001-0.001)
		// = 0.05 s, at factor 0.4 it is 0.05/0.601 ≈ 0.083 s, and at factor 1 it is 50 s.
		if (Time.time - _blinkTimer > escapingBlinkInterval / (1.001f - factor)) {
			// Alpha flips between a and 1-a. Resetting _blinkTimer to 0 makes the next frame stamp
			// a new start time.
			spPoliceStar.color = new Color (spPoliceStar.color.r, spPoliceStar.color.g, spPoliceStar.color.b, 1.0f - spPoliceStar.color.a);
			_blinkTimer = 0.0f;
		}
	}

	float GetFactor(float startTime, float timeout)
    {
		// Returns the fraction of timeout elapsed since startTime, capped at 1.
		if (Time.time - startTime <= timeout) {
			return (Time.time - startTime) / timeout;
		}
		return 1.0f;
	}
}
