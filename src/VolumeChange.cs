/*
 * Links a Slider on the same GameObject to the global AudioListener volume, copying the slider
 * value into it or the volume back into the slider.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class VolumeChange : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }

    public void setMasterVolume()
    {
        Slider sliderComponent = GetComponent<Slider>();
        AudioListener.volume = sliderComponent.value;
    }

    public void setVolumeSliderToMaster()
    {
        Slider sliderComponent = GetComponent<Slider>();
        sliderComponent.value = AudioListener.volume;
    }
}
