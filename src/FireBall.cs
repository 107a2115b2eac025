using UnityEngine;

public class FireBall : MonoBehaviour
{
    public static bool fireItUp; // The game is on: the tower and the liquid can move
    public static bool stopRotationRight;
    public static bool stopRotationLeft;

    public void SetStartPosition(int stagesCount)
    {
        transform.position += new Vector3(0, stagesCount, 0); // Start above the tower's top
    }
}
