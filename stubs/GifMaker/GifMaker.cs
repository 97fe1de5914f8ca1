// Stand-in for the GifMaker recording plugin (global namespace) that GIF.cs calls: a MonoBehaviour
// singleton that records a screen rectangle as frames and encodes them to an animated GIF. There is
// no renderer here, so the render texture a frame is read from stays cleared (opaque black); the
// rest is done for real: a frame every interval of unscaled time with the caller's callbacks
// around it, cropped to the capture rectangle, scaled to the resize size, and encoded to a GIF file
// on a worker thread by the Sdcb.SimdCodecs.Gif package, after which onComplete runs on the main
// thread (from Update).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Encoder = Sdcb.SimdCodecs.Gif;

public class GifMaker : MonoBehaviour
{
    public class GifRecordOptions
    {
        internal readonly float interval;
        internal readonly Rect captureRect;
        internal readonly int width;
        internal readonly int height;
        internal readonly Action onStartFrame;
        internal readonly Action onEndFrame;

        /// <param name="interval">Seconds of unscaled time between frames.</param>
        /// <param name="captureRect">Screen rectangle read from the render texture, origin at the bottom left.</param>
        /// <param name="width">Width of a captured frame, before the resize.</param>
        /// <param name="height">Height of a captured frame, before the resize.</param>
        public GifRecordOptions(Camera camera, float interval, Rect captureRect, int width, int height,
            Action onStartFrame, Action onEndFrame)
        {
            this.interval = interval;
            this.captureRect = captureRect;
            this.width = width;
            this.height = height;
            this.onStartFrame = onStartFrame;
            this.onEndFrame = onEndFrame;
        }
    }

    public class GifEncodeOptions
    {
        internal readonly string filePath;
        internal readonly int repeat;
        internal readonly float quality;
        internal readonly float delay;
        internal readonly Action onComplete;

        /// <param name="repeat">As NGif takes it: -1 plays once, 0 loops forever, n repeats n times.</param>
        /// <param name="quality">As NGif takes it: 1 is best, 10 its default, larger is coarser.</param>
        /// <param name="delay">Seconds each frame is shown.</param>
        public GifEncodeOptions(string filePath, int repeat, float quality, float delay, Action onComplete)
        {
            this.filePath = filePath;
            this.repeat = repeat;
            this.quality = quality;
            this.delay = delay;
            this.onComplete = onComplete;
        }
    }

    private class Save
    {
        public GifEncodeOptions options;
        public Task encoding;
    }

    private const int Channels = 3;

    private static GifMaker s_Instance;

    public int renderTextureWidth;
    public int renderTextureHeight;
    public int resizeTargetWidth;
    public int resizeTargetHeight;

    private GifRecordOptions recording;
    private float sinceLastFrame;
    private byte[] renderTexture;
    private int frameWidth;
    private int frameHeight;
    private readonly List<byte[]> frames = new List<byte[]>();
    private readonly List<Save> saves = new List<Save>();

