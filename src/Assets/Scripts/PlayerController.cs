// Controls the user character
using UnityEngine;

/// <summary>
/// Moves the character one grid cell at a time by lerping from previousPos to targetPos as moveT
/// goes from 0 to 1. Each time it arrives, GetNextTarget chooses the next cell.
/// </summary>
public class PlayerController : MonoBehaviour {
    
    // Dependencies
    private GameManager gameManager;
    private Animator anim;
    public float speed;
    private AudioSource audioSrc;
    public AudioClip unzipClip;

    // Position at start
    private Vector3 startPosition;
    private Quaternion startRotation;
    /// <summary>
    /// Directions are coded 1 up, 2 right, 4 down and 8 left. nextDirection is a buffered turn that
    /// takes effect only at the next cell, and only if that cell is open.
    /// </summary>
    private int curDirection;
    private int nextDirection;

    // Directions
    private Vector3 previousPos, targetPos;
    /// <summary>
    /// moveT is the fraction of the current cell step already covered. It rises by speed per
    /// second, so one step takes 1/speed seconds.
    /// </summary>
    private float moveT;
    /// <summary>
    /// stationary is set when no open cell lies ahead. While it is set, Update calls GetNextTarget
    /// again on every frame, so new input can start the character moving.
    /// </summary>
    private bool stationary;
    readonly Quaternion rotateOffset = Quaternion.Euler(0f, 180f, 0f);

    private bool playerActive;
    private bool playerDied;

    public bool PlayerDied {
        get {
            return playerDied;
        }
        set {
            playerDied = value;
        }
    }

    // For Mobile Game Control:
    private int lastTouchDirection;

    // Obtain the direction to face
    void FaceDirection(int dir) {
        
        // An unknown code, such as 0, leaves the rotation unchanged.
        switch(dir) {
        case 1:     // up
            transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            break;
        
        case 2:     // right
            transform.rotation = Quaternion.Euler(0f, 270f, 0f);
            break;

        case 4:     // down
            transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            break;

        case 8:     // left
            transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            break;

        default:    // Error
            break;
        }
    }

