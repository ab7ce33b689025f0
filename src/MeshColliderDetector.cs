/*
 * Scores targets that the snake's mesh collider physically hits. On collision with an uneaten
 * object tagged Target, it adds that target's eatScore to the Snake found among its parent's
 * children and despawns the target.
 */
using UnityEngine;

public class MeshColliderDetector : MonoBehaviour {

    private Snake ownerSnake;
    private Snake collidedSnake;
    private Target collidedTarget;

    private void Awake() {
        ownerSnake = transform.parent.GetComponentInChildren<Snake>();
    }

    private void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.CompareTag("Target")) {
            collidedTarget = collision.gameObject.GetComponent<Target>();
            // The isEaten check keeps a target that is already eaten from scoring again.
            if (collidedTarget != null &&
                !collidedTarget.isEaten) {

                ownerSnake.AddEatScore(collidedTarget.eatScore, false, false);
                collidedTarget.Despawn(ownerSnake.equippedSkin.properties, true);
            }
        }
    }
}
