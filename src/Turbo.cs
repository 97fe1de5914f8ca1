/*
 * Changes game speed in two steps. RequestTurbo stores this instance and asks InventoryManager for
 * a forced server sync. InventorySyncFinishedCallback then either shows the upsell panel or
 * applies the speed through DoTurbo.
 */
using UnityEngine;

public class Turbo : MonoBehaviour
{
    public static Turbo instance;

    public void RequestTurbo(int turboAmt)
    {
        instance = this;
        InventoryManager.GetInstance().SyncInventoryWithServerForced(turboAmt);
    }

    private void DoTurbo(int turboAmt)
    {
        // For example, 2 runs game time twice as fast. Values outside 1 to 3 still set the scale
        // but play no sound.
        Time.timeScale = turboAmt;

        AudioClip sfx = null;
        if (turboAmt == 1)
        {
            sfx = Resources.Load<AudioClip>("SFX/Turbo_1x");
        }
        else if (turboAmt == 2)
        {
            sfx = Resources.Load<AudioClip>("SFX/Turbo_2x");
        }
        else if (turboAmt == 3)
        {
            sfx = Resources.Load<AudioClip>("SFX/Turbo_3x");
        }
        if (sfx != null)
            CursorPlacement.PlaySoundViaUI(sfx);
    }

    public void InventorySyncFinishedCallback(int turboAmt)
    {
        if (!GameManager.getInstance().HasPurchasedTurbo())
        {
            UIManager.instance.turboUpsellPanel.SetActive(true);
        }
        else
        {
            DoTurbo(turboAmt);
            MainMenuButtonToggler.instance.UpdateShopVisibilityDependingOnProgression();

        }
    }
}
