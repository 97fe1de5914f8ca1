using UnityEngine;
using UnityEngine.UI;

/**
 * Keeps an updated list of the resources that the player has
 * created at least once
 */
public class DisplayResourceList : MonoBehaviour {
    
    Font textFont;
    
	// Use this for initialization
	void Start () {
		textFont = Resources.Load<Font> ("UI/LAIKA");

		// Generate the initial list
		regenerate ();
	}
	
	/// <summary>
	/// Rebuilds the whole list from scratch; call it after a resource count changes so new entries
	/// show up.
	/// </summary>
	public void regenerate() {

		// Get rid of all children of the resource list
		clearChildren ();
		
		int hasBuilt = 0;
        int hasntBuilt = 0;
		
		// Assumes enum values run 0..n-1 in order, since each index is cast straight back to a
		// ResourceType.
		int resourceTypeCount = System.Enum.GetValues (typeof(Resource.ResourceType)).Length;

        // Start at 1 because None doesn't spawn
        for (int i = 1; i < resourceTypeCount; i++) {
            // A type counts as discovered once at least one has been made; undiscovered types keep
            // a row so the list length never changes.
            if (Resource.howManyOfResourceMade((Resource.ResourceType)i) > 0) {

                // Create container
                var container = new GameObject();
                container.transform.SetParent(gameObject.transform, false);
                var containerTransform = container.AddComponent<RectTransform>();
                container.AddComponent<CanvasRenderer>();
                var layoutGroup = container.AddComponent<HorizontalLayoutGroup>();

                // Image
                var imageObject = new GameObject ();
                var image = imageObject.AddComponent<Image>();
                image.sprite = Resource.getSprite((Resource.ResourceType) i);
                image.preserveAspect = true;
                imageObject.transform.SetParent (container.transform, false);
                
                // Textbox
                var textObject = new GameObject ();
                var text = textObject.AddComponent<Text> ();
                text.text = Resource.getResourceDisplayName((Resource.ResourceType) i, true);
                text.font = textFont;
                textObject.transform.SetParent (container.transform, false);
                // Align left
                text.alignment = TextAnchor.MiddleLeft;
                // Offset and set size
                text.fontSize = 14;
                // Shifts the label 50 units up inside its row, relative to the image beside it.
                Vector2 textOffset = new Vector2(0, 50);
                textObject.transform.localPosition = textOffset;
                // Add outline to make it legible
                textObject.AddComponent<Outline>();

                CraftLookup.DependencyData dependencies = CraftLookup.getInstance().getCraftingInputs((Resource.ResourceType)i);

                // A zero dependency means no recipe, so base resources show only their name; the
                // second input is optional.
                if (dependencies.dependency1 != 0) {
                    // Rich text colour tag greys out the recipe line so it stands apart from the
                    // name.
                    text.text += "\n<color=#CCCCCCFF>";
                    if (dependencies.dependency2 != 0) {
                        text.text += S._("Recipe: {0} + {1}",
                            Resource.getResourceDisplayName(dependencies.dependency1, false),
                            Resource.getResourceDisplayName(dependencies.dependency2, false));
                    } else {
                        text.text += S._("Recipe: {0}", Resource.getResourceDisplayName(dependencies.dependency1, false));
                    }

                    text.text += "</color>";
                }
                
                hasBuilt ++;
                
            } else {

                // Create container
                var container = new GameObject();
                container.transform.SetParent(gameObject.transform, false);
                var containerTransform = container.AddComponent<RectTransform>();
                container.AddComponent<CanvasRenderer>();
                var layoutGroup = container.AddComponent<HorizontalLayoutGroup>();

                // Image
                var imageObject = new GameObject();
                var image = imageObject.AddComponent<Image>();
                image.sprite = Resource.getSprite((Resource.ResourceType)i);
                // Hides the sprite at once (zero duration) while still reserving its space in the
                // layout, so unknown items keep the same row shape.
                image.CrossFadeAlpha(0, 0, true);

                image.preserveAspect = true;
                imageObject.transform.SetParent(container.transform, false);

                // Textbox
                var textObject = new GameObject();
                var text = textObject.AddComponent<Text>();
                // Undiscovered types show a placeholder instead of their name or recipe.
                text.text = "???";
                text.font = textFont;
                textObject.transform.SetParent(container.transform, false);
                // Align left
                text.alignment = TextAnchor.MiddleLeft;
                // Offset and set size
                text.fontSize = 14;
                Vector2 textOffset = new Vector2(0, 50);

                textObject.transform.localPosition = textOffset;
                // Add outline to make it legible
                textObject.AddComponent<Outline>();

                hasntBuilt ++;

            }
		}
		
		// Resetting scroll position because when there are a lot of items it can overflow and make it so you can't see the update until you scroll
		ScrollRect sr = gameObject.GetComponentInParent<ScrollRect> ();
		if (sr) {
			sr.verticalNormalizedPosition = 1.0f;
		}
	}

    // Clear all children of the resource list
    void clearChildren() {
        // Iterates backwards because children are removed by index; Destroy only takes effect at
        // the end of the frame.
        for (int i = transform.childCount - 1; i >= 0; i--) {
            Destroy(transform.GetChild(i).gameObject);
        }
    }
}
