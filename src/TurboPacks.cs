/*
 * Fills three price labels with translated "Buy: {0}" text at start and passes a chosen pack ID to
 * the game manager's buy system.
 */
using UnityEngine;
using UnityEngine.UI;

public class TurboPacks : MonoBehaviour
{
    public Text turboText;
    public Text supporterText;
    public Text superSupporterText;

	// Use this for initialization
	void Start ()
    {
        turboText.text = S._("Buy: {0}", "$3.99");
        supporterText.text = S._("Buy: {0}", "$9.99");
        superSupporterText.text = S._("Buy: {0}", "$19.99");
    }
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    public void BuyPack(int packID)
    {
        GameManager.getInstance().buySystem.InitializeBuy(packID);
    }
}
