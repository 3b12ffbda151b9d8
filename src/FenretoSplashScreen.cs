using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class FenretoSplashScreen : MonoBehaviour
{
    #region Members

    public Image fadeInOutGroup;
    [SerializeField]
    private AudioClip fenretoSound;
    public SpriteRenderer logoAnimated;
    public SpriteRenderer logoText;

    static readonly Color colorFadeFull = new Color(0,0,0,1);
    static readonly Color colorFadeTransparent = new Color(0,0,0,0);

    private float fadeOutTime = 1;

    private Animator animator;

    private bool logoFinished;

    private bool isSoundMuted;
    public GameObject loadingScreen;

    /// <summary>
    /// Turns off all Unity logging, then shows the logo sprites under a fully black overlay so they
    /// can fade in.
    /// </summary>
    void Awake() {
        Debug.unityLogger.logEnabled = false;

        // Find animator
        if (logoAnimated != null) {
            animator = logoAnimated.transform.GetComponent<Animator>();
        }

        // Disable Loading Indicator controller by default
        loadingScreen.SetActive (false);

        // Make sprites visible
        logoAnimated.gameObject.SetActive(true);
        logoText.gameObject.SetActive(true);

        // Set fade status to full previous to fading in
        if (fadeInOutGroup) {
            fadeInOutGroup.color = colorFadeFull;
        }

        // A missing "sound_muted" key reads as 0, which means not muted.
        isSoundMuted = PlayerPrefs.GetInt ("sound_muted") == 1 ? true : false;
    }

    void Start() {
        StartCoroutine(FadeInOut());
    }

    /// <summary>
    /// Sequence: wait for the clip to load, fade the overlay in about one second, play the logo
    /// animation, wait for LoadNextScene, fade to black in about a third of a second, show loading,
    /// fade back in, then load "Loader".
    /// </summary>
    IEnumerator FadeInOut() {
        // Wait for the sound we are about to play to load
        while (fenretoSound != null && fenretoSound.loadState != AudioDataLoadState.Loaded) {
            yield return null;
        }

        // Fade in effect
        while (fadeInOutGroup && fadeInOutGroup.color.a > 0) {
            // Alpha drops by deltaTime per frame, so a full fade from 1 to 0 takes about one
            // second.
            fadeInOutGroup.color = new Color(fadeInOutGroup.color.r, fadeInOutGroup.color.g, fadeInOutGroup.color.b, fadeInOutGroup.color.a - Time.deltaTime);
            yield return null;
        }

        // Make our image transparent
        if (fadeInOutGroup) {
            fadeInOutGroup.color = colorFadeTransparent;
        }
        
        // Start our Fenreto animation
        animator.SetTrigger("LogoAnimation");

        // Wait for animation to finish
        while (logoFinished == false) {
            yield return null;
        }

        // Fade Out effect
        if (fadeInOutGroup) {
            while (fadeInOutGroup.color.a < 1) {
                // The rate is tripled, so the fade to black takes about a third of a second.
                fadeInOutGroup.color = new Color(fadeInOutGroup.color.r, fadeInOutGroup.color.g, fadeInOutGroup.color.b, fadeInOutGroup.color.a + Time.deltaTime * 3);
                yield return null;
            }

            // Make our image black
            fadeInOutGroup.color = colorFadeFull;
        }

        // Disable our main logo in case the fade effect was interrupted
        logoAnimated.enabled = false;
        logoText.enabled = false;

        // Enable loading indicator controller 
        loadingScreen.SetActive (true);

        // Fade back in to reveal the loading indicator
        if (fadeInOutGroup) {
            while (fadeInOutGroup.color.a > 0) {
                fadeInOutGroup.color = new Color(fadeInOutGroup.color.r, fadeInOutGroup.color.g, fadeInOutGroup.color.b, fadeInOutGroup.color.a - (Time.deltaTime * 3));
                yield return null;
            }

            // Make sure our image is transparent
            fadeInOutGroup.color = colorFadeTransparent;
        }
            
        // The load is reached only after logoFinished has been set. If the animation never calls
        // LoadNextScene, the splash waits forever.
        SceneManager.LoadScene("Loader");
    }

    /// <summary>
    /// Called when the logo animation ends. It releases the wait in FadeInOut.
    /// </summary>
    public void LoadNextScene() {
        logoFinished = true;
    }

    // This function is called from the animator
    public void PlaySound() {
        if (isSoundMuted) {
            return;
        }

        if (fenretoSound) {
            // The clip plays at the main camera's position, so Camera.main must exist while the
            // animation runs.
            AudioSource.PlayClipAtPoint(fenretoSound, Camera.main.transform.position);
        }
    }

    #endregion


}
