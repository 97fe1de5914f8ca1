using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// Sits on the resource prefab beside a Rigidbody2D and carries the item's type. The static part
/// holds every type's display name, value and sprite, the count of each type made (saved), and the
/// resource mods read from ModSync's folder.
/// </summary>
public class Resource : MonoBehaviour {

    /// <summary>
    /// Saves store these numbers, so existing values must never change. 0 is "no resource": an
    /// ItemData that never got a type (a placed machine) keeps it. Every other name is a real type,
    /// so DisplayResourceList can walk 1..GetValues().Length-1; CraftLookup returns NotAResource
    /// for "no recipe".
    /// Progression casts the age IDs 2, 4 and 7 to Copper, Iron and Potato. Mod resources use
    /// numbers past the named ones.
    /// </summary>
    public enum ResourceType {
        NotAResource = 0,

        // Base resources, bought in the shop.
        Sand = 1,
        Copper = 2,
        Tin = 3,
        Iron = 4,
        Carbon = 5,
        Glycerol = 6,
        Potato = 7,

        // Intermediate products.
        Glass = 8,
        Bronze = 9,
        Steel = 10,
        SteelPipe = 11,
        Blade = 12,
        Circuit = 13,
        Laser = 14,
        Rocket = 15,
        Plastic = 16,
        VideoTape = 17,
        Nitroglycerin = 18,
        Vodka = 19,
        Rubber = 20,
        Peroshky = 21,

        // Weapons, from DiskLauncher to the last one (isWeapon relies on this block).
        DiskLauncher = 22,
        Blunderbuss = 23,
        GunThatShootsLaserGuns = 24,
        ICBM = 25,
        InconvenientlySmallDragons = 26,
        AllActorsReplacedByJeffBridges = 27,
        CarrotTopsExerciseVideos = 28,
        KatanaLauncher = 29,
        VladimirPutinsGymShorts = 30,
        RedditModerators = 31,
        EMPThatOnlyResetsClocks = 32,
        FirewallThatMakesAllPornHaveRealisticWriting = 33,
        MediaControlToConvinceEveryoneThatLivejournalIsCoolAgain = 34,
        Missile = 35,
        AGuyNamedIvanWhoDrinksAllYourVodka = 36,
        ADisintegrationRayThatOnlyDestroysPeroshkys = 37,
        EmojiGrenade = 38,
        RubberBulletsThatMakeYouForgetTheAlamo = 39,
        HowToMessWithTexasInformationalDVD = 40,
    }

    public ResourceType type;

    /// <summary>
    /// How many of each type number were made; sized by LoadAssets for every named and mod type.
    /// </summary>
    public static int[] resourcesCreated = new int[NamedTypeCount];
    public static int modsLoaded = 0;

    /// <summary>
    /// The first number past the named types; a mod with id N gets type FIRST_MOD_TYPE + N, so its
    /// number stays the same whichever other mods are installed.
    /// </summary>
    private static int FIRST_MOD_TYPE { get { return NamedTypeCount; } }
    private static int NamedTypeCount { get { return Enum.GetValues(typeof(ResourceType)).Length; } }

    private static Dictionary<int, string> resourceDisplayNames = new Dictionary<int, string>();
    private static Dictionary<int, int> resourceValues = new Dictionary<int, int>();
    private static Dictionary<int, Sprite> resourceSprites = new Dictionary<int, Sprite>();
    private static Dictionary<int, int> modTechAges = new Dictionary<int, int>();

    /// <summary>
    /// Sets the type and sprite and gives the object an ItemData (prefab "resource", this type) so
    /// it sells for its value and is saved. A true flag counts it as newly made.
    /// </summary>
    public void setResourceType(ResourceType newType, bool countAsNew = true) {
        type = newType;

        SpriteRenderer spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        if (spriteRenderer) {
            spriteRenderer.sprite = getSprite(newType);
        }

        ItemData data = GetComponent<ItemData>();
        if (!data) {
            data = gameObject.AddComponent<ItemData>();
        }
        data.prefabName = "resource";
        data.resourceType = newType;

        if (countAsNew && (int)newType >= 0 && (int)newType < resourcesCreated.Length) {
            resourcesCreated[(int)newType]++;

            // The first one made is a discovery, so the resource lists are rebuilt to show it.
            if (resourcesCreated[(int)newType] == 1) {
                foreach (DisplayResourceList list in FindObjectsOfType<DisplayResourceList>()) {
                    list.regenerate();
                }
            }

            if (isWeapon(newType)) {
                AchievementManager.TriggerAchievement(AchievementManager.Achievement.ACH_BUILD_WEAPON);
            }
            if (newType == ResourceType.InconvenientlySmallDragons) {
                AchievementManager.TriggerAchievement(AchievementManager.Achievement.ACH_PORTABLE_DRAGONS);
            }
            if (newType == ResourceType.AGuyNamedIvanWhoDrinksAllYourVodka) {
                AchievementManager.TriggerAchievement(AchievementManager.Achievement.ACH_VODKA_TECH);
            }
        }
    }

