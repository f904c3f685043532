/*
 * Moves one ghost cell by cell across the maze grid held by GameManager: each frame it lerps
 * between currentPos and targetPos, and each time a cell is reached it asks DecideDirection for
 * the next neighbouring cell. Update runs a mode machine. InHouse ghosts circle the house
 * waypoints until CanLeaveHouse is set, then walk to the exit cell and switch to Chase. Chase and
 * Scatter alternate on per-level timers, while SetFrightened, player collisions and RemoveFear
 * move ghosts through Frightened and Eaten and back. FirstPositions must run before
 * CommenceToStart, whose ghostActive flag gates all of Update; tunnel triggers wrap the ghost's x
 * position and slow it down.
 */
using System.Collections;
using UnityEngine;

// Controls the movements of the ghosts.
public class GhostController : MonoBehaviour
{
    // Enums
    enum GHOST_MODE
    {
        InHouse,
        Chase,
        Scatter,
        Frightented,
        Eaten
    };

    /// <summary>
    /// The AI type only changes the target in Chase mode, and only at junctions that offer more
    /// than one exit.
    /// </summary>
    public enum GHOST_AI
    {
        Direct,   // just keep pursuing pac-man
        Precog,   // seek ahead of pac-man
        Coward,   // retreat to the scatter target when close to the player
        Ambush    // target ahead of pac-man, mirrored away from the first ghost
    };
    

    // Time in each mode
    private readonly float TIME_IN_SCATTER    = 8f;
    /// <summary>
    /// Base durations in seconds for the three timed modes; FirstPositions derives the per-level
    /// timeInScatter, timeInChase and timeInFrightened from them.
    /// </summary>
    private readonly float TIME_IN_CHASE      = 20f;
    private readonly float TIME_IN_FRIGHTENED = 12f;

    // Properties
    public bool CanLeaveHouse { 
        // The property wraps the private canLeaveHouse field, which the Eaten branch and Respite
        // also set directly.
        get {
            return canLeaveHouse;
        } 
        set {
            canLeaveHouse = value;
        } 
    }

    /// <summary>
    /// Per-level durations. For example, at level 3 (atLevel 2) scatter is max(6, 4) = 6, chase is
    /// min(22, 40) = 22 and frightened is max(0, 10) = 10. From level 13 on, frightened is 0, so a
    /// fright ends on the first Update that checks it.
    /// </summary>
    private float timeInScatter;
    private float timeInChase;
    private float timeInFrightened;

    // Swap positions
    private Vector3 currentPos, targetPos, ghostExitPos;
    /// <summary>
    /// Interpolation fraction from currentPos to targetPos. Update adds deltaTime * speed, so speed
    /// is in cells per second; at speed 4 a cell takes 0.25 s.
    /// </summary>
    private float moveT;

    public GHOST_AI aiType;

    /// <summary>
    /// Randomised once in Awake by up to ±speedVariance; each FirstPositions call then multiplies
    /// it by 1.05, so repeated calls compound.
    /// </summary>
    private float defaultSpeed;
    public float speed = 4f;
    public float speedVariance = 0.1f;
    /// <summary>
    /// Set true by Update when a cell centre is reached and cleared by DecideDirection, so a new
    /// target is chosen once per cell.
    /// </summary>
    private bool needDecision;

    /// <summary>
    /// Movement bit matching the navGrid exit bits: 1 up (row - 1), 2 right (column + 1), 4 down
    /// (row + 1), 8 left (column - 1).
    /// </summary>
    public int curDirection;
    private AudioSource audioSrc;
    public AudioClip stabAndInjectClip;
    private Animator anim;

    private GameManager gameManager;
    /// <summary>
    /// runHomeTarget is a fixed world point. Arrival is detected by exact equality with currentPos,
    /// which only ever holds cell centres, so the point has to be one.
    /// </summary>
    private Vector3 startPosition, runHomeTarget;
    /// <summary>
    /// Index into gameManager.ghostHouseSequence giving this ghost's first house waypoint.
    /// </summary>
    public int startTarget;
    private int curHouseTarget;
    private Transform playerTarget;

    public Transform scatterTarget;

    private bool canLeaveHouse;
    private SkinnedMeshRenderer meshRenderer;
    public Material scaredMaterial;
    private Material defaultMaterial;

