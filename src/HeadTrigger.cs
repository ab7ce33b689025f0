/*
 * Asks the owning Snake to check joint points when its head touches one of its own body parts. A
 * hit counts only if the collider is tagged BodyPart, has a SnakeBody, shares a parent with the
 * head's Snake object and has order above 2. CheckJointPoints runs unless a check already ran
 * within the last 0.3 seconds at an order no more than 4 away. Each counted hit restarts the
 * coroutine that keeps checkedJointPoints true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeadTrigger : MonoBehaviour {

    private Snake mySnake;
    private SnakeBody collidedBodyPart;
    private bool checkedJointPoints = false;
    private int lastCollidedBodyPartOrder = 0;
    private WaitForSeconds wfs = new WaitForSeconds(0.3f);
    private Coroutine checkedJointPointsTimerCoroutine;

    private void Awake() {
        mySnake = transform.parent.GetComponent<Snake>();
    }

    private void OnEnable() {
        checkedJointPoints = false;
        lastCollidedBodyPartOrder = 0;
    }

    private void OnTriggerEnter(Collider other) {
        if (other.CompareTag("BodyPart")) {
            collidedBodyPart = other.GetComponent<SnakeBody>();
            if (collidedBodyPart != null &&
                other.transform.parent == transform.parent.parent &&
                collidedBodyPart.myOrder > 2) {
                // A hit is skipped only when a recent check is flagged and the last order is
                // nonzero and within 4 of this one: last 10, now 13 is skipped, now 15 is checked.
                if (!checkedJointPoints ||
                    lastCollidedBodyPartOrder == 0 ||
                    lastCollidedBodyPartOrder < collidedBodyPart.myOrder - 4 ||
                    lastCollidedBodyPartOrder > collidedBodyPart.myOrder + 4) {
                    mySnake.CheckJointPoints(collidedBodyPart.transform.position, collidedBodyPart.myOrder);
                }

                // Stopping the running timer makes the 0.3 second window count from the latest
                // counted hit.
                if (checkedJointPointsTimerCoroutine != null) {
                    StopCoroutine(checkedJointPointsTimerCoroutine);
                }
                checkedJointPointsTimerCoroutine = StartCoroutine(CheckedJointPointsTimer());
                lastCollidedBodyPartOrder = collidedBodyPart.myOrder;
            }
        }
    }

    private IEnumerator CheckedJointPointsTimer() {
        checkedJointPoints = true;
        yield return wfs;
        checkedJointPoints = false;
    }
}