    /// <summary>
    /// Called once when the game begins, before the save loads: names, values and sprites of the
    /// named types, then the local mods, then the made-counts sized for every type.
    /// </summary>
    public static void LoadAssets() {
        resourceDisplayNames.Clear();
        resourceValues.Clear();
        resourceSprites.Clear();
        modTechAges.Clear();
        modsLoaded = 0;

        AddNamedType(ResourceType.Sand, "Sand", 1);
        AddNamedType(ResourceType.Copper, "Copper", 2);
        AddNamedType(ResourceType.Tin, "Tin", 2);
        AddNamedType(ResourceType.Iron, "Iron", 8);
        AddNamedType(ResourceType.Carbon, "Carbon", 8);
        AddNamedType(ResourceType.Glycerol, "Glycerol", 40);
        AddNamedType(ResourceType.Potato, "Potato", 40);

        AddNamedType(ResourceType.Glass, "Glass", 4);
        AddNamedType(ResourceType.Bronze, "Bronze", 12);
        AddNamedType(ResourceType.Steel, "Steel", 50);
        AddNamedType(ResourceType.SteelPipe, "Steel Pipe", 60);
        AddNamedType(ResourceType.Blade, "Blade", 70);
        AddNamedType(ResourceType.Circuit, "Circuit", 10);
        AddNamedType(ResourceType.Laser, "Laser", 14);
        AddNamedType(ResourceType.Rocket, "Rocket", 75);
        AddNamedType(ResourceType.Plastic, "Plastic", 25);
        AddNamedType(ResourceType.VideoTape, "Video Tape", 50);
        AddNamedType(ResourceType.Nitroglycerin, "Nitroglycerin", 120);
        AddNamedType(ResourceType.Vodka, "Vodka", 120);
        AddNamedType(ResourceType.Rubber, "Rubber", 130);
        AddNamedType(ResourceType.Peroshky, "Peroshky", 130);

        AddNamedType(ResourceType.DiskLauncher, "Disk Launcher", 20);
        AddNamedType(ResourceType.Blunderbuss, "Blunderbuss", 60);
        AddNamedType(ResourceType.GunThatShootsLaserGuns, "Gun That Shoots Laser Guns", 2500);
        AddNamedType(ResourceType.ICBM, "ICBM", 3500);
        AddNamedType(ResourceType.InconvenientlySmallDragons, "Inconveniently Small Dragons", 3000);
        AddNamedType(ResourceType.AllActorsReplacedByJeffBridges, "All Actors Replaced By Jeff Bridges", 2000);
        AddNamedType(ResourceType.CarrotTopsExerciseVideos, "Carrot Top's Exercise Videos", 1500);
        AddNamedType(ResourceType.KatanaLauncher, "Katana Launcher", 4000);
        AddNamedType(ResourceType.VladimirPutinsGymShorts, "Vladimir Putin's Gym Shorts", 80000);
        AddNamedType(ResourceType.RedditModerators, "Reddit Moderators", 70000);
        AddNamedType(ResourceType.EMPThatOnlyResetsClocks, "EMP That Only Resets Clocks", 120000);
        AddNamedType(ResourceType.FirewallThatMakesAllPornHaveRealisticWriting, "Firewall That Makes All Porn Have Realistic Writing", 90000);
        AddNamedType(ResourceType.MediaControlToConvinceEveryoneThatLivejournalIsCoolAgain, "Media Control To Convince Everyone That LiveJournal Is Cool Again", 120000);
        AddNamedType(ResourceType.Missile, "Missile", 100000);
        AddNamedType(ResourceType.AGuyNamedIvanWhoDrinksAllYourVodka, "A Guy Named Ivan Who Drinks All Your Vodka", 100000);
        AddNamedType(ResourceType.ADisintegrationRayThatOnlyDestroysPeroshkys, "A Disintegration Ray That Only Destroys Peroshkys", 160000);
        AddNamedType(ResourceType.EmojiGrenade, "Emoji Grenade", 140000);
        AddNamedType(ResourceType.RubberBulletsThatMakeYouForgetTheAlamo, "Rubber Bullets That Make You Forget The Alamo", 150000);
        AddNamedType(ResourceType.HowToMessWithTexasInformationalDVD, "How To Mess With Texas Informational DVD", 110000);

        LoadLocalMods(false);

        resourcesCreated = new int[TypeCountIncludingMods()];
    }

