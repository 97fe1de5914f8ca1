/*
 * Records a screen region into an animated GIF and, on Android, offers it to other apps. The
 * button toggles between StartRecord and StopRecord, and Update stops recording once the time
 * limit passes. StartRecord picks a numbered file path and a capture rectangle for GifMaker.
 * StopRecord ends capture and SaveGif starts encoding; OnSaveComplete then re-enables the buttons
 * and starts sharing. The frame-capture callbacks switch the UI canvas render mode.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class GIF : MonoBehaviour
{
    public Text statusText;
    public Text recordButtonText;
    public Button recordButton;
    public Button closeButton;

    private bool isRecording;
    private float recordStartTime;
    /// <summary>
    /// Recording stops automatically once Time.fixedTime passes recordStartTime plus this many
    /// seconds.
    /// </summary>
    private const float MAX_RECORD_SEC = 25.0f;

    /// <summary>
    /// Set by StartRecord and read by SaveGif, OnSaveComplete and AndroidImageShare, so it must
    /// stay unchanged from the start of recording until sharing.
    /// </summary>
    private string fileSavingTo;
    public GameObject border;

    public void HandleRecordButton()
    {
        if (isRecording) {
            StopRecord();
        } else {
            StartRecord();
        }
    }

    private void StartRecord()
    {
        // Set the file output location for saving
        fileSavingTo = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        // GIF is saved in the desktop for PC, and the persistent data path for Android
        if (Application.platform == RuntimePlatform.Android) {
            fileSavingTo = Application.persistentDataPath;
        }
        
        // Each call takes a new number from GetGIFNumber, so successive recordings go to separate
        // files.
        fileSavingTo += Path.DirectorySeparatorChar
                        + "MarchOfIndustry-" + GetGIFNumber() + ".gif";

        // Get the border location to take the screenshot at
        Vector3 canvasScale = GameObject.Find("UI Canvas").GetComponent<RectTransform>().localScale;
        RectTransform borderRectTransform = GetComponent<RectTransform>();
        Vector3 borderPosition = borderRectTransform.transform.position;
        // Shifts from the object's position to its lower-left corner by half its size times the
        // canvas scale, which is the corner when the pivot is centred; a 400×260 rect on a canvas
        // scaled 0.5 shifts by (100, 65).
        borderPosition -= new Vector3(borderRectTransform.rect.width/2 * canvasScale.x, borderRectTransform.rect.height/2 * canvasScale.y, 0);
        Vector2 borderInScreenPoint = RectTransformUtility.WorldToScreenPoint(null, borderPosition);

        int x = (int)borderInScreenPoint.x;
        int y = (int)borderInScreenPoint.y;

        // Scaled like the corner offset, so the capture rect is measured in screen pixels.
        int width = (int)(borderRectTransform.rect.width * canvasScale.x);
        int height = (int)(borderRectTransform.rect.height * canvasScale.y);

        Debug.Log("Capturing at: " + borderInScreenPoint.x + ", " + borderInScreenPoint.y);

        GifMaker.Instance.renderTextureWidth = Screen.width;
        GifMaker.Instance.renderTextureHeight = Screen.height;

        GifMaker.GifRecordOptions rOptions = new GifMaker.GifRecordOptions(Camera.main, 
            0.1f, new Rect(x, y, width, height), width, height,
            OnStartFrameCapture, OnEndFrameCapture);
        GifMaker.Instance.resizeTargetWidth = 400;
        GifMaker.Instance.resizeTargetHeight = 260;
        GifMaker.StartRecord(rOptions);

        isRecording = true;
        recordStartTime = Time.fixedTime;
        recordButtonText.text = S._("Stop Record");
    }

    private void StopRecord()
    {
        recordButtonText.text = S._("Please Wait...");
        // Both buttons stay disabled until OnSaveComplete runs, so no new recording can start
        // while the GIF is still encoding.
        recordButton.enabled = false;
        closeButton.enabled = false;

        GifMaker.StopRecord();

        isRecording = false;
        
        SaveGif();
    }

    private void SaveGif()
    {
        // See https://code.google.com/p/ngif/ for info
        // on setting delayTime, quality, etc

        GifMaker.GifEncodeOptions options = new GifMaker.GifEncodeOptions(fileSavingTo,
            0, 1f, 0.1f, OnSaveComplete);

        GifMaker.SaveGif(options);
        statusText.text = S._("Please Wait...");
    }

    void Update()
    {
        if (isRecording) {
            float timeLeft = recordStartTime + MAX_RECORD_SEC - Time.fixedTime;
            if (timeLeft <= 0) {
                StopRecord();
            } else {
                // (int)timeLeft + 1 rounds the display up: 24.3 s left shows 25 and 0.4 s shows 1,
                // so the label never reads 0 while recording.
                statusText.text = S._("Recording!\nMax record time left: {0} sec.", (int)timeLeft + 1);
            }
        }
    }

    private void OnSaveComplete()
    {
        // On Android the path is not shown; the share intent below offers the file instead.
        if (Application.platform == RuntimePlatform.Android) {
            statusText.text = S._("OK");
        } else {
            statusText.text = "GIF animation is saved to " + fileSavingTo;
        }
        recordButton.enabled = true;
        closeButton.enabled = true;
        recordButtonText.text = S._("Start Record");

        if (Application.platform == RuntimePlatform.Android) {
            AndroidImageShare();
        }
    }

    private void AndroidImageShare()
    {
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + fileSavingTo);


        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "March of Industry GIF");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), "March of Industry GIF");

        intentObject.Call<AndroidJavaObject>("setType", "image/gif");

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

        currentActivity.Call("startActivity", intentObject);
    }

    void OnEndFrameCapture()
    {
        UIManager.instance.canvas.renderMode = RenderMode.ScreenSpaceOverlay;
    }

    void OnStartFrameCapture()
    {
        // Camera space makes Camera.main, the same camera given in the record options, draw the
        // canvas, whereas an overlay canvas is drawn by no camera; OnEndFrameCapture switches it
        // back to overlay.
        UIManager.instance.canvas.renderMode = RenderMode.ScreenSpaceCamera;
        UIManager.instance.canvas.worldCamera = Camera.main;
        UIManager.instance.canvas.sortingLayerName = "Cursor";
    }

    private int GetGIFNumber()
    {
        var key = "gifNumber";
        int gifNumber = 0;
        if (PlayerPrefs.HasKey(key)) {
            // The first call finds no key and returns 0; later calls return the stored value plus
            // one and store it, so numbering continues across sessions.
            gifNumber = PlayerPrefs.GetInt(key) + 1;
        }
        PlayerPrefs.SetInt(key, gifNumber);

        return gifNumber;
    }
}
