/*
 * Holds one restart flag, set and cleared through its methods, that MovingLiquid and
 * RotationController poll to halt their motion.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PanelController : MonoBehaviour
{
    private bool restartStatus;

    public void SetRestartStatus()
    {
        restartStatus = true;
    }

    public bool GetRestartStatus()
    {
        return restartStatus;
    }

    public void ResetRestartStatus()
    {
        restartStatus = false;
    }
}
