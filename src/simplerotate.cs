using UnityEngine;
using UnityEngine.UI;

public class simplerotate : MonoBehaviour {

    private RectTransform rectComponent;
    private float currentvalue;
    public float rotateSpeed = 6f;

	// Use this for initialization
	void Start () {
        rectComponent = GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update () {
        currentvalue += Time.deltaTime * rotateSpeed;

        // Turns in whole 72 degree steps, five positions per turn; at a rotateSpeed of 6 it steps
        // six times a second.
        rectComponent.transform.rotation = Quaternion.Euler(0f, 0f, -72f * (int)currentvalue);
	}
}