    /// <summary>The GifMaker in the scene; one is made if there is none.</summary>
    public static GifMaker Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType<GifMaker>();
                if (s_Instance == null)
                {
                    s_Instance = new GameObject("GifMaker").AddComponent<GifMaker>();
                }
            }
            return s_Instance;
        }
    }

    /// <summary>Drops any frames kept from before and records from the next frame on.</summary>
    public static void StartRecord(GifRecordOptions options)
    {
        GifMaker maker = Instance;
        maker.frames.Clear();
        maker.frameWidth = maker.resizeTargetWidth;
        maker.frameHeight = maker.resizeTargetHeight;
        // The camera would render into this; with no renderer it stays as cleared.
        maker.renderTexture = new byte[maker.renderTextureWidth * maker.renderTextureHeight * Channels];
        maker.recording = options;
        maker.sinceLastFrame = options.interval;
    }

    public static void StopRecord()
    {
        Instance.recording = null;
    }

    /// <summary>Encodes the recorded frames to options.filePath in the background.</summary>
    public static void SaveGif(GifEncodeOptions options)
    {
        GifMaker maker = Instance;
        var frames = maker.frames.ToArray();
        maker.frames.Clear();
        int width = maker.frameWidth;
        int height = maker.frameHeight;
        var save = new Save { options = options };
        save.encoding = Task.Run(() => Encode(frames, width, height, options));
        maker.saves.Add(save);
    }

    private static void Encode(byte[][] frames, int width, int height, GifEncodeOptions options)
    {
        var duration = TimeSpan.FromSeconds(options.delay);
        var animation = new Encoder.GifAnimationFrame[frames.Length];
        for (int i = 0; i < frames.Length; i++)
        {
            animation[i] = new Encoder.GifAnimationFrame(frames[i], duration);
        }
        var encodeOptions = new Encoder.GifEncodeOptions
        {
            LoopCount = options.repeat < 0 ? 1 : options.repeat == 0 ? 0 : options.repeat + 1,
            Dither = options.quality < 10f,
        };
        File.WriteAllBytes(options.filePath, Encoder.GifEncoder.EncodeAnimation(animation, width, height, Channels, encodeOptions));
    }

    private void Update()
    {
        if (recording != null)
        {
            sinceLastFrame += Time.unscaledDeltaTime;
            if (sinceLastFrame >= recording.interval)
            {
                sinceLastFrame -= recording.interval;
                CaptureFrame();
            }
        }

        for (int i = 0; i < saves.Count; )
        {
            Save save = saves[i];
            if (!save.encoding.IsCompleted)
            {
                i++;
                continue;
            }
            saves.RemoveAt(i);
            if (save.encoding.IsFaulted)
            {
                Debug.LogError("GifMaker: could not save " + save.options.filePath + ": " + save.encoding.Exception.GetBaseException().Message);
            }
            else if (save.options.onComplete != null)
            {
                save.options.onComplete();
            }
        }
    }

    private void CaptureFrame()
    {
        GifRecordOptions options = recording;
        if (options.onStartFrame != null)
        {
            options.onStartFrame();
        }
        byte[] captured = Crop(renderTexture, renderTextureWidth, renderTextureHeight, options.captureRect, options.width, options.height);
        if (options.onEndFrame != null)
        {
            options.onEndFrame();
        }
        frames.Add(Scale(captured, options.width, options.height, frameWidth, frameHeight));
    }

    /// <summary>
    /// Reads the rectangle (bottom-up texture coordinates) into a width x height image with its top
    /// row first, as a GIF stores it; pixels outside the texture stay black.
    /// </summary>
    private static byte[] Crop(byte[] texture, int textureWidth, int textureHeight, Rect rect, int width, int height)
    {
        var image = new byte[width * height * Channels];
        for (int row = 0; row < height; row++)
        {
            int ty = (int)(rect.y + (height - 1 - row + 0.5f) * rect.height / height);
            if (ty < 0 || ty >= textureHeight)
            {
                continue;
            }
            for (int col = 0; col < width; col++)
            {
                int tx = (int)(rect.x + (col + 0.5f) * rect.width / width);
                if (tx < 0 || tx >= textureWidth)
                {
                    continue;
                }
                Buffer.BlockCopy(texture, (ty * textureWidth + tx) * Channels, image, (row * width + col) * Channels, Channels);
            }
        }
        return image;
    }

    /// <summary>Nearest-neighbour resize.</summary>
    private static byte[] Scale(byte[] source, int sourceWidth, int sourceHeight, int width, int height)
    {
        var image = new byte[width * height * Channels];
        for (int row = 0; row < height; row++)
        {
            int sy = row * sourceHeight / height;
            for (int col = 0; col < width; col++)
            {
                int sx = col * sourceWidth / width;
                Buffer.BlockCopy(source, (sy * sourceWidth + sx) * Channels, image, (row * width + col) * Channels, Channels);
            }
        }
        return image;
    }
}