    // Obtains the next point the user should traverse towards
    bool GetNextTarget() {

        // success is true only when the cell in nextDirection is open. The straight-ahead fallback
        // may still set targetPos, but it returns false, so Update keeps curDirection.
        bool success = false;

        // Determine current grid
        int currentX = (int)((previousPos.x - gameManager.GRID_LEFT + 0.001f) / gameManager.GRID_CELL_WIDTH);
        // Turns world position into a column (x from GRID_LEFT) and a row (counting down from
        // GRID_TOP along -z). The 0.001 stops a position just under a cell boundary from
        // truncating into the previous cell; for example, with GRID_LEFT -8 and width 1, x = -5
        // gives (3 + 0.001) / 1, which is column 3.
        int currentY = (int)((gameManager.GRID_TOP - previousPos.z + 0.001f) / gameManager.GRID_CELL_HEIGHT);
        int longX = 0;
        int longY = 0;

        // Up is -1 row because rows count downward from GRID_TOP.
        switch(nextDirection) {
        case 1:
            longY = -1;
            break;

        case 2:
            longX = 1;
            break;

        case 4:
            longY = 1;
            break;

        case 8:
            longX = -1;
            break;

        default:
            break;
        }

        // Check the the long path is viable
        int newX = currentX + longX;
        int newY = currentY + longY;
        // navGrid is indexed [row, column], so dimension 0 bounds rows and dimension 1 bounds
        // columns.
        if(newX >= 0 && newX < gameManager.navGrid.GetLength(1) && newY >= 0 && newY < gameManager.navGrid.GetLength(0)) {
            // The block of columns 6 to 10 and rows 8 to 10 is never entered here, whatever
            // navGrid holds for it.
            if(newX < 6 || newX > 10 || newY < 8 || newY > 10) {
                // -1 in navGrid marks a cell that cannot be entered.
                if(gameManager.navGrid[newY, newX] != -1) {
                    // Turns the cell index back into world space as x = GRID_LEFT + width × column
                    // and z = GRID_TOP - height × row, with y fixed at 0.
                    targetPos = new Vector3(gameManager.GRID_LEFT + (gameManager.GRID_CELL_WIDTH * newX), 0f, gameManager.GRID_TOP - (gameManager.GRID_CELL_HEIGHT * newY));
                    success = true;
                } else {

                    // Not viable, get the short path
                    longX = 0;
                    longY = 0;
                    switch(curDirection) {
                    case 1:
                        longY = -1;
                        break;

                    case 2:
                        longX = 1;
                        break;

                    case 4:
                        longY = 1;
                        break;

                    case 8:
                        longX = -1;
                        break;
                    
                    default:
                        break;
                    }
                    newX = currentX + longX;
                    newY = currentY + longY;
                    if(newX >= 0 && newX < gameManager.navGrid.GetLength(1) && newY >= 0 && newY < gameManager.navGrid.GetLength(0)) {
                        if(newX < 6 || newX > 10 || newY < 8 || newY > 10) {
                            if(gameManager.navGrid[newY, newX] != -1) {
                                targetPos = new Vector3(gameManager.GRID_LEFT + (gameManager.GRID_CELL_WIDTH * newX), 0f, gameManager.GRID_TOP - (gameManager.GRID_CELL_HEIGHT * newY));
                            } else {
                                // The character waits on this cell. Update retries on the next
                                // frame, so a new input can start it again.
                                stationary = true;
                            }
                        } else {
                            stationary = true;
                        }
                    } else {
                        stationary = true;
                    }
                }
            } else {
                // Not viable, get the short path
                longX = 0;
                // The same straight-ahead fallback, used when the turn would enter the excluded
                // block.
                longY = 0;
                switch(curDirection) {
                case 1:
                    longY = -1;
                    break;

                case 2:
                    longX = 1;
                    break;

                case 4:
                    longY = 1;
                    break;

                case 8:
                    longX = -1;
                    break;
                
                default:
                    break;
                }
                newX = currentX + longX;
                newY = currentY + longY;
                if(newX >= 0 && newX < gameManager.navGrid.GetLength(1) && newY >= 0 && newY < gameManager.navGrid.GetLength(0)) {
                    if(newX < 6 || newX > 10 || newY < 8 || newY > 10) {
                        if(gameManager.navGrid[newY, newX] != -1) {
                            targetPos = new Vector3(gameManager.GRID_LEFT + (gameManager.GRID_CELL_WIDTH * newX), 0f, gameManager.GRID_TOP - (gameManager.GRID_CELL_HEIGHT * newY));
                        } else {
                            stationary = true;
                        }
                    } else {
                        stationary = true;
                    }
                } else {
                    stationary = true;
                }
            }
        } else {
            // Not viable, get the short path
            longX = 0;
            // The same straight-ahead fallback, used when the turn would leave the grid.
            longY = 0;
            switch(curDirection) {
            case 1:
                longY = -1;
                break;

            case 2:
                longX = 1;
                break;

            case 4:
                longY = 1;
                break;

            case 8:
                longX = -1;
                break;
               
            default:
                break;
            }
            newX = currentX + longX;
            newY = currentY + longY;
            if(newX >= 0 && newX < gameManager.navGrid.GetLength(1) && newY >= 0 && newY < gameManager.navGrid.GetLength(0)) {
                if(newX < 6 || newX > 10 || newY < 8 || newY > 10) {
                    if(gameManager.navGrid[newY, newX] != -1) {
                        targetPos = new Vector3(gameManager.GRID_LEFT + (gameManager.GRID_CELL_WIDTH * newX), 0f, gameManager.GRID_TOP - (gameManager.GRID_CELL_HEIGHT * newY));
                    } else {
                        stationary = true;
                    }
                } else {
                    stationary = true;
                }
            } else {
                stationary = true;
            }
        }
        return success;
    }

