/*
 * Spins this object about its vertical axis at a random 20 to 40 degrees per second, in a randomly
 * chosen direction. It reverses direction each time it enters a trigger with an object whose name
 * starts with "Helix", unless infiniteRotation is set.
 */
using UnityEngine;

public class MovingLiquid : MonoBehaviour
{
    [SerializeField] private bool infiniteRotation;

    private PanelController panelController;
    [SerializeField] private bool standStill = true;

    private float minSpeed = 20f;
    private float maxSpeed = 40f;
    private float speed = 40f;

    private bool isMovingRight = true;

    void Start()
    {
        panelController = FindObjectOfType<PanelController>();
        if (Random.value >= 0.5f)
        {
            isMovingRight = false;
        }

        speed = Random.Range(minSpeed, maxSpeed);
    }

    private void FixedUpdate()
    {
        // Motion waits for FireBall.fireItUp and stops while PanelController reports a restart. It
        // also needs standStill cleared, since standStill defaults to true.
        if (!FireBall.fireItUp || standStill || panelController.GetRestartStatus())
            return;

        if (isMovingRight)
        {
            transform.Rotate(-Vector3.up * speed * Time.deltaTime);
        }
        else
        {
            transform.Rotate(Vector3.up * speed * Time.deltaTime);
        }
    }

    private void OnTriggerEnter(Collider col)
    {
        if (!infiniteRotation && col.gameObject.name.StartsWith("Helix"))
        {
            if (!isMovingRight)
            {
                isMovingRight = true;
            }
            else
            {
                isMovingRight = false;
            }
        }
    }
}
