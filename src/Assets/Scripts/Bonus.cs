using UnityEngine;

public class Bonus : MonoBehaviour
{
    // The score for eating this bonus
    public int score;
    // Time it takes to rotate by one degree
    private float timeToRotate = 1 / 90f;

    // Update is called once per frame
    void Update()
    {
        // Rotate by a factor of the time difference between frame updates
        transform.Rotate(0, Time.deltaTime / timeToRotate, 0);
    }
}