    // Positiion character at start
    public void FirstPositions() {

        // Reanble movement again
        GetComponent<Rigidbody>().isKinematic = false;

        // Reset animation if killed
        if(playerDied) {
            // The Reset trigger fires only after a death, to undo the death animation.
            anim.SetTrigger("Reset");
            playerDied = false;
        }

        // Move to start position
        transform.position = startPosition;
        transform.rotation = startRotation;

        // Set directions of travel
        curDirection = 2;
    }

    // Call to start the game
    public void CommenceToStart() {

        // Set vaxman to move right
        nextDirection = 2;

        // Update moves the character only while playerActive is set.
        playerActive = true;

        // Because previousPos equals targetPos, no lerp happens at first. moveT simply climbs to 1
        // before the first GetNextTarget, so movement starts after 1/speed seconds; for example,
        // speed 5 gives a 0.2-second wait.
        previousPos = transform.position;
        targetPos = previousPos;
        moveT = 0f;
        anim.enabled = true;
    }
    
    // Obtain components and initial values
    void Awake() {

        // Obtain game components
        gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        // Awake records the placed position and rotation, which FirstPositions uses to put the
        // character back after a death or a new level.
        anim = transform.GetComponent<Animator>();

        // Set intial values
        startPosition = transform.position;
        startRotation = transform.rotation;

        audioSrc = GetComponent<AudioSource>();
        int vol = PlayerPrefs.GetInt("Volume");
        // The saved integer volume is scaled by 0.1, so a saved 7 gives 0.7.
        audioSrc.volume = vol * .1f;
    }

    void Start() {

    }

    // Contains all the logic to control the movement of the character
    void Update() {

        // Chracter can be controlled
        if(playerActive) {

            // Look at inputs
            float horz = Input.GetAxis("Horizontal");
            // An inputDirection of 0 means no input this frame.
            int inputDirection = 0;
            bool reverse = false;
            // Horizontal input is checked first, so it wins when both axes are pressed. A touch
            // direction stays stored, so it keeps acting like a held key until another button
            // replaces it.
            if(horz < 0 || lastTouchDirection == 8) {

                // Go left
                inputDirection = 8;
                // A reverse happens only when the input is the exact opposite of the current
                // direction.
                reverse = (curDirection == 2);
            } else if(horz > 0 || lastTouchDirection == 2) {

                // Go right
                inputDirection = 2;
                reverse = (curDirection == 8);
            } else {

                // Look at vertical input
                float vert = Input.GetAxis("Vertical");
                if(vert < 0 || lastTouchDirection == 4) {

                    // Go down
                    inputDirection = 4;
                    reverse = (curDirection == 1);
                } else if(vert > 0 || lastTouchDirection == 1) {

                    // Go up
                    inputDirection = 1;
                    reverse = (curDirection == 4);
                }
            }

            // Pressing the current direction cancels any buffered turn.
            if(inputDirection == curDirection) {
                nextDirection = curDirection;
            }

            // Can only reverse when current target is being proceeded to
            if(reverse) {

                // Swapping the endpoints and mirroring moveT keeps the character on the same spot.
                // For example, 0.3 of the way toward the old target becomes 0.7 of the way along
                // the reversed step.
                Vector3 temp = previousPos;
                previousPos = targetPos;
                targetPos = temp;
                moveT = 1.0f - moveT;
                switch(curDirection) {
                case 1:
                    curDirection = 4;
                    break;

                case 2:
                    curDirection = 8;
                    break;

                case 4:
                    curDirection = 1;
                    break;

                case 8:
                    curDirection = 2;
                    break;

                default:
                    break;
                }
                FaceDirection(curDirection);
                // nextDirection is set to match, so the new heading carries on past the next cell.
                nextDirection = curDirection;

            } else {

                // Set the next travel point direction
                if(inputDirection != 0 && nextDirection != inputDirection) {
                    // The turn is buffered and tried when the character reaches the next cell.
                    nextDirection = inputDirection;
                }
            }

            // Move forward
            moveT += Time.deltaTime * speed;

            // On arrival the character snaps exactly onto the target, so rounding errors do not
            // build up from cell to cell.
            if(stationary || moveT >= 1f) {

                // Reached the target
                transform.position = targetPos;
                previousPos = targetPos;

                // Determine the next direction to travel
                if(GetNextTarget()) {
                    // The character turns only when the cell in nextDirection was open. Otherwise
                    // it keeps curDirection, and it may already have a straight-ahead target.
                    curDirection = nextDirection;
                    FaceDirection(curDirection);
                    stationary = false;
                }
                // Reset the time counter
                moveT = 0f;
            }

            // When there is no target yet (at start, or while waiting), the lerp is skipped so the
            // position stays put.
            if(previousPos != targetPos) {
                transform.position = Vector3.Lerp(previousPos, targetPos, moveT);
            }
        }
    }

