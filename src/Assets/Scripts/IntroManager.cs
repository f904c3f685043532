// Controls the entire intro
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class IntroManager : MonoBehaviour
{
    // UI Fields
    public TMP_Text ui_highscoreText;
    public CanvasGroup pressPlay;
    public TMP_Text startMessage;
    private float overallDelay;
    public Slider volumeSlider;
    public HaCQManIntro hacqman;

    private AudioSource audioSrc;       // volume slider also controls this source

    void Start()
    {
        // Sync volume with the saved setting
        audioSrc = GetComponent<AudioSource>();
        int vol = PlayerPrefs.GetInt("Volume");
        volumeSlider.value = vol;
        audioSrc.volume = vol * .1f;
        
        // Turn off the text
        pressPlay.alpha = 0f;
        overallDelay = 0f;

        // Work out the time this will all take
        GameObject[] ghosts = GameObject.FindGameObjectsWithTag("Ghost");
        foreach(GameObject ghost in ghosts) {
            GhostIntro g = ghost.GetComponent<GhostIntro>();
            
            // Get the max time
            float ghostTime = g.entryDelay + g.entryTime + g.rotateTime;
            if(ghostTime > overallDelay) {
                overallDelay = ghostTime;
            }
        }
        overallDelay++;

        // Highscore
        if(PlayerPrefs.HasKey("highscore")) {
            ui_highscoreText.text = PlayerPrefs.GetInt("highscore").ToString("D5");
        }
    }

    void Update()
    {
        // Sort out timings
        overallDelay -= Time.deltaTime;
        if(overallDelay < 0f) {
            pressPlay.alpha = 1f;
            hacqman.GhostsOnDeck();
        }

        // Handle input
        if(Input.GetKey(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    // Volume slider
    public void VolumeChanged() {
        audioSrc.volume = volumeSlider.value * .1f;
        PlayerPrefs.SetInt("Volume", (int)volumeSlider.value);
        PlayerPrefs.Save();
        audioSrc.Play();
    }

}