    [SerializeField]
    private GHOST_MODE currentMode;
    private float timeInCurrentMode;
    /// <summary>
    /// Read only in DecideDirection's junction branch, so a pending reversal waits until the ghost
    /// reaches a cell with a non-zero navGrid mask.
    /// </summary>
    private bool mustReverse;

    private float timeUntilNextPathCalc;

    private bool ghostActive;
    private bool ghostKilledPlayer;

    // Find direction to traverse
    private Vector3 DecideDirection(Vector3 target)
    {
        // Grid position at game start
        float gridLeft = gameManager.GRID_LEFT;
        float gridTop = gameManager.GRID_TOP;
        float cellWidth = gameManager.GRID_CELL_WIDTH;
        float cellHeight = gameManager.GRID_CELL_HEIGHT;
        // navGrid is indexed [row, column]. Each value is a bitmask of open exits using the
        // curDirection bits; 0 marks a plain corridor cell.
        int[,] navGrid = gameManager.navGrid;

        int currentX, currentY;
        int newX, newY;

        // Converts world x/z to a column and row, with rows counting downward from gridTop as z
        // falls. The 0.001 keeps a centre computed as 2.9999 from truncating to 2. For example,
        // with gridLeft -8 and width 1, x = 0 gives column 8.
        currentX = (int)((currentPos.x - gridLeft + 0.001f) / cellWidth);
        currentY = (int)((gridTop - currentPos.z + 0.001f) / cellHeight);

        int dirMask = navGrid[currentY, currentX];

        newX = currentX;
        newY = currentY;

        // On a corridor cell the ghost just continues. If curDirection is none of the four bits,
        // newX/newY stay put and the returned position is the current cell.
        if(dirMask == 0) {

            // No junction here. Keep moving in the current direction
            switch(curDirection) {
            case 1:
                newY--;
                break;

            case 2:
                newX++;
                break;

            case 4:
                newY++;
                break;

            case 8:
                newX--;
                break;

            default:
                break;
            }

        } else {

            // Add to the closest directions array
            int[,] closestDir = new int[4, 2];   // potentially four options to choose from
            int closestCount = 0;                // how many choices in closestDir?
            // A reversal ignores dirMask and forces the single cell opposite curDirection;
            // clearing the flag makes it a one-time turn.
            if(mustReverse) {

                // We need to reverse direction
                switch(curDirection) {
                case 1:
                    newX = currentX;
                    newY = currentY + 1;
                    break;

                case 2:
                    newX = currentX - 1;
                    newY = currentY;
                    break;

                case 4:
                    newX = currentX;
                    newY = currentY - 1;
                    break;

                case 8:
                    newX = currentX + 1;
                    newY = currentY;
                    break;

                default:
                    break;
                }

                closestDir[0, 0] = newX;
                closestDir[0, 1] = newY;
                closestCount = 1;
                mustReverse = false;

            } else {

                // Remove the detection of cells behind the ghost
                if((dirMask & 1) == 1 && curDirection != 4) {
                    closestDir[closestCount, 0] = newX;
                    closestDir[closestCount, 1] = newY - 1;
                    closestCount++;
                }
                if((dirMask & 2) == 2 && curDirection != 8) {
                    closestDir[closestCount, 0] = newX + 1;
                    closestDir[closestCount, 1] = newY;
                    closestCount++;
                }
                if((dirMask & 4) == 4 && curDirection != 1) {
                    closestDir[closestCount, 0] = newX;
                    closestDir[closestCount, 1] = newY + 1;
                    closestCount++;
                }
                if((dirMask & 8) == 8 && curDirection != 2) {
                    closestDir[closestCount, 0] = newX - 1;
                    closestDir[closestCount, 1] = newY;
                    closestCount++;
                }

                // Address cases where the ghost is inside the house
                if(currentMode == GHOST_MODE.Eaten && currentX == 8 && currentY == 7) {
                    // Ghost go down
                    closestDir[closestCount, 0] = newX;
                    closestDir[closestCount, 1] = newY + 1;
                    closestCount++;
                }
                if(currentMode == GHOST_MODE.InHouse && currentX == 8 && currentY == 8) {
                    // Ghost go up
                    closestDir[closestCount, 0] = newX;
                    closestDir[closestCount, 1] = newY - 1;
                    closestCount++;
                }
            }

            // With zero candidates the else branch runs, its loop does nothing, and newX/newY stay
            // on the current cell, so the ghost holds still without changing direction.
            if(closestCount == 1) {

                // There is no choice, go in that direction
                newX = closestDir[0, 0];
                newY = closestDir[0, 1];

            } else {

                Vector3 useTarget = target;

                // seek ahead of pacman
                if(currentMode == GHOST_MODE.Chase && aiType == GHOST_AI.Precog)
                {
                    // Player yaw is truncated to an int, and only exactly 0, 90, 180 or 270 shift
                    // the target by four cells; any other yaw leaves it unchanged.
                    int pacman_rot = (int)playerTarget.rotation.eulerAngles.y;
                    switch (pacman_rot){
                        case 0:
                            useTarget.z -= gameManager.GRID_CELL_HEIGHT * 4;
                            break;
                        case 90:
                            useTarget.x -= gameManager.GRID_CELL_WIDTH * 4;
                            break;
                        case 180:
                            useTarget.z += gameManager.GRID_CELL_HEIGHT * 4;
                            break;
                        case 270:
                            useTarget.x += gameManager.GRID_CELL_WIDTH * 4;
                            break;
                    }
                }

                if (currentMode == GHOST_MODE.Chase && aiType == GHOST_AI.Ambush)
                {
                    // Shifts two cells by player yaw, then doubles the vector from ghosts[0] to
                    // that point, giving 2·point − ghost0. For example, point (2,0,0) and ghost0
                    // (0,0,−1) give (4,0,1).
                    int pacman_rot = (int)playerTarget.rotation.eulerAngles.y;
                    switch (pacman_rot){
                        case 0:
                            useTarget.z -= gameManager.GRID_CELL_HEIGHT * 2;
                            break;
                        case 90:
                            useTarget.x -= gameManager.GRID_CELL_WIDTH * 2;
                            break;
                        case 180:
                            useTarget.z += gameManager.GRID_CELL_HEIGHT * 2;
                            break;
                        case 270:
                            useTarget.x += gameManager.GRID_CELL_WIDTH * 2;
                            break;
                    }

                    Vector3 vec_to_point = useTarget - gameManager.ghosts[0].transform.position;
                    useTarget = useTarget + vec_to_point;
                }

                // retreat from the player
                if(currentMode == GHOST_MODE.Chase && aiType == GHOST_AI.Coward)
                {
                    // Measures from this ghost's own position to the player. Within three cell
                    // widths (3 units when a cell is 1 wide), the ghost heads for its scatter
                    // target instead.
                    float dist = Vector3.Distance(transform.position, useTarget);
                    if(dist < (gameManager.GRID_CELL_WIDTH * 3))
                    {
                        useTarget = scatterTarget.position;
                    }
                }

                // Calcualte closest point
                float shortestDist = 100f;
                for(int i = 0; i < closestCount; i++) {

                    float dist = Vector3.Distance(new Vector3(gridLeft + (closestDir[i, 0] * cellWidth), 0, 
                        gridTop - (closestDir[i, 1] * cellHeight)), useTarget);

                    if(dist < shortestDist) {
                        newX = closestDir[i, 0];
                        newY = closestDir[i, 1];
                        shortestDist = dist;
                    }
                }
            }
        }

        needDecision = false;

        // Horizontal movement is tested first. If the chosen cell equals the current one,
        // curDirection and the facing stay unchanged.
        if(newX > currentX) {

            // Moving right
            curDirection = 2;
            transform.eulerAngles = new Vector3(0f, 90f, 0f);

        } else if(newX < currentX) {

            // Moving left
            curDirection = 8;
            transform.eulerAngles = new Vector3(0f, 270f, 0f);

        } else if(newY > currentY) {

            // Moving down
            curDirection = 4;
            transform.eulerAngles = new Vector3(0f, 180f, 0f);

        } else if(newY < currentY) {

            // Moving up
            curDirection = 1;
            transform.eulerAngles = new Vector3(0f, 0f, 0f);
        }

        // Inverse of the cell conversion above: the world centre of the chosen cell, at y = 0.
        return new Vector3(gridLeft + (newX * cellWidth), 0, gridTop - (newY * cellHeight));
    }