    // Mobile Game Control:
    // Save the direction pressed
    public void ControllerPressed(int direction) {
        // The direction stays stored until another button is pressed, so a touch acts like a held
        // key.
        lastTouchDirection = direction;
    }

    // Handle Collisions
    void OnTriggerEnter(Collider col) {

        // HCQ and Virus pickups are destroyed here and reported to the GameManager.
        if(col.tag == "HCQ") {
            Destroy(col.gameObject);
            gameManager.HCQEaten();

        } else if(col.tag == "Virus") {
            Destroy(col.gameObject);
            gameManager.VirusEaten();

        // Handles tunnel wrapping 
        } else if(col.tag == "TunnelRight") {

            // Wrapping happens only when the character is moving into the tunnel; z is kept as it
            // is.
            if(curDirection == 2) {

                // The character reappears at column 0 and heads for column 1. moveT is reset, so
                // the step starts fresh.
                previousPos.x = gameManager.GRID_LEFT;
                targetPos.x = previousPos.x + gameManager.GRID_CELL_WIDTH;
                Vector3 movPos = transform.position;
                movPos.x = previousPos.x;
                transform.position = movPos;
                moveT = 0f;
            }

        } else if(col.tag == "TunnelLeft") {

            if(curDirection == 8) {

                // The character reappears at column 16 and heads for column 15. For example, with
                // GRID_LEFT -8 and width 1, x goes to 8 and the target to 7.
                previousPos.x = gameManager.GRID_LEFT + (16 * gameManager.GRID_CELL_WIDTH);
                targetPos.x = previousPos.x - gameManager.GRID_CELL_WIDTH;
                Vector3 movPos = transform.position;
                movPos.x = previousPos.x;
                transform.position = movPos;
                moveT = 0f;
            }
    
        } else if(col.tag == "Bonus") {
            // The bonus object is not destroyed here; it is passed to the GameManager.
            gameManager.BonusEaten(col.gameObject);
        }
    }

    public void PlayUnzipClip() {
        // PlayOneShot lets this clip play over whatever the source is already playing.
        audioSrc.PlayOneShot(unzipClip);
    }

    // Reached end of the level
    public void LevelComplete() {

        // Stop movement of vaxman
        GetComponent<Rigidbody>().isKinematic = true;
        // Movement stops and the animator freezes; FirstPositions and CommenceToStart are needed
        // to start again.
        playerActive = false;
        anim.enabled = false;
    }

    // Vaxman has been eaten
    public void Killed() {

        // Stop movement of vaxman
        GetComponent<Rigidbody>().isKinematic = true;

        // Do not spin on the y-axis
        Quaternion newRot = transform.rotation;
        newRot.y = 0f;
        transform.rotation = newRot;

        playerActive = false;
        // playerActive is cleared, so input and movement stop while the death animation plays.
        anim.SetTrigger("Killed");
    }

    /// <summary>
    /// Setting playerDied makes the next FirstPositions fire the Reset trigger before the
    /// GameManager starts the level.
    /// </summary>
    public void DeathAnimationComplete() {
        playerActive = false;
        playerDied = true;
        gameManager.StartLevel();
    }
}
