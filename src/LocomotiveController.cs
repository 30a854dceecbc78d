/*
 * After startDelay seconds, moves this object from startPos to endPos at speed units per second,
 * and snaps it back to startPos each time it arrives, so it loops forever.
 */
using UnityEngine;

public class LocomotiveController : MonoBehaviour {
    public float speed = 1f;
    public Transform startPos;
    public Transform endPos;
    public float startDelay;
    
    private bool move;
    private Transform myTransform;

    private void Start() {
        myTransform = transform;
        myTransform.position = startPos.position;
        
        Invoke("StartMove", startDelay);
    }

    private void StartMove() {
        move = true;
    }

    private void Update() {
        if (move) {
            // Arrival means within 0.01 units; the snap happens on the frame after arrival.
            if (Vector3.Distance(myTransform.position, endPos.position) < 0.01f) {
                myTransform.position = startPos.position;
            }

            myTransform.position = Vector3.MoveTowards(myTransform.position, endPos.position, Time.deltaTime * speed);
        }
    }
}
