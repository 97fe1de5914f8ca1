/*
 * Handles speed-hack and injection detection callbacks alike: shows an error popup, activates the
 * wait and loading panels, and deactivates a camera's GameObject.
 */
using UnityEngine;

public class Anticheat : MonoBehaviour {
    void Start() {
    }

    void Update() {

    }

    void OnSpeedHackDetected()
    {
        UIManager.instance.popupAlert("ERR 901 - CPU Clock Error\nRestart game.");
        UIManager.instance.waitPanel.SetActive(true);
        UIManager.instance.loadingPanel.SetActive(true);
        // FindObjectOfType returns a single active camera, so only that one camera's object is
        // disabled.
        Camera mainCam = FindObjectOfType<Camera>();
        mainCam.gameObject.SetActive(false);
    }

    void OnInjectionDetected()
    {
        UIManager.instance.popupAlert("ERR 902 - DLL Mismatch Error.");
        UIManager.instance.waitPanel.SetActive(true);
        UIManager.instance.loadingPanel.SetActive(true);
        Camera mainCam = FindObjectOfType<Camera>();
        mainCam.gameObject.SetActive(false);
    }
}
