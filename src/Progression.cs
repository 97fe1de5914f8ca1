/*
 * Runs the game's tutorial and level progression, plus the promotion (new-game-plus) cycle and its
 * per-age value boosts. A coroutine started in Start checks the current progressionLevel every
 * half second, and either advances it (unlocking buy options, showing panels and menu buttons,
 * logging a stat) or refreshes the goal text. Other code feeds that check by setting the has*
 * flags, calling markWeaponSold, or through the cash total. promotion resets the game through
 * SaveLoad.NewGame, keeps the prestige count and spirit, and re-enters at level 2. The age boosts
 * are kept in a dictionary that is saved and loaded as JSON.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using CodeStage.AntiCheat.ObscuredTypes;

public class Progression : MonoBehaviour {
	public const bool DEMO_MODE = false;

	/// <summary>
	/// Stage index that watchProgression switches on. Cases 0 to 11 each have a goal, and once a
	/// level reaches 12 no case matches, so the loop only waits.
	/// </summary>
	public ObscuredInt progressionLevel = 0;
	public string goal = string.Empty;
	/// <summary>
	/// Number of promotions taken. It survives promotion() and gates prestige unlocks, hint
	/// visibility, the rating prompt and achievements.
	/// </summary>
	public ObscuredInt timesPromoted = 0;

	public bool hasPanned = false;
	public bool hasZoomed = false;
	public bool hasBoughtMachine = false;
	/// <summary>
	/// Sale counters that markWeaponSold raises and the level checks read. diskLaunchersSold is
	/// zeroed on leaving level 3 and blunderbussSold on leaving level 4, so sales made before those
	/// stages don't count toward the next goal. The other counters are never reset here.
	/// </summary>
	public int diskLaunchersSold = 0;
	public int phaseTwoWeaponsSold = 0;
	public int phaseThreeWeaponsSold = 0;
	public int copperTinSold = 0;
	public int blunderbussSold = 0;

	/// <summary>
	/// Goal text chosen by platform. Mobile gets a touch gesture and other platforms get keyboard
	/// keys; the zoom text below works the same way.
	/// </summary>
	public static string PAN_SCREEN_INSTRUCTIONS {
		get {
			if (Application.isMobilePlatform) {
				return "Drag to pan screen";
			} else {
				return "Use arrow keys or W/A/S/D to pan screen";
			}	
		}
	}

	public static string ZOOM_SCREEN_INSTRUCTIONS {
		get {
			if (Application.isMobilePlatform) {
				return "Pinch to zoom in or out";
			} else {
				return "Use mouse wheel or Q/E keys to zoom";
			}
		}
	}

	private AudioClip[] weaponSoldVocals;
	private AudioSource audioSource;
	/// <summary>
	/// Index of the next clip in weaponSoldVocals, wrapping back to 0 after the last of the 8
	/// clips.
	/// </summary>
	private int lastWeaponSoldPlayed = 0;
	/// <summary>
	/// Set by cheatInstantUpgrade and cleared at the end of every watchProgression pass. Because of
	/// that it moves the progression up at most one level.
	/// </summary>
	private bool forceProgressionUpgrade = false;
	/// <summary>
	/// Boost count per age ID. promotion adds keys 2, 4 and 7, the same IDs that GetAgeIDForWeapon
	/// returns. The value times AGE_BOOST_AMT scales weapon value.
	/// </summary>
	private Dictionary<int, ObscuredInt> ageBoost;
	private AudioClip smallFanfare;
	/// <summary>
	/// Unscaled time when level 4 began. The copper hint button waits SECS_TO_SHOW_COPPER_HINT
	/// after this, and game speed changes do not shorten the wait.
	/// </summary>
	private float timeOfCopperGoalUnlock = 0f;
	/// <summary>
	/// Maps a promotion count to the buy option name it unlocks. Counts 1 to 6 each have an entry
	/// and higher counts have none.
	/// </summary>
	private Dictionary<int, string> promotionUnlocks;

	/// <summary>
	/// Set in Start, so getInstance returns null before this component has started.
	/// </summary>
	private static Progression instance;

	// Use this for initialization
	void Start () {
		instance = this;
		goal = string.Empty;

		weaponSoldVocals = new AudioClip[8];
		weaponSoldVocals[0] = Resources.Load<AudioClip>("SFX/Vocals/WeaponsSold");
		weaponSoldVocals[1] = Resources.Load<AudioClip>("SFX/Vocals/BestOffense");
		weaponSoldVocals[2] = Resources.Load<AudioClip>("SFX/Vocals/ForZeMotherland");
		weaponSoldVocals[3] = Resources.Load<AudioClip>("SFX/Vocals/FamilyLovesYourWeapons");
		weaponSoldVocals[4] = Resources.Load<AudioClip>("SFX/Vocals/BetterThanPotato");
		weaponSoldVocals[5] = Resources.Load<AudioClip>("SFX/Vocals/QuakeInFear");
		weaponSoldVocals[6] = Resources.Load<AudioClip>("SFX/Vocals/VeryGoodWeapons");
		weaponSoldVocals[7] = Resources.Load<AudioClip>("SFX/Vocals/VeryGoodWeapons_1");

		audioSource = GetComponent<AudioSource>();
		ageBoost = new Dictionary<int, ObscuredInt>();
		smallFanfare = Resources.Load<AudioClip>("SFX/SmallFanfare");

		promotionUnlocks = new Dictionary<int, string>();
		promotionUnlocks.Add(1, "Alternating Pusher");
		promotionUnlocks.Add(2, "Autosell Box");
		promotionUnlocks.Add(3, "Black Hole");
		promotionUnlocks.Add(4, "3D Scanner");
		promotionUnlocks.Add(5, "3D Printer");
		promotionUnlocks.Add(6, "Always Pusher");

		// The progression loop runs for the life of this component. It needs the clips, the audio
		// source and the dictionaries set up above.
		StartCoroutine(watchProgression());
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void stopSound () {
		audioSource.Stop();
	}

	/// <summary>
	/// Each pass handles exactly one level. The success branch raises progressionLevel, so the next
	/// check of the new level waits 0.5 s. For example, panning at level 0 moves to level 1 and
	/// sets the zoom goal, and the zoom check then runs on the following pass.
	/// </summary>
	IEnumerator watchProgression () {
		while (true) {
			// Progress is frozen while a modal page is open, so no level-up panel or fanfare can
			// appear over it.
			if (!UIManager.instance.IsModalPageShown()) {
				switch ((int)progressionLevel) {
					case 0:
						if (hasPanned || forceProgressionUpgrade) {
							progressionLevel++;
							goal = S._(ZOOM_SCREEN_INSTRUCTIONS);
							hasZoomed = false;
							Stats.RecordStat("Progression UP: " + progressionLevel + " Prestige: " + timesPromoted);

							audioSource.PlayOneShot(smallFanfare);
						} else {
							goal = S._(PAN_SCREEN_INSTRUCTIONS);
						}
						break;

					case 1: 
						if (hasZoomed || forceProgressionUpgrade) {
							progressionLevel++;
							goal = S._("Buy a machine");
							LevelUpPanel.getInstance().triggerPanel(false, 0);
							MainMenuButtonToggler.instance.ShowMenuButton("MenuButton Buy");
							MainMenuButtonToggler.instance.ShowMenuButton("MenuButton Sell");
							Stats.RecordStat("Progression UP: " + progressionLevel + " Prestige: " + timesPromoted);
						} else {
							goal = S._(ZOOM_SCREEN_INSTRUCTIONS);
						}
						break;

					case 2: 
						if (hasBoughtMachine || forceProgressionUpgrade) {
							progressionLevel++;
							goal = string.Empty;
							LevelUpPanel.getInstance().triggerPanel(false, 0);
							BuyWindow.GetInstance().markAllBuyOptionsAsOld();
							BuyWindow.GetInstance().unlockBuyOption("Conveyor Belt");
							BuyWindow.GetInstance().unlockBuyOption("1x Sand");
							BuyWindow.GetInstance().unlockBuyOption("Barrier");
							Stats.RecordStat("Progression UP: " + progressionLevel + " Prestige: " + timesPromoted);
						} else {
							goal = S._("Buy a machine");
						}
						break;

					case 3: 
						if (diskLaunchersSold >= 3 || forceProgressionUpgrade) {
							progressionLevel++;
							BuyWindow.GetInstance().markAllBuyOptionsAsOld();
							BuyWindow.GetInstance().unlockBuyOption("Two input machine");
							BuyWindow.GetInstance().unlockBuyOption("1x Copper");
							BuyWindow.GetInstance().unlockBuyOption("1x Tin");
							if (timesPromoted > 0) {
								BuyWindow.GetInstance().unlockBuyOption("Inc Copper Wpn Value");
							}

							goal = string.Empty;
							LevelUpPanel.getInstance().triggerPanel(true, 1);
							diskLaunchersSold = 0;
							// Unscaled time is used so that game-speed changes don't shorten the
							// 180 s wait before the copper hint button appears at level 4.
							timeOfCopperGoalUnlock = Time.unscaledTime;
							Stats.RecordStat("Progression UP: " + progressionLevel + " Prestige: " + timesPromoted);
						} else {
							// Remaining count for the goal text. For example, with 1 sold, 3 - 1 =
							// 2 gives the plural "Make & sell 2 weapons". Once 3 or more are sold
							// the branch above runs instead, so the count never goes negative.
							int numberOfRangersToSell = 3 - diskLaunchersSold;
							goal = S._n("Make & sell {0} weapon", "Make & sell {0} weapons", numberOfRangersToSell, numberOfRangersToSell);
						}
						break;

					case 4: 
						// copperTinSold is never reset, so Blunderbuss or tech-age-1 mod sales
						// made earlier in the run also count here.
						if (copperTinSold >= 3 || forceProgressionUpgrade) {
							progressionLevel++;
							BuyWindow.GetInstance().markAllBuyOptionsAsOld();
							BuyWindow.GetInstance().unlockBuyOption("Empty Box");
							BuyWindow.GetInstance().unlockBuyOption("Box Loader");
							BuyWindow.GetInstance().unlockBuyOption("Box Unloader");
							BuyWindow.GetInstance().unlockBuyOption("100x Tin Box");
							BuyWindow.GetInstance().unlockBuyOption("100x Copper Box");
							BuyWindow.GetInstance().unlockBuyOption("100x Sand Box");
							goal = string.Empty;
							LevelUpPanel.getInstance().triggerPanel(false, 0);
							blunderbussSold = 0;
							Stats.RecordStat("Progression UP: " + progressionLevel + " Prestige: " + timesPromoted);
							MainMenuButtonToggler.instance.HideMenuButton("MenuButton Hint");
						} else {
							int numberOfResToSell = 3 - copperTinSold;
							goal = S._n("Sell {0} weapon based on Copper", "Sell {0} weapons based on Copper", numberOfResToSell, numberOfResToSell);

							// The hint button appears after 180 unscaled seconds at this level,
							// and only on a run that has never been promoted. It is hidden again
							// when level 4 is passed.
							if (Time.unscaledTime - timeOfCopperGoalUnlock >= SECS_TO_SHOW_COPPER_HINT) {
								if (timesPromoted == 0) {
									MainMenuButtonToggler.instance.ShowMenuButton("MenuButton Hint");
								}
							}
						}
						break;

					case 5: 
						// Only Blunderbuss sales count toward this goal. The counter was zeroed
						// when level 4 ended, so all 50 must be sold at level 5.
						if (blunderbussSold >= 50 || forceProgressionUpgrade) {
							progressionLevel++;
							goal = S._("Reach {0}b", string.Format("{0:n0}", 7000));
							MainMenuButtonToggler.instance.ShowMenuButton("MenuButton List");
							BuyWindow.GetInstance().markAllBuyOptionsAsOld();
							LevelUpPanel.getInstance().triggerPanel(false, 0);
							MainMenuButtonToggler.instance.UpdateTurboVisibilityDependingOnProgression();
							Stats.RecordStat("Progression UP: " + progressionLevel + " Prestige: " + timesPromoted);
						} else {
							int numberOfResToSell = 50 - blunderbussSold;
							goal = S._n("Sell {0} Blunderbuss weapon (tip: use boxes)", "Sell {0} Blunderbuss weapons (tip: use boxes)", numberOfResToSell, numberOfResToSell);
						}
						break;

					case 6:
						// Cash is compared directly against the goal amount, so spending below it
						// before the check runs delays the level-up.
						if (GameManager.getInstance().cash >= 7000 || forceProgressionUpgrade) {
							progressionLevel++;
							BuyWindow.GetInstance().markAllBuyOptionsAsOld();
							BuyWindow.GetInstance().unlockBuyOption("1x Iron");
							BuyWindow.GetInstance().unlockBuyOption("1x Carbon");
							goal = string.Empty;
							LevelUpPanel.getInstance().triggerPanel(true, 2);

							// Promoted runs get the iron value upgrade. Only a run that has never
							// been promoted calls RatePanel.TriggerRate, which does nothing off
							// Android.
							if (timesPromoted > 0) {
								BuyWindow.GetInstance().unlockBuyOption("Inc Iron Wpn Value");
							} else {
								RatePanel.TriggerRate();
							}
							Stats.RecordStat("Progression UP: " + progressionLevel + " Prestige: " + timesPromoted);
						} else {
							goal = S._("Reach {0}b", string.Format("{0:n0}", 7000));
						}
						break;

					case 7:
						if (phaseTwoWeaponsSold >= 3 || forceProgressionUpgrade) {
							progressionLevel++;
							BuyWindow.GetInstance().markAllBuyOptionsAsOld();
							BuyWindow.GetInstance().unlockBuyOption("100x Iron Box");
							BuyWindow.GetInstance().unlockBuyOption("100x Carbon Box");
							goal = S._("Acquire 600,000b");
							LevelUpPanel.getInstance().triggerPanel(false, 0);
							Stats.RecordStat("Progression UP: " + progressionLevel + " Prestige: " + timesPromoted);
						} else {
							int numberOfWeaponsToSell = 3 - phaseTwoWeaponsSold;
							goal = S._n("Sell {0} weapon based on iron or carbon", "Sell {0} weapons based on iron or carbon", numberOfWeaponsToSell, numberOfWeaponsToSell);
						}
						break;

					case 8:
						if (GameManager.getInstance().cash >= 600000 || forceProgressionUpgrade) {
							progressionLevel++;
							BuyWindow.GetInstance().markAllBuyOptionsAsOld();
							BuyWindow.GetInstance().unlockBuyOption("1x Potato");
							BuyWindow.GetInstance().unlockBuyOption("1x Glycerol");
							goal = string.Empty;
							LevelUpPanel.getInstance().triggerPanel(true, 3);

							if (timesPromoted > 0) {
								BuyWindow.GetInstance().unlockBuyOption("Inc Potato Wpn Value");
							}
							Stats.RecordStat("Progression UP: " + progressionLevel + " Prestige: " + timesPromoted);
						} else {
							goal = S._("Acquire 600,000b");
						}
						break;

					case 9:
						if (phaseThreeWeaponsSold >= 3 || forceProgressionUpgrade) {
							progressionLevel++;
							BuyWindow.GetInstance().markAllBuyOptionsAsOld();
							BuyWindow.GetInstance().unlockBuyOption("100x Glycerol Box");
							BuyWindow.GetInstance().unlockBuyOption("100x Potato Box");
							goal = S._("Acquire {0}b", string.Format("{0:n0}", 100000000));
							LevelUpPanel.getInstance().triggerPanel(false, 0);
							Stats.RecordStat("Progression UP: " + progressionLevel + " Prestige: " + timesPromoted);
						} else {
							int numberOfWeaponsToSell = 3 - phaseThreeWeaponsSold;
							goal = S._n("Sell {0} weapon based on Glycerol or Potato", "Sell {0} weapons based on Glycerol or Potato", numberOfWeaponsToSell, numberOfWeaponsToSell);
						}
						break;

					case 10:
						if (GameManager.getInstance().cash >= 100000000 || forceProgressionUpgrade) {
							progressionLevel++;
							BuyWindow.GetInstance().markAllBuyOptionsAsOld();
							LevelUpPanel.getInstance().triggerPanel(true, 4);
							MainMenuButtonToggler.instance.SetPromoteButtonVisible(true);
							goal = S._("Accept promotion or discover all items");
							Stats.RecordStat("Progression UP: " + progressionLevel + " Prestige: " + timesPromoted);
						} else {
							goal = S._("Acquire {0}b", string.Format("{0:n0}", 100000000));
						}
						break;

					case 11:
						// The last goal. It is met by discovering every resource or by accepting
						// promotion, which the goal text names as the alternative.
						if (Resource.discoveredAllResources() || forceProgressionUpgrade) {
							progressionLevel++;
							LevelUpPanel.getInstance().triggerPanel(true, 5);

							KongregateAPI.Submit("win", 1);

							AchievementManager.TriggerAchievement(AchievementManager.Achievement.ACH_DISCOVER_ALL);

							goal = S._("Accept Promotion");
							Stats.RecordStat("Progression UP: " + progressionLevel + " Prestige: " + timesPromoted);
						} else {
							goal = S._("Accept promotion or discover all items");
						}
						break;	
				}
			}

			// Cleared even when the modal check skipped the switch, so a forced upgrade requested
			// while a modal page is shown has no effect.
			forceProgressionUpgrade = false;
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Adds quantity to the counters the level checks read, and can play a sold vocal. A
	/// Blunderbuss counts toward both the copper goal and the Blunderbuss goal. Types not listed
	/// fall to the mod path: tech ages 1, 2 and 3 feed the copper, phase-two and phase-three
	/// counters, and any other age changes no counter but still plays the sound.
	/// </summary>
	public void markWeaponSold (Resource.ResourceType resourceType, int quantity, bool playSound = true) {
		switch (resourceType) {
			case Resource.ResourceType.DiskLauncher:
				if (playSound) {
					playWeaponSoldSFX();
				}
				diskLaunchersSold += quantity;
				break;

			case Resource.ResourceType.Blunderbuss:
				if (playSound) {
					playWeaponSoldSFX();
				}
				copperTinSold += quantity;
				blunderbussSold += quantity;
				break;

			case Resource.ResourceType.GunThatShootsLaserGuns:
			case Resource.ResourceType.ICBM:
			case Resource.ResourceType.InconvenientlySmallDragons:
			case Resource.ResourceType.AllActorsReplacedByJeffBridges:
			case Resource.ResourceType.CarrotTopsExerciseVideos:
			case Resource.ResourceType.KatanaLauncher:
				phaseTwoWeaponsSold += quantity;
				if (playSound) {
					playWeaponSoldSFX();
				}
				break;

			case Resource.ResourceType.VladimirPutinsGymShorts:
			case Resource.ResourceType.RedditModerators:
			case Resource.ResourceType.EMPThatOnlyResetsClocks:
			case Resource.ResourceType.FirewallThatMakesAllPornHaveRealisticWriting:
			case Resource.ResourceType.MediaControlToConvinceEveryoneThatLivejournalIsCoolAgain:
			case Resource.ResourceType.Missile:
			case Resource.ResourceType.AGuyNamedIvanWhoDrinksAllYourVodka:
			case Resource.ResourceType.ADisintegrationRayThatOnlyDestroysPeroshkys:
			case Resource.ResourceType.EmojiGrenade:
			case Resource.ResourceType.RubberBulletsThatMakeYouForgetTheAlamo:
			case Resource.ResourceType.HowToMessWithTexasInformationalDVD:
				phaseThreeWeaponsSold += quantity;
				if (playSound) {
					playWeaponSoldSFX();
				}
				break;

			default:
				int techAgeID = Resource.GetTechAgeForModResource((int)resourceType);
				if (techAgeID == 1) {
					copperTinSold += quantity;
				} else if (techAgeID == 2) {
					phaseTwoWeaponsSold += quantity;
				} else if (techAgeID == 3) {
					phaseThreeWeaponsSold += quantity;
				}
				if (playSound) {
					playWeaponSoldSFX();
				}
				break;
		}
	}

	/// <summary>
	/// Returns 1, 2 or 3 for the base materials of each phase, and 0 for any other type.
	/// </summary>
	public int getTechLevelForBaseResources (Resource.ResourceType type) {
		switch (type) {
			case Resource.ResourceType.Tin:
			case Resource.ResourceType.Copper:
			case Resource.ResourceType.Sand:
				return 1;

			case Resource.ResourceType.Iron:
			case Resource.ResourceType.Carbon:
				return 2;

			case Resource.ResourceType.Glycerol:
			case Resource.ResourceType.Potato:
				return 3;
		}
		return 0;
	}

	/// <summary>
	/// Plays the clips in a fixed rotation. After clip 7 the index wraps to 0, so the ninth sale
	/// replays the first clip.
	/// </summary>
	public void playWeaponSoldSFX () {
		audioSource.PlayOneShot(weaponSoldVocals[lastWeaponSoldPlayed]);
		lastWeaponSoldPlayed++;
		if (lastWeaponSoldPlayed >= weaponSoldVocals.Length) {
			lastWeaponSoldPlayed = 0;
		}
	}

	/// <summary>
	/// Takes effect on the next watchProgression pass and is then cleared.
	/// </summary>
	public void cheatInstantUpgrade () {
		forceProgressionUpgrade = true;
	}

	/// <summary>
	/// Does nothing below level 8. The spirit reward is added first, and the prestige count and
	/// spirit are read before NewGame and written back after it, so the reset can't lose them. The
	/// run then restarts at level 2 with the panning and zooming steps already marked done.
	/// </summary>
	public void promotion () {
		if (progressionLevel >= 8) {
			NationalSpirit ns = NationalSpirit.GetInstance();
			ns.nationalSpirit += NationalSpirit.SpiritToCreditForThisPrestige();

			int oldPrestige = timesPromoted;
			ulong nsFinal = NationalSpirit.GetInstance().nationalSpirit;

			SaveLoad.NewGame();

			timesPromoted = oldPrestige + 1;
			NationalSpirit.GetInstance().nationalSpirit = nsFinal;

			// Zero-boost entries for the three age IDs. IncAgeBoost reads these keys, so they must
			// exist before it is called.
			ageBoost.Add(2, 0);
			ageBoost.Add(4, 0);
			ageBoost.Add(7, 0);

			progressionLevel = 2;
			goal = S._("Buy a machine");
			MainMenuButtonToggler.instance.ShowMenuButton("MenuButton Buy");
			MainMenuButtonToggler.instance.ShowMenuButton("MenuButton Sell");
			hasZoomed = true;
			hasPanned = true;
			MainMenuButtonToggler.instance.UpdateTurboVisibilityDependingOnProgression();
			MainMenuButtonToggler.instance.ShowMenuButton("MenuButton List");

			AudioClip promoteSFX = Resources.Load<AudioClip>(PROMOTION_SOUND_PATH);
			audioSource.PlayOneShot(promoteSFX);

			InventoryManager.GetInstance().planRefreshFromStoredCoroutine();

			// Run after timesPromoted has been raised, so the object for the new promotion count
			// is included.
			UnlockPrestigeObjects();

			Stats.RecordStat("Promotion UP: " + timesPromoted);

			AchievementManager.TriggerAchievement(AchievementManager.Achievement.ACH_NEWGAMEPLUS);
			if (timesPromoted >= 3) {
				AchievementManager.TriggerAchievement(AchievementManager.Achievement.ACH_NEWGAMEPLUS3);
			}
			if (timesPromoted >= 6) {
				AchievementManager.TriggerAchievement(AchievementManager.Achievement.ACH_NEWGAMEPLUS6);
			}
			if (timesPromoted >= 10) {
				AchievementManager.TriggerAchievement(AchievementManager.Achievement.ACH_NEWGAMEPLUS10);
			}
		}
	}

	void UnlockPrestigeObjects () {
		// Unlocks every entry from 0 up to the current count, not just the newest one, because
		// NewGame reset the unlocks. For example, timesPromoted 3 unlocks entries 1, 2 and 3.
		for (int t = 0; t <= timesPromoted; ++t) {
			if (promotionUnlocks.ContainsKey(t)) {
				BuyWindow.GetInstance().unlockBuyOption(promotionUnlocks[t]);
			}
		}
	}

	/// <summary>
	/// Looks up the entry for timesPromoted + 1. It returns an empty string once there is no such
	/// entry; for example, at 6 promotions key 7 is missing.
	/// </summary>
	public string GetNameOfNextPrestigeObject () {
		int nextPrestige = timesPromoted + 1;
		if (promotionUnlocks.ContainsKey(nextPrestige)) {
			return promotionUnlocks[nextPrestige];
		}

		return string.Empty;
	}

	/// <summary>
	/// The ageID must already be a key, because the indexer throws otherwise. The stored value is
	/// read, removed and added back plus one, which is the same as incrementing it.
	/// </summary>
	public void IncAgeBoost (int ageID) {
		int boosts = ageBoost[ageID];
		ageBoost.Remove(ageID);
		ageBoost.Add(ageID, boosts + 1);
	}

	/// <summary>
	/// Missing ages count as 0 boosts instead of throwing.
	/// </summary>
	public int GetAgeBoosts (int ageID) {
		if (ageBoost.ContainsKey(ageID)) {
			return ageBoost[ageID];
		}
		return 0;
	}

	public void ResetAgeBoosts () {
		ageBoost.Clear();
	}

	public JSONArray AgeBoostsToJSON () {
		JSONArray total = new JSONArray();
		foreach (KeyValuePair<int, ObscuredInt> item in ageBoost) {
			JSONClass blobToSave = new JSONClass();
			blobToSave["ageID"].AsInt = item.Key;
			blobToSave["boosts"].AsInt = item.Value;
			total.Add(blobToSave);
		}
		return total;
	}

	/// <summary>
	/// Clears first so that loaded keys can't collide with current ones. Dictionary.Add throws if
	/// the JSON repeats an ageID.
	/// </summary>
	public void LoadAgeBoostsFromJSON (JSONArray json) {
		ageBoost.Clear();
		foreach (JSONNode node in json) {
			ageBoost.Add(node["ageID"].AsInt, node["boosts"].AsInt);
		}
	}

	public string AgeBoostsToString () {
		string final = string.Empty;
		foreach (KeyValuePair<int, ObscuredInt> item in ageBoost) {
			if (final != string.Empty) {
				final += ", ";
			}
			final += Resource.getResourceDisplayName((Resource.ResourceType) item.Key, false) + " ";
			// A multiplier of 1 plus 0.3 per boost, shown as a percentage. For example, 2 boosts
			// give 1.6, formatted as "160%".
			float bonus = (((int)item.Value) * AGE_BOOST_AMT) + 1f;
			final += string.Format("{0:0%}", bonus);
		}
		return final;
	}

	public float GetAgeBoostValueModifier (int ageID) {
		return (GetAgeBoosts(ageID) * AGE_BOOST_AMT) + 1f;
	}

	/// <summary>
	/// Cost grows tenfold per boost already bought, using Mathf.Pow cast to ulong. For example, 2
	/// boosts give 100, and an age ID that casts to Iron or Potato multiplies that by 3 or 6.
	/// </summary>
	public ulong GetNationalSpiritCost (int ageID) {
		int agesModified = getInstance().GetAgeBoosts(ageID);
		ulong natIdealCost = (ulong) Mathf.Pow(10, agesModified);
		switch ((Resource.ResourceType) ageID) {
			case Resource.ResourceType.Iron:
				natIdealCost *= 3;
				break;
			case Resource.ResourceType.Potato:
				natIdealCost *= 6;
				break;
		}
		return natIdealCost;
	}

	/// <summary>
	/// Maps a weapon to the age ID whose boost applies to it: 2, 4 or 7, or 0 for anything not
	/// listed, which has no boost entry.
	/// </summary>
	public int GetAgeIDForWeapon (Resource.ResourceType resourceType) {
		switch (resourceType) {
			case Resource.ResourceType.DiskLauncher:
			case Resource.ResourceType.Blunderbuss:
				return 2;

			case Resource.ResourceType.VladimirPutinsGymShorts:
			case Resource.ResourceType.RedditModerators:
			case Resource.ResourceType.GunThatShootsLaserGuns:
			case Resource.ResourceType.FirewallThatMakesAllPornHaveRealisticWriting:
			case Resource.ResourceType.ICBM:
			case Resource.ResourceType.Missile:
			case Resource.ResourceType.InconvenientlySmallDragons:
			case Resource.ResourceType.AllActorsReplacedByJeffBridges:
			case Resource.ResourceType.CarrotTopsExerciseVideos:
			case Resource.ResourceType.KatanaLauncher:
				return 4;

			case Resource.ResourceType.EMPThatOnlyResetsClocks:
			case Resource.ResourceType.MediaControlToConvinceEveryoneThatLivejournalIsCoolAgain:
			case Resource.ResourceType.AGuyNamedIvanWhoDrinksAllYourVodka:
			case Resource.ResourceType.ADisintegrationRayThatOnlyDestroysPeroshkys:
			case Resource.ResourceType.EmojiGrenade:
			case Resource.ResourceType.RubberBulletsThatMakeYouForgetTheAlamo:
			case Resource.ResourceType.HowToMessWithTexasInformationalDVD:
				return 7;

			default:
				return 0;
		}
	}

	public static Progression getInstance () {
		return instance;
	}

	private const string PROMOTION_SOUND_PATH = "SFX/Vocals/Congratulations";
	/// <summary>
	/// Each boost adds 30% to the value multiplier.
	/// </summary>
	public const float AGE_BOOST_AMT = 0.3f;
	private const float SECS_TO_SHOW_COPPER_HINT = 180f;
}