    private static void AddNamedType(ResourceType t, string displayName, int value) {
        resourceDisplayNames[(int)t] = displayName;
        resourceValues[(int)t] = value;
        resourceSprites[(int)t] = Resources.Load<Sprite>("Resources/" + t.ToString());
    }

    /// <summary>
    /// Reads every *.resmod file in ModSync's folder (each the server's blueprintDownload reply)
    /// and registers it as type FIRST_MOD_TYPE + id with its recipe. Fields read: id, name, value,
    /// techAge (1..3, the goal counter its sales feed) and input1 with an optional input2 (type
    /// names). The image is not read: the stand-in engine has no way to turn it into a sprite. A
    /// true flag forgets the mods loaded before; recipes already added stay in CraftLookup, which
    /// is harmless since a mod keeps its type number.
    /// </summary>
    public static void LoadLocalMods(bool reload) {
        if (reload) {
            foreach (int modType in modTechAges.Keys) {
                resourceDisplayNames.Remove(modType);
                resourceValues.Remove(modType);
                resourceSprites.Remove(modType);
            }
            modTechAges.Clear();
            modsLoaded = 0;
        }

        if (Directory.Exists(ModSync.resourceModsFolder)) {
            string[] modFiles = Directory.GetFiles(ModSync.resourceModsFolder, "*.resmod");
            Array.Sort(modFiles, StringComparer.Ordinal);
            foreach (string modFile in modFiles) {
                try {
                    JSONNode mod = JSON.Parse(File.ReadAllText(modFile));
                    int modType = FIRST_MOD_TYPE + mod["id"].AsInt;
                    ResourceType input1 = (ResourceType)Enum.Parse(typeof(ResourceType), mod["input1"], true);

                    resourceDisplayNames[modType] = mod["name"];
                    resourceValues[modType] = mod["value"].AsInt;
                    resourceSprites[modType] = Resources.Load<Sprite>("Resources/Mod");
                    modTechAges[modType] = mod["techAge"].AsInt;

                    if (mod["input2"] != null) {
                        ResourceType input2 = (ResourceType)Enum.Parse(typeof(ResourceType), mod["input2"], true);
                        CraftLookup.getInstance().AddCraftFormula(input1, input2, (ResourceType)modType);
                    } else {
                        CraftLookup.getInstance().AddCraftFormula(input1, (ResourceType)modType);
                    }
                    modsLoaded++;
                } catch (Exception e) {
                    Debug.LogWarning("Could not load resource mod " + modFile + ": " + e.Message);
                }
            }
        }

        // Grows the made-counts for new mods without losing any count.
        if (resourcesCreated.Length < TypeCountIncludingMods()) {
            Array.Resize(ref resourcesCreated, TypeCountIncludingMods());
        }

        BuildNumber buildNumber = FindObjectOfType<BuildNumber>();
        if (buildNumber) {
            buildNumber.UpdateTextOnOptions();
        }
    }

    private static int TypeCountIncludingMods() {
        int count = FIRST_MOD_TYPE;
        foreach (int modType in modTechAges.Keys) {
            count = Math.Max(count, modType + 1);
        }
        return count;
    }

    /// <summary>
    /// The tech age (1..3) of a mod resource; 0 for every other type number.
    /// </summary>
    public static int GetTechAgeForModResource(int resourceID) {
        int techAge;
        if (modTechAges.TryGetValue(resourceID, out techAge)) {
            return techAge;
        }
        return 0;
    }

