using UnityEngine;

public class CameraFollower : MonoBehaviour
{
    public void SetStartPosition(int stagesCount)
    {
        transform.position += new Vector3(0, stagesCount, 0); // Start above the tower's top
    }
}
