using System;
using System.Collections.Generic;
using System.Collections;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class GameManager : MonoBehaviour
{
    // Grid properties based on dots above people picture
    public readonly float GRID_LEFT = -27.2f;
    /// <summary>
    /// These are the world x and z of the top-left cell. Stepping 3.4 from x -27.2 reaches 27.2
    /// after 16 steps (17 columns), and from z 32.4 reaches -32.2 after 19 steps (20 rows),
    /// matching navGrid's 20 rows of 17.
    /// </summary>
    public readonly float GRID_TOP = 32.4f;
    public readonly float GRID_CELL_WIDTH = 3.4f;
    public readonly float GRID_CELL_HEIGHT = 3.4f;
    // Navigation grid optimised for pathfinding algorithm
    /*  NAVIGATION GRID KEY
     0  - Open path (Has all directions open)
     1  - Right only
     2  - Left only
     3  - Left / Right
     4  - Up only
     5  - Up / Right
     6  - Up / Left
     7  - Up / Left / Right
     8  - Down only
     9  - Down / Right
     10 - Down / Left
     11 - Down / Left / Right
     12 - Up / Down
     13 - Up / Down / Right
     14 - Up / Down / Left
     15 - Up / Down / Left / Right
     -1 - Empty / Wall
    */
    public readonly int[,] navGrid = {  {  6,  0,  0, 14,  0,  0,  0, 12, -1, 6,  0,  0,  0, 14,  0,  0, 12},
                                        {  0, -1, -1,  0, -1, -1, -1,  0, -1, 0, -1, -1, -1,  0, -1, -1,  0},
                                        {  0, -1, -1,  0, -1, -1, -1,  0, -1, 0, -1, -1, -1,  0, -1, -1,  0},
                                        {  7,  0,  0, 15,  0, 14,  0, 11,  0, 11,  0, 14,  0, 15,  0, 0,  13},
                                        {  0, -1, -1,  0, -1,  0, -1, -1, -1, -1, -1,  0, -1,  0, -1, -1,  0},
                                        {  3,  0,  0, 13, -1,  3,  0, 12, -1, 6,  0,  9, -1,  7,  0,  0,  9},
                                        { -1, -1, -1,  0, -1, -1, -1,  0, -1, 0, -1, -1, -1,  0, -1, -1, -1},
                                        { -1, -1, -1,  0, -1, 6,  0, 11, 10, 11, 0, 12, -1,  0, -1, -1, -1},
                                        { -1, -1, -1,  0, -1, 0, 6,  14, 14, 14, 12, 0, -1,  0, -1, -1, -1},
                                        {  0,  0,  0, 15,  0, 13, 7, 15, 15, 15, 13, 7,  0, 15,  0,  0,  0},
                                        { -1, -1, -1,  0, -1, 0, 3,  11, 11, 11, 9, 0, -1,   0, -1, -1, -1},
                                        { -1, -1, -1,  0, -1, 7, 0,  0,  0,  0,  0, 13, -1,  0, -1, -1, -1},
                                        { -1, -1, -1,  0, -1, 0, -1, -1, -1, -1, -1, 0, -1,  0, -1, -1, -1},
                                        {  6,  0,  0, 15, 0, 11, 0,  12, -1, 6,  0, 11, 0, 15,  0,  0,  12},
                                        {  0, -1, -1,  0, -1, -1, -1, 0, -1, 0, -1, -1, -1, 0, -1, -1,  0},
                                        {  3,  12,-1,  7, 0, 14, 0,  11, 0, 11,  0, 14, 0,  13, -1, 6,  9},
                                        { -1,  0, -1,  0, -1, 0, -1, -1, -1, -1, -1,  0, -1,  0, -1,  0, -1},
                                        {  6,  11, 0,  9,-1, 3,  0,  12, -1, 6,  0, 9,  -1,  3,  0,  11, 12},
                                        {  0, -1, -1, -1, -1, -1, -1,  0, -1, 0, -1, -1, -1, -1, -1, -1,  0},
                                        {  3,  0,  0,  0,  0,  0,  0, 11,  0, 11,  0,  0, 0,  0,  0,  0,  9},
                                     };
    public readonly Vector3[] ghostHouseSequence = new Vector3[] { new Vector3(0, 0, 5.2f), new Vector3(6.8f, 0, 5.2f), new Vector3(6.8f, 0, -1.6f), new Vector3(-6.8f, 0, -1.6f), new Vector3(-6.8f, 0, 5.2f) };
    private readonly int virusScore = 10;
    private readonly int hcqScore = 20;
    private float ghostReleaseTimer = 0;

    // External game objects
    public CinemachineVirtualCamera vCam;
    public PlayerController player;
    public GhostController[] ghosts;
    /// <summary>
    /// One flag per ghost, sized in Awake and cleared at each start. Update reads indexes 0 to 3,
    /// so at least four ghosts must be assigned.
    /// </summary>
    private bool[] ghostInformed;
    public TMP_Text ui_scoreText;
    public TMP_Text ui_highscoreText;
    public TMP_Text announcementText;
    public TMP_Text debugText;
    public Image controllerImage;
    public GameObject livesPanel;
    public GameObject lifeIcon;
    public Transform walls;
    public Transform pillsContainer;
    public GameObject virusPrefab;
    public GameObject hcqPrefab;
    public GameObject ghostScorePrefab;
    public Sprite[] scoreSprites;

    // List of scores to gain an extra life
    private List<int> bonusScores = new List<int>() { 10000, 100000 };
    // Current score
    private int score;
    private int prevScore;
    // Number of viruses the player has eaten this level
    private int virusCount, virusEaten;
    // Stores the current level
    public int currentLevel;
    // Determines if the player has completed a level
    private bool levelComplete;
    private int levelBonus;
    // Count of the number of scared ghosts
    private int scaredGhostCount;
    // Determines the value for the ghost the player eats
    private int ghostCatchValue;
    // Determines if the player has started and can interact with game objects
    private bool actionStarted = false;
    // Stores the highscore
    private int highscore;
    // Determines if the game is over
    private bool gameOver;

    // Available bonus objects
    public GameObject[] bonusPrefabs;
    // The wait time between bonuses
    public float timeBetweenBonuses = 30;
    // The timer until a bonus will appear
    private float timeToNextBonus;
    // The current bonus object on the map
    private GameObject currentBonus;

    private AudioSource audioSrc;
    public AudioClip introClip, ghostsScaredClip, virusEatenClip, bonusEatenClip, hcqEatenClip, ghostEatenClip;

    /// <summary>
    /// Loads the highscore if there is one, othernwise, uses the default highscore
    /// </summary>
    private void LoadHighscore()
    {
        // With no saved key, highscore stays 0 and the text keeps its scene value.
        if (PlayerPrefs.HasKey("highscore"))
        {
            highscore = PlayerPrefs.GetInt("highscore");
            // D5 pads to five digits, so 420 shows as 00420.
            ui_highscoreText.text = highscore.ToString("D5");
        }
    }

    /// <summary>
    /// Saves the highscore to the registry
    /// </summary>
    private void SaveHighscore()
    {
        PlayerPrefs.SetInt("highscore", highscore);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Adds on score, and determines if player can gain a new life
    /// </summary>
    /// <param name="toAdd">The score to add</param>
    private void AddScore(int toAdd)
    {
        // A life is awarded only when the score goes strictly past the first threshold, so exactly
        // 10000 awards nothing yet. At most one threshold is consumed per call, and the list must
        // stay ascending because only its first entry is checked.
        score += toAdd;
        // Check for score bonus threshold
        if (bonusScores.Count > 0 && score > bonusScores[0])
        {
            // Add a new life
            Instantiate(lifeIcon, livesPanel.transform);
            bonusScores.RemoveAt(0);
        }
    }

    private void PopulatePills()
    {
        Vector3 currentGridCoords = new Vector3(-27.2f, 1, 27.51f);
        Instantiate(hcqPrefab, currentGridCoords, Quaternion.identity, pillsContainer);
        currentGridCoords = new Vector3(27.2f, 1, 27.51f);
        Instantiate(hcqPrefab, currentGridCoords, Quaternion.identity, pillsContainer);
        currentGridCoords = new Vector3(-27.2f, 1, -18.56f);
        Instantiate(hcqPrefab, currentGridCoords, Quaternion.identity, pillsContainer);
        currentGridCoords = new Vector3(27.2f, 1, -18.56f);
        Instantiate(hcqPrefab, currentGridCoords, Quaternion.identity, pillsContainer);

        currentGridCoords = Vector3.one;
        Collider[] cols = new Collider[1];
        virusCount = 0;
        // The bounds 28 and -33 sit past the last cell (27.2 and -32.2), so accumulated float
        // error neither drops nor adds a row or column.
        for (float x = GRID_LEFT; x < 28f; x += GRID_CELL_WIDTH)
        {
            for (float z = GRID_TOP; z > -33f; z -= GRID_CELL_HEIGHT)
            {
                // Keeps rows above z 12.5 or below -11, plus the columns at x -17 and 17 through
                // the middle band.
                if (z > 12.5 || z < -11f || x < 17.5 && x > 16.5 || x > -17.5 && x < -16.5)
                {
                    // Skips the x 0 column between z 18 and -19.
                    if (x < -1f || x > 1f || z > 18f || z < -19f)
                    {
                        currentGridCoords.x = x;
                        currentGridCoords.z = z;
                        // Any overlap within 0.75 other than a Ghost or Player collider blocks a
                        // virus at this point.
                        int colliderCount = Physics.OverlapSphereNonAlloc(currentGridCoords, 0.75f, cols);
                        int colCount = colliderCount;
                        for (int j = 0; j < colliderCount; j++)
                        {
                            if (cols[j].tag == "Ghost" || cols[j].tag == "Player")
                            {
                                colCount -= 1;
                            }
                        }
                        if (colCount == 0)
                        {
                            GameObject virus = Instantiate(virusPrefab, currentGridCoords, UnityEngine.Random.rotation, pillsContainer);
                            Animator anim = virus.GetComponent<Animator>();
                            // Speeds vary between 0.5 and 1, so the viruses do not animate in
                            // step.
                            anim.speed = UnityEngine.Random.Range(0.5f, 1f);
                            // Counts viruses remaining; VirusEaten decrements it and ends the
                            // level when it reaches 0.
                            virusCount += 1;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts a new level, or resets the level to how it was at the start
    /// </summary>
    public void StartLevel()
    {
        // To Prevent ghost movement during level start
        actionStarted = false;

        // Check if the player died
        if (player.PlayerDied)
        {
            // start the level start animation on the camera
            Animator camAnim = vCam.GetComponent<Animator>();
            camAnim.SetTrigger("LevelStart");
        }

        player.FirstPositions();
        for (int g = 0; g < ghosts.Length; g++)
        {
            ghosts[g].FirstPositions();
        }

        // If level is complete, proceed to next level
        if (levelComplete || livesPanel.transform.childCount > 0)
        {
            float announceDelay = 1;
            if (levelComplete)
            {
                virusEaten = 0;
                levelComplete = false;
                currentLevel += 1;
                // Level 1 uses index 0, clamped to the last prefab: with 3 prefabs, level 7 uses
                // index 2. BonusEaten also indexes scoreSprites with this value.
                levelBonus = Math.Min(currentLevel - 1, bonusPrefabs.Length - 1);
                // Update enables play only once the audio source stops, so the intro clip's length
                // sets the start delay.
                announceDelay = introClip.length;
                StartCoroutine(Announcement("Level " + currentLevel.ToString("D3"), announceDelay));
                PopulatePills();
                audioSrc.PlayOneShot(introClip);
            }
            else
            {
                player.CommenceToStart();
                foreach (GhostController ghost in ghosts)
                {
                    ghost.CommenceToStart();
                }

                // Each respawn consumes one life icon, and the icon count is the lives count; with
                // none left, StartLevel ends the game.
                Destroy(livesPanel.transform.GetChild(0).gameObject);
            }

            timeToNextBonus = timeBetweenBonuses;
            if (currentBonus != null)
            {
                Destroy(currentBonus);
            }
        }
        else
        {
            // Update does nothing further; Announcement loads IntroScene after its 2 second wait.
            gameOver = true;
            if (score > highscore)
            {
                highscore = score;
                ui_highscoreText.text = highscore.ToString("D5");
                SaveHighscore();
            }
            StartCoroutine(Announcement("GAME OVER", 2));
        }
    }

    private void Awake()
    {
        ghostInformed = new bool[ghosts.Length];
        // True so that the first StartLevel advances currentLevel (0 becomes 1) and populates the
        // pills.
        levelComplete = true;
        gameOver = false;
        LoadHighscore();
        audioSrc = GetComponent<AudioSource>();
        // Volume is stored as 0 to 10, so 7 gives 0.7. A missing key reads 0 and mutes the game.
        int currentVol = PlayerPrefs.GetInt("Volume");
        audioSrc.volume = currentVol / 10f;
    }

    // Start is called before the first frame update
    void Start()
    {
        score = 0;
        prevScore = score;
        StartLevel();
    }

    // Update is called once per frame
    void Update()
    {
        if (!gameOver)
        {
            if (actionStarted)
            {
                ghostReleaseTimer += Time.deltaTime;
                // Status updates
                if (!ghostInformed[0])
                {
                    // Release order is ghost 0 at once, ghost 1 after 5 s, ghost 2 after 31
                    // viruses, and ghost 3 after more than a third.
                    ghosts[0].CanLeaveHouse = true;
                    ghostInformed[0] = true;
                }
                if (!ghostInformed[1] && ghostReleaseTimer > 5)
                {
                    ghosts[1].CanLeaveHouse = true;
                    ghostInformed[1] = true;
                }
                // virusEaten resets only on a new level, so after a death ghosts 2 and 3 leave at
                // once if their thresholds were already passed.
                if (!ghostInformed[2] && virusEaten > 30)
                {
                    ghosts[2].CanLeaveHouse = true;
                    ghostInformed[2] = true;
                }
                // virusCount is the number remaining, so this is a shrinking third. With 240
                // spawned, 60 eaten leaves 180/3 = 60, which does not pass; 61 eaten leaves 59,
                // which does.
                if (!ghostInformed[3] && virusEaten > virusCount / 3)
                {
                    ghosts[3].CanLeaveHouse = true;
                    ghostInformed[3] = true;
                }
                // Score Update
                if (score != prevScore)
                {
                    ui_scoreText.text = score.ToString("D5");
                    prevScore = score;
                }
                // Bonus timer
                if (currentBonus == null)
                {
                    // The countdown runs only while no bonus exists. A destroyed bonus compares
                    // equal to null, so the countdown resumes once the bonus is eaten.
                    timeToNextBonus -= Time.deltaTime;
                    if (timeToNextBonus < 0)
                    {
                        currentBonus = Instantiate(bonusPrefabs[levelBonus]);
                        timeToNextBonus = timeBetweenBonuses;
                    }
                }
            }
            else
            {
                // Any sound on this source, one-shots included, holds back the start.
                if (!audioSrc.isPlaying)
                {
                    actionStarted = true;
                    player.CommenceToStart();
                    ghostReleaseTimer = 0;
                    for (int g = 0; g < ghosts.Length; g++)
                    {
                        ghostInformed[g] = false;
                        ghosts[g].CommenceToStart();
                    }
                }
            }

            // Quit back to Menu
            if (Input.GetKey(KeyCode.Escape))
            {
                SceneManager.LoadScene("IntroScene");
            }
        }


    }

    /// <summary>
    /// Handles virus collection, adding on score, and determining if the player has finished the level
    /// </summary>
    public void VirusEaten()
    {
        audioSrc.PlayOneShot(virusEatenClip);
        AddScore(virusScore);

        virusEaten++;
        // Reaching exactly 0 triggers completion once, after the last virus.
        virusCount -= 1;

        // If all viruses are eaten, then level is complete
        if (virusCount == 0)
        {
            levelComplete = true;
            player.LevelComplete();
            foreach (GhostController ghost in ghosts)
            {
                ghost.LevelComplete();
            }

            StartCoroutine(NextLevel());
        }
    }

    /// <summary>
    /// Handles the pill being eaten, as well as determining what ghosts to scare
    /// </summary>
    public void HCQEaten()
    {
        AddScore(hcqScore);

        // Reset Scared Ghosts status
        scaredGhostCount = 0;
        // Scare ghosts
        foreach (GhostController ghost in ghosts)
        {
            // If ghost is scared, add up scared ghosts
            if (ghost.SetFrightened())
            {
                // Only ghosts that SetFrightened reports as scared are counted, so
                // GhostNoLongerScared can stop the music after the last of them.
                scaredGhostCount += 1;
            }
        }
        // Indicate ghosts are scared and are vulnerable to being eaten
        audioSrc.PlayOneShot(hcqEatenClip);
        // The looping scared clip keeps the source busy until GhostNoLongerScared stops it.
        audioSrc.loop = true;
        audioSrc.clip = ghostsScaredClip;
        audioSrc.Play();
        // Scare counter
        ghostCatchValue = 1;
    }

    /// <summary>
    /// Reduces the count of scared ghosts when they return to the ghost house, or resume normal mode
    /// </summary>
    public void GhostNoLongerScared()
    {
        scaredGhostCount -= 1;

        // The count can go below zero from extra calls, and <= 0 still stops the loop. Stop also
        // cuts any one-shot playing on this source.
        if (scaredGhostCount <= 0 && audioSrc.isPlaying)
        {
            audioSrc.Stop();
            audioSrc.loop = false;
        }

    }

    /// <summary>
    /// Handles the bonus being eaten, as well as updating score and destroying the bonus prefab
    /// </summary>
    /// <param name="bonus">Bonus object that has been eaten</param>
    public void BonusEaten(GameObject bonus)
    {
        // Check there is a bonus
        if (currentBonus != null)
        {
            audioSrc.PlayOneShot(bonusEatenClip);
            GameObject bonusScoreTemp = Instantiate(ghostScorePrefab, bonus.transform.position, Quaternion.identity);
            SpriteRenderer spriteRender = bonusScoreTemp.GetComponentInChildren<SpriteRenderer>();
            spriteRender.sprite = scoreSprites[levelBonus];
            Animator scoreAnim = bonusScoreTemp.GetComponent<Animator>();
            scoreAnim.Play("GhostScore");
            Destroy(bonusScoreTemp, 1.1f);

            Bonus bonusScript = bonus.GetComponent<Bonus>();
            AddScore(bonusScript.score);
            Destroy(bonus);
        }
    }

    /// <summary>
    /// Animates and updates the score for eating a scared ghost
    /// </summary>
    /// <param name="pos">Position of the ghost that was eaten</param>
    public void GhostEaten(Vector3 pos)
    {
        audioSrc.PlayOneShot(ghostEatenClip);
        // Use a gameobject temporarily to display the score animation
        GameObject ghostScoreTemp = Instantiate(ghostScorePrefab, pos, Quaternion.identity);
        SpriteRenderer spriteRender = ghostScoreTemp.GetComponentInChildren<SpriteRenderer>();
        spriteRender.sprite = scoreSprites[ghostCatchValue];
        Animator scoreAnim = ghostScoreTemp.GetComponent<Animator>();
        scoreAnim.Play("GhostScore");
        // Destroy the score object once the animation plays
        Destroy(ghostScoreTemp, 1.1f);
        // Set the score and increment for the next ghost eaten
        AddScore((int)Math.Pow(2, ghostCatchValue) * 100);
        ghostCatchValue += 1;
    }

    /// <summary>
    /// Stops all ghosts and the player, and plays the kill animation on the camera and the player
    /// </summary>
    public void PlayerKilled()
    {
        // Ensure scared ghosts do not eat the player
        scaredGhostCount = 0;
        // Zeroing first makes this call drop the count to -1, which stops the scared loop however
        // many ghosts were scared.
        GhostNoLongerScared();

        // Start the death animation on the camera
        Animator camAnim = vCam.GetComponent<Animator>();
        camAnim.SetTrigger("PlayerKilled");

        player.Killed();

        foreach (GhostController ghost in ghosts)
        {
            ghost.LevelComplete();
        }
    }

    /// <summary>
    /// Starts a new level after a wait time
    /// </summary>
    /// <returns></returns>
    IEnumerator NextLevel()
    {
        // Stop any audio that might be playing from the player completing the level
        audioSrc.Stop();
        audioSrc.loop = false;
        yield return new WaitForSeconds(3f);
        StartLevel();
    }

    /// <summary>
    /// Show announcement
    /// </summary>
    /// <param name="announceText">The announcement text to display</param>
    /// <param name="delayTime">How long the announcement will show for</param>
    /// <returns>IEnumerator</returns>
    IEnumerator Announcement(string announceText, float delayTime)
    {
        announcementText.text = announceText;
        announcementText.GetComponentInParent<CanvasGroup>().alpha = 1f;
        yield return new WaitForSeconds(delayTime);
        announcementText.GetComponentInParent<CanvasGroup>().alpha = 0f;
        // Only the game-over announcement leads back to the menu.
        if (gameOver)
        {
            SceneManager.LoadScene("IntroScene");
        }
    }
}
