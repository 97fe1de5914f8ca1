/*
 * Answers crafting questions from the Crafting JSON resource, which a lazily created shared
 * instance loads once. Each recipe node has an output and either one input key or an input1 and
 * input2 pair. Lookups scan the recipes in order and take the first match. Formulas added at
 * runtime are appended to the in-memory list only, so a loaded recipe with the same inputs still
 * wins.
 */
using UnityEngine;

using SimpleJSON;

public class CraftLookup {

    private JSONNode craftJson;
    private static CraftLookup instance;

    public class DependencyData {
        public Resource.ResourceType dependency1;
        public Resource.ResourceType dependency2;
    }

    private CraftLookup() {
        TextAsset craftNodeText = (Resources.Load("Crafting") as TextAsset);
		craftJson = JSON.Parse(craftNodeText.text);
	}

    public Resource.ResourceType getCraftingResult(Resource.ResourceType input) {
        foreach (JSONNode craftNode in craftJson.Childs) {
            string nodeInput = craftNode["input"];

            // A two-input recipe has no input key, so its nodeInput is null and it never matches
            // here.
            if (nodeInput == input.ToString()) {
                // Enum.Parse throws when the output name is not a ResourceType member.
                return (Resource.ResourceType)System.Enum.Parse(typeof(Resource.ResourceType), craftNode["output"]);
            }
        }

        return Resource.ResourceType.NotAResource;
    }

    public Resource.ResourceType getCraftingResult(Resource.ResourceType input1, Resource.ResourceType input2) {
        foreach (JSONNode craftNode in craftJson.Childs) {
            string nodeInput1 = craftNode["input1"];
            string nodeInput2 = craftNode["input2"];

            // Inputs match in either order, so asking with A then B also finds a recipe listed as
            // B then A.
            if ((nodeInput1 == input1.ToString() && nodeInput2 == input2.ToString())
                || (nodeInput1 == input2.ToString() && nodeInput2 == input1.ToString())) {
                return (Resource.ResourceType)System.Enum.Parse(typeof(Resource.ResourceType), craftNode["output"]);
            }
        }
        
        return Resource.ResourceType.NotAResource;
    }

    public DependencyData getCraftingInputs(Resource.ResourceType type) {
        string resourceToMake = type.ToString();
        DependencyData retVal = new DependencyData();

        foreach (JSONNode craftNode in craftJson.Childs) {
            if ((string)craftNode["output"] == resourceToMake) {
                // In SimpleJSON a missing key compares equal to null, which is how single-input
                // recipes are told from two-input ones.
                if (craftNode["input"] != null) {
                    retVal.dependency1 = (Resource.ResourceType)System.Enum.Parse(typeof(Resource.ResourceType), craftNode["input"]);
                } else {
                    retVal.dependency1 = (Resource.ResourceType)System.Enum.Parse(typeof(Resource.ResourceType), craftNode["input1"]);
                    retVal.dependency2 = (Resource.ResourceType)System.Enum.Parse(typeof(Resource.ResourceType), craftNode["input2"]);
                }

                return retVal;
            }
        }
        
        // When no recipe makes the type, both fields keep the enum's zero value.
        return retVal;
    }

    public void AddCraftFormula(Resource.ResourceType input, Resource.ResourceType output) {
        JSONClass newCraft = new JSONClass();
        newCraft["input"] = input.ToString();
        newCraft["output"] = output.ToString();
        craftJson.Add(newCraft);
    }

    public void AddCraftFormula(Resource.ResourceType input1, Resource.ResourceType input2, Resource.ResourceType output) {
        JSONClass newCraft = new JSONClass();
        newCraft["input1"] = input1.ToString();
        newCraft["input2"] = input2.ToString();
        newCraft["output"] = output.ToString();
        craftJson.Add(newCraft);
    }

	public static CraftLookup getInstance() {
		if (instance == null) {
			instance = new CraftLookup();
		}
		
		return instance;
	}
}
