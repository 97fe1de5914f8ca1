// Stand-in for the Unity engine's camera, canvas, sprites, audio and animator. There is no
// renderer or sound device: these keep their values, and the camera maps screen and world.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;

		/// <summary>
		/// A camera tagged "MainCamera" is returned if there is one; failing that, this stub falls
		/// back to the first camera of any tag, unlike Unity, which gives null when no camera is
		/// tagged "MainCamera".
		/// </summary>
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
				{
					if (c.tag == "MainCamera") return c;
					if (first == null) first = c;
				}
				return first;
			}
		}

		float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
		}
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint;
		}
	}

	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	public class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public Camera worldCamera;
		public string sortingLayerName = "Default";
		public int sortingOrder;
	}

	public class CanvasRenderer : Component { }

	public class Sprite : Object
	{
		public Bounds bounds = new Bounds(Vector3.zero, new Vector3(1, 1, 0));
		public Rect rect = new Rect(0, 0, 100, 100);
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		/// <summary>
		/// This stub gives a fixed one-unit box at the transform's position whatever is drawn,
		/// unlike Unity, whose bounds follow the rendered sprite or mesh.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class AudioClip : Object { }

	public class Font : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;

		/// <summary>
		/// These overloads play nothing and keep no playing state, unlike Unity, which plays the
		/// clip.
		/// </summary>
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
		public void Play() { }
		public void Stop() { }
	}

	public static class AudioListener
	{
		public static float volume = 1f;
	}

	public struct AnimatorStateInfo
	{
		public float normalizedTime;
	}

	/// <summary>Records when a state was played and the triggers set (the pusher arm reads them); a state's clip is one second long.</summary>
	public class Animator : Behaviour
	{
		public readonly List<string> Triggers = new List<string>();
		float startTime, startOffset;

		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer, float normalizedTime)
		{
			startOffset = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime;
			startTime = Time.time;
		}
		public void SetTrigger(string name) { Triggers.Add(name); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
		{
			return new AnimatorStateInfo { normalizedTime = startOffset + (Time.time - startTime) };
		}
	}
}