    // Get components
    private void Awake()
    {
        // Looks up the GameManager object by name and the mesh on the child named GhostGraphics;
        // later calls depend on both.
        gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        meshRenderer = transform.Find("GhostGraphics").GetComponent<SkinnedMeshRenderer>();
        anim = GetComponent<Animator>();

        // Grid position at game start
        float gridLeft = gameManager.GRID_LEFT;
        float gridTop = gameManager.GRID_TOP;
        float cellWidth = gameManager.GRID_CELL_WIDTH;
        float cellHeight = gameManager.GRID_CELL_HEIGHT;
        // Exit cell at column 8, row 7, the same door cell that DecideDirection special-cases.
        ghostExitPos = new Vector3(gridLeft + (8 * cellWidth), 0, gridTop - (7 * cellHeight));

        // Set defaults
        defaultSpeed = speed + UnityEngine.Random.Range(-speedVariance, speedVariance);
        startPosition = transform.position;
        runHomeTarget = new Vector3(0f, 0f, 5.2f);
        // Caches the renderer's material so that RemoveFear and the fright flashing can swap back
        // to it.
        defaultMaterial = meshRenderer.material;

        audioSrc = GetComponent<AudioSource>();
        // The stored volume is scaled by 0.1, so a slider value of 10 gives full volume; a missing
        // key reads as 0 and mutes the ghost.
        int vol = PlayerPrefs.GetInt("Volume");
        audioSrc.volume = vol * .1f;
    }

