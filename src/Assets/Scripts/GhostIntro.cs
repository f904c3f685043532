// Controls the entry of the ghosts at the start of the game
using UnityEngine;

public class GhostIntro : MonoBehaviour
{
    public float entryTime = 3f, rotateTime = 1f;
    public float entryDelay;
    public float entryTargetX = 6.5f;
    public float runningTime;
    public CanvasGroup nameText;

    // Entry data
    private float moveT;
    private Vector3 startPos, targetPos;
    private Quaternion startRot, targetRot;
    private bool moving, rotating;

    void Start()
    {
        // Things that haven't started yet
        nameText.alpha = 0f;

        // Ghost starts at the left
        startPos = new Vector3(-25f, transform.position.y, transform.position.z);
        transform.position = startPos;

        // Start rotated, end facing the front
        startRot = transform.rotation;
        targetRot.eulerAngles = new Vector3(0f, 180f, 0f);

        runningTime = 0f;
        targetPos = new Vector3(entryTargetX, transform.position.y, transform.position.z);

        // Set the current actions of the ghost
        moving = true;
        rotating = false;
    }

    void Update()
    {
        // Update running time and check if the ghost should start
        if(moving || rotating)
        {
            runningTime += Time.deltaTime;
            if (runningTime > entryDelay)
            {
                moveT += Time.deltaTime;

                // Perform operations
                if(moving)
                {
                    // Move the ghost towards the target
                    if(moveT < entryTime)
                    {
                        transform.position = Vector3.Lerp(startPos, targetPos, moveT / entryTime);
                    }
                    else
                    {
                        // This is now in the target position, stop moving and start rotating
                        transform.position = targetPos;
                        moving = false;
                        moveT = 0f;
                        rotating = true;
                    }
                }

                if(rotating)
                {
                    // Rotate the ghost to face the front
                    if (moveT < rotateTime)
                    {
                        transform.rotation = Quaternion.Lerp(startRot, targetRot, moveT / rotateTime);
                    }
                    else
                    {
                        transform.rotation = targetRot;
                        rotating = false;
                        nameText.alpha = 1f;
                    }
                }
            }
        }
    }

}
