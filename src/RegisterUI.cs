using System;
using UnityEngine;
using UnityEngine.UI;

public class RegisterUI : MonoBehaviour {
    // Reference to the text fields of the registration form
    public InputField usernameText;
    public InputField passwordText;
    public InputField passwordConfirmText;
    public InputField emailText;
    public Toggle newsletterToggle;
    public Toggle legalToggle;
    public Text tipText; // tipText shows helpful information for the user filling out the form

    // Reference to toggling phases of the register process
    public GameObject phase2; // Shows all but terms/conditions/newsletter
    public GameObject phase3; // Show terms/conditions/newsletter and create account button.

    // Color of the Email input field to catch the users attention when left blank
    public Color warnEmailColor;
    // Colorblock used to replace the Email input fields colors when it needs attention
    ColorBlock emailNormalColors;
    ColorBlock emailWarnColors;

    // Use this for initialization
    void Start () {
        emailNormalColors = emailText.colors;
        // ColorBlock is a struct, so changing this copy leaves the normal colors untouched.
        emailWarnColors = emailText.colors;
        emailWarnColors.normalColor = warnEmailColor;
	}
	
	// Update is called once per frame
	void Update () {

        // Show helpful tooltips for filling out the registration form
        if (usernameText.isFocused) {
            tipText.text = S._("What's the name of your weapons business?") + "\n<color=#CCC>" +
                S._("This is your username and it is how you will be known publicly.  It cannot be changed later -- choose carefully!") + "</color>";
        }else if(passwordText.text != String.Empty && passwordText.text != passwordConfirmText.text) {
            tipText.text = "<color=#FF0000FF>"+S._("Passwords do not match") +"</color>";
        } else if (legalToggle.isOn && emailText.text == String.Empty) {
            // The closing color tag sits inside the translated string, so each translation must
            // keep it.
            tipText.text = "<color=#FF0000FF>" + S._("E-mail is optional, but if you forget your password later you could get locked out of your account and you will be sad :'(</color>");
            emailText.colors = emailWarnColors;
        } else {
            tipText.text = String.Empty;
            // Restores the colors on every frame in which no other tip applies.
            emailText.colors = emailNormalColors;
        }

        // When a username is entered, show the next fieds for entry
        if (usernameText.text != String.Empty) {
            // Nothing here hides phase2 again, so it stays shown after the username is cleared.
            phase2.SetActive(true);
        }

        // When a Password is entered AND it matches the confirm password, show the final signup fields
        if (passwordText.text != String.Empty && passwordText.text == passwordConfirmText.text) {
            phase3.SetActive(true);
        }

    }
}