    // Position ghost at game start
    public void FirstPositions()
    {
        transform.position = startPosition;
        transform.rotation = Quaternion.identity;
        currentPos = transform.position;
        curHouseTarget = startTarget;
        // Starts the house loop at this ghost's waypoint. moveT is not reset here; CommenceToStart
        // does that.
        targetPos = gameManager.ghostHouseSequence[curHouseTarget];
        meshRenderer.material = defaultMaterial;

        // Set the time the ghost spends in each mode as well as some level specific variables
        int atLevel = gameManager.currentLevel - 1;     // level starts counting at 1
        timeInScatter    = System.Math.Max    (TIME_IN_SCATTER    - atLevel, TIME_IN_SCATTER / 2);
        timeInChase      = System.Math.Min    (TIME_IN_CHASE      + atLevel, TIME_IN_CHASE * 2);
        timeInFrightened = System.Math.Max    (0f,                TIME_IN_FRIGHTENED - atLevel);
        defaultSpeed *= 1.05f;
        speed = defaultSpeed;
        currentMode = GHOST_MODE.InHouse;

        // Re-enables the collider, which OnCollisionEnter disables when the ghost is eaten.
        GetComponent<CapsuleCollider>().enabled = true;
    }

    // Call to start the game
    public void CommenceToStart()
    {
        // Call after FirstPositions. With needDecision false and moveT at 0, the ghost first lerps
        // to the waypoint FirstPositions set.
        timeInCurrentMode = 0;
        ghostActive = true;
        CanLeaveHouse = false;
        needDecision = false;
        moveT = 0f;
    }

    // Initialize start values
    void Start()
    {
        // The player is found by tag in Start, after every Awake has run; Chase decisions read
        // playerTarget.
        playerTarget = GameObject.FindWithTag("Player").transform;
    }

