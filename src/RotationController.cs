/*
 * Turns this object about its vertical axis by the horizontal drag of the first touch. It waits
 * for FireBall.fireItUp and pauses during a restart.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RotationController : MonoBehaviour
{
    private PanelController panelController;
    [SerializeField] private float speed = 1f;

    void Start()
    {
        panelController = FindObjectOfType<PanelController>();
    }

    void Update()
    {
        if (!FireBall.fireItUp || panelController.GetRestartStatus())
        {
            return;
        }

        if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved)
        {
            Vector2 touchDeltaPosition = Input.GetTouch(0).deltaPosition * Time.deltaTime * speed / 14f;

            if (FireBall.stopRotationRight)
            {
                // While a FireBall stop flag is set, the drag is replaced by a fixed turn each
                // frame: +2 degrees for stopRotationRight and -2 for stopRotationLeft.
                touchDeltaPosition.x = -2f;
            }
            else if (FireBall.stopRotationLeft)
            {
                touchDeltaPosition.x = 2f;
            }

            transform.Rotate(Vector3.up * -touchDeltaPosition.x);
        }
    }
}
