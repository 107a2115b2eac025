using UnityEngine;

public class Helix : MonoBehaviour
{
    public float rot; // Local y rotation the stage prefab gave this piece
    public int layer; // Layer the stage prefab gave this piece
}
