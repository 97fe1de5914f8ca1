// Stand-in for the two detectors of the anti-cheat library (CodeStage.AntiCheat.Detectors) that the
// scene wires to Anticheat.OnInjectionDetected and Anticheat.OnSpeedHackDetected. Small working
// replacements: InjectionDetector notices an assembly loaded into the process after its start that
// the program did not ship, SpeedHackDetector notices the process's tick counters running faster
// than the wall clock. Each raises its detectionEvent once, on the main thread, and stops.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace CodeStage.AntiCheat.Detectors
{
    /// <summary>
    /// Watches AppDomain.AssemblyLoad from its start. An assembly loaded after that counts as
    /// injected unless it is one the program ships: on the host's trusted list (the framework and
    /// the program's dependencies), or a file in the program's or the runtime's folder, which .NET
    /// loads when first used. Dynamic assemblies made in memory by the runtime are not counted.
    /// </summary>
    public class InjectionDetector : MonoBehaviour
    {
        public UnityEvent detectionEvent = new UnityEvent();

        private bool detected;
        private HashSet<string> trusted;
        private string[] shippedFolders;
        private volatile string injected;

        void Start()
        {
            trusted = new HashSet<string>(StringComparer.Ordinal);
            var list = AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string;
            if (list != null)
            {
                foreach (string path in list.Split(Path.PathSeparator))
                {
                    trusted.Add(Path.GetFullPath(path));
                }
            }
            shippedFolders = new[]
            {
                Path.GetFullPath(AppContext.BaseDirectory),
                Path.GetFullPath(Path.GetDirectoryName(typeof(object).Assembly.Location)),
            };
            AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;
        }

        private void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            Assembly assembly = args.LoadedAssembly;
            if (assembly.IsDynamic || IsShipped(assembly.Location))
            {
                return;
            }
            if (injected == null)
            {
                injected = assembly.FullName;
            }
        }

        private bool IsShipped(string location)
        {
            if (string.IsNullOrEmpty(location))
            {
                return false;
            }
            string path = Path.GetFullPath(location);
            if (trusted.Contains(path))
            {
                return true;
            }
            foreach (string folder in shippedFolders)
            {
                string relative = Path.GetRelativePath(folder, path);
                if (!relative.StartsWith("..") && !Path.IsPathRooted(relative))
                {
                    return true;
                }
            }
            return false;
        }

        void Update()
        {
            if (injected == null || detected)
            {
                return;
            }
            detected = true;
            AppDomain.CurrentDomain.AssemblyLoad -= OnAssemblyLoad;
            UnityEngine.Debug.LogWarning("InjectionDetector: assembly injected: " + injected);
            detectionEvent.Invoke();
        }
    }

    /// <summary>
    /// Every second of wall-clock time compares how far Environment.TickCount64 and the Stopwatch
    /// moved against DateTime.UtcNow. A counter more than 500 ms ahead is a detection.
    /// </summary>
    public class SpeedHackDetector : MonoBehaviour
    {
        private const double ThresholdMs = 500;

        public UnityEvent detectionEvent = new UnityEvent();

        private bool detected;
        private DateTime lastWall;
        private long lastTicks;
        private long lastStopwatch;

        void Start()
        {
            Mark();
        }

        private void Mark()
        {
            lastWall = DateTime.UtcNow;
            lastTicks = Environment.TickCount64;
            lastStopwatch = Stopwatch.GetTimestamp();
        }

        void Update()
        {
            if (detected)
            {
                return;
            }
            double wallMs = (DateTime.UtcNow - lastWall).TotalMilliseconds;
            if (wallMs < 1000)
            {
                return;
            }
            double ticksMs = Environment.TickCount64 - lastTicks;
            double stopwatchMs = Stopwatch.GetElapsedTime(lastStopwatch).TotalMilliseconds;
            Mark();

            if (ticksMs - wallMs > ThresholdMs || stopwatchMs - wallMs > ThresholdMs)
            {
                detected = true;
                UnityEngine.Debug.LogWarning("SpeedHackDetector: speed hack detected");
                detectionEvent.Invoke();
            }
        }
    }
}
