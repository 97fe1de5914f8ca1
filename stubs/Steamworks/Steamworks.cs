// Stand-in for the Steamworks.NET types that SteamSync and AchievementManager call (namespace
// Steamworks), replacing the Steam client and its API. The stand-in client is always running:
// GetAuthSessionTicket hands out a fresh random ticket and answers it with k_EResultOK through the
// callback queue on a later frame (SteamManager.Update pumps the queue, as SteamAPI.RunCallbacks
// does); achievements set and stored are kept in SteamUserStats.Achieved and printed.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
    }

    public struct HAuthTicket
    {
        private readonly uint m_HAuthTicket;

        internal HAuthTicket(uint value)
        {
            m_HAuthTicket = value;
        }
    }

    /// <summary>Posted when a ticket asked for through SteamUser.GetAuthSessionTicket is ready.</summary>
    public struct GetAuthSessionTicketResponse_t
    {
        public EResult m_eResult;
    }

    /// <summary>A registered handler for the callbacks of type T; it stays registered for the process.</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private static readonly List<Callback<T>> registered = new List<Callback<T>>();
        private readonly DispatchDelegate func;

        private Callback(DispatchDelegate func)
        {
            this.func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            lock (registered)
            {
                registered.Add(callback);
            }
            return callback;
        }

        internal static void Dispatch(T param)
        {
            Callback<T>[] handlers;
            lock (registered)
            {
                handlers = registered.ToArray();
            }
            foreach (var handler in handlers)
            {
                handler.func(param);
            }
        }
    }

    /// <summary>The client's queue of callbacks not yet delivered.</summary>
    internal static class SteamCallbacks
    {
        private struct Pending
        {
            public float postedAt;
            public Action dispatch;
        }

        private static readonly List<Pending> pending = new List<Pending>();

        /// <summary>Queues a result; it is delivered by the first pump on a later frame.</summary>
        public static void Post<T>(T param)
        {
            lock (pending)
            {
                pending.Add(new Pending { postedAt = UnityEngine.Time.unscaledTime, dispatch = () => Callback<T>.Dispatch(param) });
            }
        }

        /// <summary>Delivers every result posted before this frame, in posting order.</summary>
        public static void Run()
        {
            float now = UnityEngine.Time.unscaledTime;
            var due = new List<Action>();
            lock (pending)
            {
                for (int i = 0; i < pending.Count; )
                {
                    if (pending[i].postedAt < now)
                    {
                        due.Add(pending[i].dispatch);
                        pending.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            foreach (var dispatch in due)
            {
                dispatch();
            }
        }
    }

    public static class SteamUser
    {
        private const int TicketLength = 240;
        private static uint lastTicket;

        /// <summary>
        /// Writes a fresh random ticket into pTicket (at most cbMaxTicket bytes) and posts
        /// GetAuthSessionTicketResponse_t for it.
        /// </summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            int length = Math.Min(TicketLength, Math.Min(cbMaxTicket, pTicket.Length));
            RandomNumberGenerator.Fill(new Span<byte>(pTicket, 0, length));
            pcbTicket = (uint)length;
            var ticket = new HAuthTicket(++lastTicket);
            SteamCallbacks.Post(new GetAuthSessionTicketResponse_t { m_eResult = EResult.k_EResultOK });
            return ticket;
        }
    }

    public static class SteamUserStats
    {
        /// <summary>Host side: the achievement API names stored to Steam so far.</summary>
        public static readonly HashSet<string> Achieved = new HashSet<string>();

        private static readonly HashSet<string> unstored = new HashSet<string>();

        /// <summary>Sets the achievement locally; StoreStats sends it.</summary>
        public static bool SetAchievement(string pchName)
        {
            lock (unstored)
            {
                unstored.Add(pchName);
            }
            return true;
        }

        /// <summary>Sends the achievements set since the last store.</summary>
        public static bool StoreStats()
        {
            lock (unstored)
            {
                foreach (string name in unstored)
                {
                    if (Achieved.Add(name))
                    {
                        Console.WriteLine("[Steam] achievement " + name);
                    }
                }
                unstored.Clear();
            }
            return true;
        }
    }
}
