/*
 * Shows a banner panel for a level-up or a finished tech age, choosing its text, fanfare,
 * background sprite and duration. Start registers the single static instance, loads the three
 * clips from Resources and hides the panel. Callers then reach it through getInstance and call
 * triggerPanel, which reactivates the object and runs the panelShow coroutine. Timed panels hide
 * themselves after the wait, while the others show the close button and stay up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpPanel : MonoBehaviour
{
    /// <summary>
    /// Seconds a timed panel stays up. SEC_WAIT_AGEUP is assigned only in branches that also turn
    /// off self-dismissal, so it does not end those panels.
    /// </summary>
    private const float SEC_WAIT_EXPANSION = 5.0f;
    private const float SEC_WAIT_AGEUP = 8.0f;

    private AudioClip levelUpFanfare;
    private AudioClip ageUpFanfare;
    private AudioClip smallFanfare;

    public Text headerText;
    public Sprite timedBackground;
    public Sprite userdrivenBackground;
    public Button closeButton;

    /// <summary>
    /// Set in Start, so getInstance returns null until this component's Start has run.
    /// </summary>
    private static LevelUpPanel instance;

    public LevelUpPanel()
    {
    }

    void Start()
    {
        instance = this;
        levelUpFanfare = Resources.Load<AudioClip>("SFX/Vocals/MilitaryIndustrialComplex");
        ageUpFanfare = Resources.Load<AudioClip>("SFX/AgeUpFanfare");
        smallFanfare = Resources.Load<AudioClip>("SFX/SmallFanfare");

        gameObject.SetActive(false);
    }

    void Update()
    {
        
    }

    public static LevelUpPanel getInstance()
    {
        return instance;
    }

    public void triggerPanel(bool isAgeUp = false, int techAgeJustFinished = 0)
    {
        // The object must be active before StartCoroutine, since Unity cannot start a coroutine on
        // an inactive GameObject.
        gameObject.SetActive(true);
        StartCoroutine(panelShow(isAgeUp, techAgeJustFinished));
    }

    /// <summary>
    /// Chooses text, sound and duration by case: a plain expansion waits 5 s with the level-up
    /// fanfare, tech ages 1 to 4 play the age-up fanfare and stay until closed, and 5 waits 5 s
    /// with the small fanfare.
    /// </summary>
    IEnumerator panelShow(bool isAgeUp, int techAgeJustFinished)
    {
        // These defaults are the expansion case. With isAgeUp set, a techAgeJustFinished above 5
        // matches no branch, so they apply and headerText keeps its previous text.
        float wait = SEC_WAIT_EXPANSION;
        AudioClip audioClip = levelUpFanfare;
        Image background = GetComponent<Image>();
        string newItemsUnlockedText = "\n<size=8> </size>\n<size=22><color=#06A7E8FF>" + S._("New items for sale in shop") + "</color></size>";
        bool selfDismiss = true;
        if (!isAgeUp) // Normal Level up / expansion
        {
            headerText.text = S._("Military Industrial Complex Expanded!!");
            headerText.text += newItemsUnlockedText;
        }
        else if (techAgeJustFinished < 4)
        {
            string tease = S._("National Spirit");
            headerText.text = S._("Tech age {0}/4 complete!", techAgeJustFinished) + "\n<size=16><i>" + S._("Finish all 4 to unlock {0}", tease) + "</i></size>\n<size=6> </size>\n";
            headerText.text += newItemsUnlockedText;
            wait = SEC_WAIT_AGEUP;
            audioClip = ageUpFanfare;
            selfDismiss = false;
        }
        else if (techAgeJustFinished == 4 )
        {
            headerText.text = S._("Tech age {0}/4 complete!", techAgeJustFinished) + "\n<size=6> </size>\n<color=#34cb3bFF>" + S._("Promotion Available!") + "</color>";
            wait = SEC_WAIT_AGEUP;
            audioClip = ageUpFanfare;
            selfDismiss = false;
        }
        else if (techAgeJustFinished == 5)
        {
            headerText.text = S._("All Items Discovered!") + "<size=6> </size>\n<color=#34cb3bFF>" + S._("Promotion Available!") + "</color>";
            audioClip = smallFanfare;
        }
        gameObject.SetActive(true);
        Progression.getInstance().stopSound();
        GetComponent<AudioSource>().PlayOneShot(audioClip);
        // Timed and user-closed panels get different background sprites, and only user-closed ones
        // show the close button.
        background.sprite = selfDismiss ? timedBackground : userdrivenBackground;
        closeButton.gameObject.SetActive(!selfDismiss);
        yield return new WaitForSeconds(wait);
        // A timed panel hides itself once the wait is over; deactivating the object also ends this
        // coroutine. The others wait for the close button.
        if (selfDismiss) gameObject.SetActive(false);

    }
}
