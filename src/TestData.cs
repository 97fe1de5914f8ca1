/*
 * Holds one serializable string field that starts empty, not null.
 */
using UnityEngine;

[System.Serializable]
public class TestData
{
	public string test;

	public TestData() {
		test = string.Empty;
	}
}
