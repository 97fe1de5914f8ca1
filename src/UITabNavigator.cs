using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Tab moves the selection down and Shift+Tab moves it up, following each Selectable's navigation
/// links.
/// </summary>
public class UITabNavigator : MonoBehaviour
{
    EventSystem system;
    public Button onReturn;
    
    void Start() 
    { 
        // Cached once, so an EventSystem made current later is not picked up.
        system = EventSystem.current; 
    }
 
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // With nothing selected there is no next entry, so the first entry is selected below.
            Selectable next = system.currentSelectedGameObject == null ? null : (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                ? system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp()
                : system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

            if (next != null)
            {
                InputField inputfield = next.GetComponent<InputField>();
                if (inputfield != null)
                    inputfield.OnPointerClick(new PointerEventData(system));  //if its an input field, also set the text caret

                system.SetSelectedGameObject(next.gameObject);

            }
            else
            {
                // At the end of the chain, or with nothing selected, selection goes to the first
                // entry of Selectable.allSelectables.
                next = Selectable.allSelectables[0];
                system.SetSelectedGameObject(next.gameObject);
            }
        }
        else if (onReturn != null && Input.GetKeyDown(KeyCode.Return))
        {
            if (onReturn.isActiveAndEnabled)
            {
                onReturn.onClick.Invoke();
            }
        }
    }
}
