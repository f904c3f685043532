// Controls the intro
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Moves this object back and forth along x between its start point and that point's mirror across
/// x = 0, turning it round at each end. Once GhostsOnDeck is called, it also cycles three panels
/// every showTime seconds.
/// </summary>
public class HaCQManIntro : MonoBehaviour
{
    public float timeToTraverse = 10f;
    public float delay;
    private Vector3 startPos, targetPos;
    private float moveT;
    public GameObject virus;
    public GameObject HCQ;
    public GameObject zinc;
    public GameObject azithromycin;
    public CanvasGroup scoresPanel1;
    public CanvasGroup scoresPanel2;
    public CanvasGroup spuggiehawk;

    /// <summary>
    /// showTime is how long each panel stays up. shownFor starts at the same 4 seconds, so the
    /// first panel appears 4 seconds after GhostsOnDeck.
    /// </summary>
    private float showTime = 4f;
    private float shownFor = 4f;
    private bool displayScores;

    void Start()
    {
        scoresPanel1.alpha = 0f;
        scoresPanel2.alpha = 0f;
        spuggiehawk.alpha = 0f;
        HCQ.SetActive(false);
        virus.SetActive(false);
        zinc.SetActive(false);
        azithromycin.SetActive(false);

        // Set the positions
        startPos = transform.position;
        targetPos = startPos;
        // The target is the start mirrored across x = 0; for example, a start x of -12 gives a
        // target x of 12.
        targetPos.x = -startPos.x;
        moveT = 0f;
    }

    void Update()
    {
        // Releasing space or any touch loads GameScene at once, even while delay is still counting
        // down.
        if(Input.GetKeyUp(KeyCode.Space) || Input.touchCount>0) {
            SceneManager.LoadScene("GameScene");
        }

        delay -= Time.deltaTime;
        if(delay < 0f) {

            moveT += Time.deltaTime;    
            if(moveT < timeToTraverse) {
                transform.position = Vector3.Lerp(startPos, targetPos, moveT / timeToTraverse);
            } else {

                // Swap direction
                Vector3 rot = transform.rotation.eulerAngles;
                // Negating the yaw turns the object to face back the way it came; for example, 90
                // becomes -90.
                rot.y = -rot.y;
                transform.rotation = Quaternion.Euler(rot);

                // Swapping the endpoints and resetting moveT makes the next traverse run in
                // reverse.
                Vector3 temp = startPos;
                startPos = targetPos;
                targetPos = temp;

                moveT = 0f;
            }
        } 
        if (displayScores)
        {
            shownFor -= Time.deltaTime;
            if (shownFor < 0f) {
                // The next state depends on which panel is visible now: panel 1 leads to panel 2,
                // panel 2 leads to spuggiehawk, and anything else leads to panel 1. Start leaves
                // all alphas at 0, so the first switch falls to the else branch, which shows panel
                // 1 with virus and HCQ.
                if (scoresPanel1.alpha > 0.5) {
                    scoresPanel1.alpha = 0f;
                    scoresPanel2.alpha = 1f;
                    virus.SetActive(false);
                    HCQ.SetActive(false);
                    zinc.SetActive(true);
                    azithromycin.SetActive(true);
                } else if (scoresPanel2.alpha > 0.5) {
                    scoresPanel2.alpha = 0f;
                    spuggiehawk.alpha = 1f;
                    zinc.SetActive(false);
                    azithromycin.SetActive(false);
                } else {
                    spuggiehawk.alpha = 0f;
                    scoresPanel1.alpha = 1f;
                    virus.SetActive(true);
                    HCQ.SetActive(true);
                }
                shownFor = showTime;
            }
        }
    }

    /// <summary>
    /// This only sets a flag, so calling it on every frame changes nothing after the first call.
    /// </summary>
    public void GhostsOnDeck() {
        displayScores = true;
    }
}
