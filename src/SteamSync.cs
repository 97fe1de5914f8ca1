/*
 * Gets a Steam auth session ticket and posts it, hex-encoded, to the web API once per run. Update
 * acts as a state machine gated by setReadyForSteamSync, the game's online state and SteamManager:
 * it registers the ticket callback, requests the ticket, then starts the upload coroutine after
 * OnAuthTicketReady reports success. Results are only logged, except that a network error shows an
 * alert and sets the game offline.
 */
using Steamworks;
using System.Collections;
using SimpleJSON;
using UnityEngine;

/// <summary>Sends the Steam auth ticket to the game's web API.</summary>
class SteamSync : MonoBehaviour
{
    /// <summary>
    /// readyForSteamSync opens the gate, and attemptedSteamSync closes it once the upload has
    /// started, so the upload runs at most once.
    /// </summary>
    private bool readyForSteamSync = false;
    private bool steamSyncedOkay = false;
    private bool attemptedSteamSync = false;

    private bool authTicketRequested = false;
    private bool authTicketReady = false;
    private bool callbackSetup = false;
    /// <summary>
    /// Stored in a field so the callback registration stays referenced for the component's
    /// lifetime.
    /// </summary>
    protected Callback<GetAuthSessionTicketResponse_t> m_GetAuthSessionTicketResponse;
    private string ticketString = string.Empty;

    /// <summary>
    /// Assigned in Start, so getInstance returns null before the first scene object has started.
    /// </summary>
    private static SteamSync instance;

    public SteamSync()
    {

    }

    public void Start ()
    {
		instance = this;
	}

    /// <summary>
    /// Call when everything is setup to make the request for sure-and-certain the player is playing in Steam
    /// </summary>
    public void setReadyForSteamSync()
    {
        readyForSteamSync = true;
    }

    private void Update()
    {
        // Nothing happens while offline or before Steam is initialized; each frame rechecks these
        // conditions until the sync starts.
        if (readyForSteamSync && !attemptedSteamSync && !GameManager.getInstance().getOffline() && SteamManager.Initialized)
        {
            if (callbackSetup == false)
            {
                m_GetAuthSessionTicketResponse = Callback<GetAuthSessionTicketResponse_t>.Create(OnAuthTicketReady);
                callbackSetup = true;
            }
            if (authTicketRequested == false)
            {
                // request ticket
                byte[] authTicket = new byte[2048];
                uint numBytes = 0;
                // Steam writes the ticket into the 2048-byte buffer and reports its length, and
                // only that many bytes are copied out.
                HAuthTicket steamTicket = SteamUser.GetAuthSessionTicket(authTicket, 2048, out numBytes);
                byte[] ticketBytes = new byte[numBytes];
                System.Array.Copy(authTicket, ticketBytes, numBytes);

                // BitConverter gives text like "AB-01-FF"; removing the dashes leaves a plain hex
                // string such as "AB01FF".
                ticketString = System.BitConverter.ToString(ticketBytes);
                ticketString = ticketString.Replace("-", string.Empty);
                
                authTicketRequested = true;
            }
            else if (authTicketReady)
            {
                // Reached only after the callback reports OK; a failed ticket leaves
                // authTicketReady false, so nothing is sent.
                attemptedSteamSync = true;
                StartCoroutine(SteamSyncCoroutine(ticketString));
            }
        }
    }

    private void OnAuthTicketReady(GetAuthSessionTicketResponse_t callback)
    {
        if (callback.m_eResult == EResult.k_EResultOK)
        {
            authTicketReady = true;
        }
        else
        {
            Debug.Log("When waiting for steam auth ticket, got an unexpected result: " + callback.m_eResult);
        }
    }

    private IEnumerator SteamSyncCoroutine(string authTicket)
    {
        WWWForm form = new WWWForm();
        form.AddField("action", "steamSync");
        form.AddField("locale", S.GetLocale() + ".utf8");
        form.AddField("userID", GameManager.getInstance().userID);
        form.AddField("token", GameManager.getInstance().authToken);
        form.AddField("shardID", GameManager.getInstance().shardID);
        form.AddField("steamTicket", authTicket);

        WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);
        yield return request;

        // A network error shows an alert and sets the game offline, and attemptedSteamSync stays
        // true, so the sync is not retried.
        if (!string.IsNullOrEmpty(request.error))
        {
            UIManager.instance.popupAlert(S._("Error communicating with server!") + "\n\n" + S._("Please double check you do not have any firewalls or internet safety filters enabled.") + "\n\nError:  " + request.error);
            GameManager.getInstance().goOffline();
            yield break;
        }

        // only get here if www had a good connection

        try
        {
            JSONNode resultJson = JSON.Parse(request.text);

            // The server's answer is only logged and does not change any state.
            if (resultJson["success"].AsBool == true)
            {
                Debug.Log("SteamSync OK");
            }
            else
            {
                Debug.Log("SteamSync Problem: " + request.text);
            }

        }
        catch (System.Exception e)
        {
            Debug.Log("SteamSync Problem: " + e.Message + " / " + request.text);
        }
	}

	public static SteamSync getInstance()
    {
		return instance;
	}

}