    // Controls the loop 
    void Update()
    {
        if(ghostActive) {
            // The kill flag set in OnCollisionEnter fires the follow-up animation trigger on the
            // next active frame.
            if (ghostKilledPlayer) {
                // carry out post kill responsibilities
                anim.SetTrigger("GhostToSyringeBob");
                ghostKilledPlayer = false;
            }
            // Updates the location of the ghost
            moveT += Time.deltaTime * speed;
            transform.position = Vector3.Lerp(currentPos, targetPos, moveT);
            
            if(moveT >= 1f) {
                transform.position = targetPos;
                currentPos = targetPos;
                moveT = 0f;
                needDecision = true;
            }

            // Once a grid has been reached determine the next grid to traverse to
            timeInCurrentMode += Time.deltaTime;
            timeUntilNextPathCalc -= Time.deltaTime;
            switch(currentMode) {

            case GHOST_MODE.Chase:      
                if(needDecision) {
                    targetPos = DecideDirection(playerTarget.position);
                } 
                if(timeInCurrentMode > timeInChase) {

                    // Proceed to scatter mode
                    currentMode = GHOST_MODE.Scatter;
                    // Every Chase and Scatter switch queues a reversal at the next junction.
                    mustReverse = true;
                    timeInCurrentMode = 0;
                }
                break;

            case GHOST_MODE.Scatter:      
                if(needDecision) {
                    targetPos = DecideDirection(scatterTarget.position);
                }
                if(timeInCurrentMode > timeInScatter) {

                    // Proceed to chase mode
                    currentMode = GHOST_MODE.Chase;
                    mustReverse = true;
                    timeInCurrentMode = 0;
                }
                break;

            // Waypoint arrival is checked by exact equality, so house waypoints must be cell
            // centres. Once canLeaveHouse is true the ghost heads to ghostExitPos, and on reaching
            // it enters Chase.
            case GHOST_MODE.InHouse:

                if(needDecision) {
                    if(canLeaveHouse) {

                        if(currentPos == ghostExitPos) {

                            // Begin the game, proceed to chase mode
                            currentMode = GHOST_MODE.Chase;
                            timeInCurrentMode = 0;
                            moveT = 0;
                            targetPos = DecideDirection(playerTarget.position);

                        } else {

                            // Move to exit of ghost house
                            targetPos = DecideDirection(ghostExitPos);
                        }

                    } else {

                        if(currentPos == gameManager.ghostHouseSequence[curHouseTarget]) {
                            // The waypoint index wraps around; with four waypoints, index 3 is
                            // followed by 0.
                            curHouseTarget = (curHouseTarget + 1) % gameManager.ghostHouseSequence.Length;
                        }

                        // Wait within the ghost house
                        targetPos = DecideDirection(gameManager.ghostHouseSequence[curHouseTarget]);
                    }
                }
                break;

            // Frightened ghosts target the player's position mirrored through the world origin: a
            // player at (3,0,−2) gives a target of (−3,0,2).
            case GHOST_MODE.Frightented:

                // RemoveFear already sets Chase and clears the timer, and it also restores speed
                // and material.
                if(timeInCurrentMode > timeInFrightened) {

                    // Remove the scared state
                    RemoveFear();

                    // Proceed to chase mode
                    currentMode = GHOST_MODE.Chase;
                    timeInCurrentMode = 0;

                } else {

                    // Determine next point to travel to
                    if(needDecision) {
                        targetPos = DecideDirection(playerTarget.position * -1f);
                    }

                    // Make the ghost flash when the scared state is about to end
                    float expiringTime = timeInFrightened - timeInCurrentMode;
                    if(expiringTime < 3) {
                        int ex = (int)(expiringTime * 4);
                        if(ex % 2 == 0) {
                            meshRenderer.material = scaredMaterial;
                        } else {
                            meshRenderer.material = defaultMaterial;
                        }
                        
                    }
                }
                break;

            case GHOST_MODE.Eaten:

                if(needDecision) {

                    // On reaching home the ghost re-enables its collider, calls RemoveFear (which
                    // sets Chase), then overrides to InHouse with leaving blocked. Respite
                    // unblocks it 2 s later.
                    if(currentPos == runHomeTarget) {

                        // Move back to start position
                        transform.position = runHomeTarget;
                        GetComponent<CapsuleCollider>().enabled = true;
                        RemoveFear();

                        canLeaveHouse = false;
                        
                        currentMode = GHOST_MODE.InHouse;

                        StartCoroutine(Respite(2f));

                    } else {

                        // Determine next point to travel to
                        targetPos = DecideDirection(runHomeTarget);
                    }
                }
                break;
            }
        }
    }

    // This function sets the inital target of the ghost to be scared
    // and to its scared speed
    public bool SetFrightened()
    {
        // Only Chase, Scatter and Frightened ghosts accept the fright; the return value tells the
        // caller whether it applied. Calling it again while frightened restarts the timer and
        // multiplies speed by 0.8 again, compounding.
        bool success = false;
        if(currentMode == GHOST_MODE.Chase || currentMode == GHOST_MODE.Scatter || currentMode == GHOST_MODE.Frightented) {
            currentMode = GHOST_MODE.Frightented;
            timeInCurrentMode = 0;
            mustReverse = true;
            meshRenderer.material = scaredMaterial;
            speed *= 0.8f;
            success = true;
        }
        return success;
    }

