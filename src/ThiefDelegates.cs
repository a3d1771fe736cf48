/*
 * Callback signatures for thief events: escaping, heading toward police, pursuit collisions.
 */
using UnityEngine;

public delegate void OnScaped();

public delegate void OnGoingToPoliceDirection(Vector3 direction);

public delegate void OnThiefPersuitCollision(Collision collision);
