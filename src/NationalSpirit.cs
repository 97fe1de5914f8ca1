/*
 * A lazily created singleton holds an obscured spirit total, and a static helper turns the game's
 * current cash into spirit.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class NationalSpirit {

	private static NationalSpirit instance;

	public ObscuredULong nationalSpirit = 0;

	public NationalSpirit(){
	}

	public static ulong SpiritToCreditForThisPrestige(){
		// Integer division drops the remainder, so 25,000,000 cash yields 2 spirit.
		ulong totalSpirit = ((ulong)GameManager.getInstance ().cash) / 10000000;
		return totalSpirit;
	}

	public static NationalSpirit GetInstance() {
		if(instance == null) {
			instance = new NationalSpirit ();
		}
		return instance;
	}
}