    /// <summary>
    /// The translated name. The flag is true where the name stands alone (tooltips, list rows)
    /// and false inside other text (recipes, the boost summary); both get the same name.
    /// </summary>
    public static string getResourceDisplayName(ResourceType t, bool standalone) {
        string displayName;
        if (!resourceDisplayNames.TryGetValue((int)t, out displayName)) {
            displayName = t.ToString();
        }
        return S._(displayName);
    }

    /// <summary>
    /// The base value times the National Spirit boost bought for the weapon's age.
    /// </summary>
    public static int getResourceValue(ResourceType t) {
        int baseValue;
        resourceValues.TryGetValue((int)t, out baseValue);

        Progression progression = Progression.getInstance();
        if (progression == null) {
            return baseValue;
        }
        float modifier = progression.GetAgeBoostValueModifier(progression.GetAgeIDForWeapon(t));
        return (int)Math.Round(baseValue * (double)modifier);
    }

    public static Sprite getSprite(ResourceType t) {
        Sprite sprite;
        resourceSprites.TryGetValue((int)t, out sprite);
        return sprite;
    }

    public static int howManyOfResourceMade(ResourceType t) {
        if ((int)t < 0 || (int)t >= resourcesCreated.Length) {
            return 0;
        }
        return resourcesCreated[(int)t];
    }

    /// <summary>
    /// True once every named real type (not the sentinel, not mods) has been made at least once.
    /// </summary>
    public static bool discoveredAllResources() {
        foreach (ResourceType t in Enum.GetValues(typeof(ResourceType))) {
            if (t != ResourceType.NotAResource && howManyOfResourceMade(t) <= 0) {
                return false;
            }
        }
        return true;
    }

    public static bool isWeapon(ResourceType t) {
        return (t >= ResourceType.DiskLauncher && t <= ResourceType.HowToMessWithTexasInformationalDVD)
            || GetTechAgeForModResource((int)t) > 0;
    }

    /// <summary>
    /// Debug report (BuyWindow's REPORTZ code): every named and mod type with its value, recipe
    /// and the tech level of the base resources it is made from.
    /// </summary>
    public static void CalculateAndDisplayFullResourceList() {
        List<int> allTypes = new List<int>();
        foreach (ResourceType t in Enum.GetValues(typeof(ResourceType))) {
            if (t != ResourceType.NotAResource) {
                allTypes.Add((int)t);
            }
        }
        allTypes.AddRange(modTechAges.Keys);

        string report = "Full resource list (" + allTypes.Count + " types, " + modsLoaded + " mods):\n";
        foreach (int id in allTypes) {
            ResourceType t = (ResourceType)id;
            CraftLookup.DependencyData dependencies = CraftLookup.getInstance().getCraftingInputs(t);
            string recipe = "bought";
            if (dependencies.dependency1 != ResourceType.NotAResource) {
                recipe = getResourceDisplayName(dependencies.dependency1, false);
                if (dependencies.dependency2 != ResourceType.NotAResource) {
                    recipe += " + " + getResourceDisplayName(dependencies.dependency2, false);
                }
            }
            report += id + " " + getResourceDisplayName(t, true) + ": value " + getResourceValue(t)
                + (isWeapon(t) ? " (weapon)" : "") + ", recipe: " + recipe
                + ", tech level " + CalculateTechLevel(t, 0) + "\n";
        }
        Debug.Log(report);
    }

    /// <summary>
    /// The highest tech level among the base resources at the bottom of the recipe tree; a mod
    /// counts as its own tech age. Depth stops a recipe loop in a mod.
    /// </summary>
    private static int CalculateTechLevel(ResourceType t, int depth) {
        Progression progression = Progression.getInstance();
        if (progression != null && progression.getTechLevelForBaseResources(t) > 0) {
            return progression.getTechLevelForBaseResources(t);
        }
        if (GetTechAgeForModResource((int)t) > 0) {
            return GetTechAgeForModResource((int)t);
        }
        CraftLookup.DependencyData dependencies = CraftLookup.getInstance().getCraftingInputs(t);
        if (depth > 20 || dependencies.dependency1 == ResourceType.NotAResource) {
            return 0;
        }
        int level = CalculateTechLevel(dependencies.dependency1, depth + 1);
        if (dependencies.dependency2 != ResourceType.NotAResource) {
            level = Math.Max(level, CalculateTechLevel(dependencies.dependency2, depth + 1));
        }
        return level;
    }
}