    // Audio clip when ghost is eaten
    public void PlayLaughClip()
    {
        // Plays the clip assigned to the AudioSource itself, restarting it if it is already
        // playing.
        audioSrc.Play();
    }

    public void PlayStabAndInjectClip()
    {
    // PlayOneShot lets this clip overlap whatever the source is already playing.
    audioSrc.PlayOneShot(stabAndInjectClip);
    }

    // Reset to chase mode
    void RemoveFear()
    {
        // Notes ghost is no longer scared
        gameManager.GhostNoLongerScared();

        // Move to chase mode
        currentMode = GHOST_MODE.Chase;
        timeInCurrentMode = 0;
        // Restoring defaultSpeed undoes the fright, eaten and tunnel multipliers together.
        speed = defaultSpeed;
        // Clears the 0.05 alpha applied on being eaten before the default material is put back.
        meshRenderer.material.color = new Color(1f, 1f, 1f, 1f);
        meshRenderer.material = defaultMaterial;
    }

    // Handle collisions
    void OnCollisionEnter(Collision col)
    {
        if(col.gameObject.tag == "Player") {

            // Eating sets speed to 0.8 × 1.5 = 1.2 times the default (4 → 3.2 → 4.8).
            // DecideDirection works from currentPos, and moveT is reset, so the ghost restarts its
            // step from the last reached cell.
            if(currentMode == GHOST_MODE.Frightented) {

                // Set ghost to eaten mode
                currentMode = GHOST_MODE.Eaten;

                // Notify gameManager that the ghost has been eaten
                gameManager.GhostEaten(transform.position);

                targetPos = DecideDirection(runHomeTarget);
                speed *= 1.5f;
                moveT = 0f;
                GetComponent<CapsuleCollider>().enabled = false;
                meshRenderer.material.color = new Color(1f, 1f, 1f, 0.05f);
                timeInCurrentMode = 0;

            } else if( currentMode == GHOST_MODE.Chase || currentMode == GHOST_MODE.Scatter ) {

                // Only Chase and Scatter ghosts kill; touching an InHouse or Eaten ghost does
                // nothing here.
                transform.LookAt(col.gameObject.transform.position);
                anim.SetTrigger("KillMade");
                ghostKilledPlayer = true;   // trigger different animations

                gameManager.PlayerKilled();
            }
        }
    }

    // Handle tunnel wrapping
    void OnTriggerEnter(Collider col)
    {
        if(col.tag == "TunnelRight") {

            // The wrap only applies when moving into the tunnel. Exiting right places the ghost at
            // column 0 heading to column 1; exiting left places it at column 16 heading to 15.
            // Only x changes, so the row is kept.
            if(curDirection == 2) {

                currentPos.x = gameManager.GRID_LEFT;
                targetPos.x = currentPos.x + gameManager.GRID_CELL_WIDTH;
                Vector3 movPos = transform.position;
                movPos.x = currentPos.x;
                transform.position = movPos;
                moveT = 0f;
            }

        } else if(col.tag == "TunnelLeft") {

            if(curDirection == 8) {

                currentPos.x = gameManager.GRID_LEFT + (16 * gameManager.GRID_CELL_WIDTH);
                targetPos.x = currentPos.x - gameManager.GRID_CELL_WIDTH;
                Vector3 movPos = transform.position;
                movPos.x = currentPos.x;
                transform.position = movPos;
                moveT = 0f;
            }
        } else if(col.tag == "TunnelSlow") {

            // The 0.8 factor stacks on any fright or eaten multiplier, and OnTriggerExit resets
            // straight to defaultSpeed.
            speed *= 0.8f;
        }
    }

    // Reset speed after a tunnel
    void OnTriggerExit(Collider col) {

        if(col.tag == "TunnelSlow") {
            speed = defaultSpeed;
        }
    }

    // Stop ghost on level completion
    public void LevelComplete()
    {
        // Clearing ghostActive freezes the ghost, since Update does nothing without it.
        ghostActive = false;
    }

    /// <summary>
    /// A coroutine that waits waitTime seconds, then lets the InHouse branch head for the exit.
    /// </summary>
    IEnumerator Respite(float waitTime) {

         yield return new WaitForSeconds(waitTime);
         canLeaveHouse = true;
     }
} 
