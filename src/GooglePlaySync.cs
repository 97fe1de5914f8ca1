/*
 * Runs a Google Play license check on Android and forwards a successful result to the game's web
 * API. Start builds an RSA public key from the base64 modulus and exponent. On Android only,
 * LoadServiceBinder then writes out a bundled jar and loads a Java class from it. Once the player
 * is online with a user ID, Update creates that Java object with a random nonce and a callback to
 * Process. Process verifies the signed response and parses its fields into the _Received members.
 * On response code 0 it sets a flag, and the next Update then starts PlayLicenseSyncCoroutine to
 * post the response to the server.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class GooglePlaySync : MonoBehaviour
{
    /// <summary>
    /// Holds a verified response exactly as Process received it, so the coroutine sends the same
    /// code, message and signature to the server.
    /// </summary>
    private class LicenseCheckData
    {
        public int responseCode;
        public string message;
        public string signature;
    }

    private bool readyForGoogleSync;

    private bool googleSyncedOkay;

    /// <summary>
    /// Set once the Java check has been started, so Update starts it at most once for the life of
    /// this component.
    /// </summary>
    private bool attemptedGoogleSync;

    /// <summary>
    /// Set by Process and cleared by Update. Together with licenseCheckData it hands the verified
    /// response over, so the upload coroutine is started from Update rather than from inside the
    /// Java callback.
    /// </summary>
    private bool readyForServerSync;

    private LicenseCheckData licenseCheckData;

    private bool forwardedToServer;

    public TextAsset ServiceBinder;

    private string m_PublicKey_Base64 = string.Empty;
    /// <summary>
    /// Base64 big-endian modulus of the RSA key used to check license signatures; Start decodes it
    /// and the exponent into m_PublicKey.
    /// </summary>
    private string m_PublicKey_Modulus_Base64 = "AMPztTHreMy0eYuFVqs7BXAuo6JsJribNv/jHLNZi0GSqzMOZeP8z1qLuRq8mBn+U8EavUY0JQEN6AM/Pc+GjcY52yBdgd8/5SlybX5MOSeyO+gEWFSCg64nqWGWd53fOqTi69tZrx16JxsvOxQMsFQOXA5udOXQrLotK75p0SDjtaPNDIijQ4TVEtdYhlRewAopcdDCxYffQddqAoo50iwLnelIqmG/Z/AWrzw7pqMPNrJWVG/dzJOGqF+q3OJR2nfQR/vphDXuUFT+tQoC7bKx8Pgu9tn/tbR4Vu9sSkpmAmYOWbEHMmXTAICPEs0/AKzqoiJva4IzYgjGO8g+fgc=";
    private string m_PublicKey_Exponent_Base64 = "AQAB";

    private AndroidJavaObject m_Activity;

    private AndroidJavaObject m_LVLCheckType;

    private AndroidJavaObject m_LVLCheck;

    private string m_PackageName;

    /// <summary>
    /// Random non-negative value passed to the Java check when it is created.
    /// </summary>
    private int m_Nonce;

    private bool m_LVL_Received;

    /// <summary>
    /// Holds the response code as text, or the marker "&lt;Failed&gt;" when the response was
    /// rejected; m_PackageName_Received then holds the reason in angle brackets.
    /// </summary>
    private string m_ResponseCode_Received;

    private string m_PackageName_Received;

    private int m_Nonce_Received;

    private int m_VersionCode_Received;

    private string m_UserID_Received;

    private string m_Timestamp_Received;

    private int m_MaxRetry_Received;

    private string m_LicenceValidityTimestamp_Received;

    private string m_GracePeriodTimestamp_Received;

    private string m_UpdateTimestamp_Received;

    private string m_FileURL1_Received = string.Empty;

    private string m_FileURL2_Received = string.Empty;

    private string m_FileName1_Received;

    private string m_FileName2_Received;

    private int m_FileSize1_Received;

    private int m_FileSize2_Received;

    /// <summary>
    /// True only when Start ran on a mobile platform and the android.os.Build class was found;
    /// Update never starts a check otherwise.
    /// </summary>
    private bool m_RunningOnAndroid;

    private RSAParameters m_PublicKey = new RSAParameters();

    private static GooglePlaySync instance;

	/// <summary>
	/// The key is built on every platform, but the Java side is only touched after both platform
	/// checks pass.
	/// </summary>
	void Start () {
        instance = this;

        m_PublicKey.Modulus = Convert.FromBase64String(m_PublicKey_Modulus_Base64);
	    m_PublicKey.Exponent = Convert.FromBase64String(m_PublicKey_Exponent_Base64);

        if (!Application.isMobilePlatform)
        {
            return;
        }

	    // A non-zero raw class pointer means the JNI lookup found the Android class.
	    m_RunningOnAndroid = new AndroidJavaClass("android.os.Build").GetRawClass() != IntPtr.Zero;
	    if (!m_RunningOnAndroid)
        {
            return;
	    }

        LoadServiceBinder();
        var sha = new SHA1CryptoServiceProvider();

	}

    /// <summary>
    /// Copies the jar held in the ServiceBinder asset into the app's cache directory, under a
    /// folder named after the package. It loads the jar with a DexClassLoader and keeps the class
    /// object for the ServiceBinder class in m_LVLCheckType. It also stores the current activity
    /// and package name for later use.
    /// </summary>
    void LoadServiceBinder()
    {
        byte[] jar = ServiceBinder.bytes;

	    m_Activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");

	    m_PackageName = m_Activity.Call<string>("getPackageName");

		var cacheDir = m_Activity.Call<AndroidJavaObject>("getCacheDir").Call<string>("getPath");
		var targetDir = Path.Combine(cacheDir, m_PackageName);
	    Directory.CreateDirectory(targetDir);
		// The jar has to exist as a file because DexClassLoader loads from a path; the odex
		// directory is given to it as the directory for optimized output.
		var targetJar = targetDir + "/" + "classes.jar";
		File.WriteAllBytes(targetJar, jar);

		Directory.CreateDirectory(targetDir + "/" + "odex");

	    // The activity's class loader is the parent, so classes the jar refers to can resolve
	    // against the app's own classes.
	    var loader = new AndroidJavaObject("dalvik.system.DexClassLoader",
			    targetJar, targetDir + "/" + "odex", null, m_Activity.Call<AndroidJavaObject>("getClassLoader"));

	    m_LVLCheckType = loader.Call<AndroidJavaObject>("findClass", "com.unity3d.plugin.lvl.ServiceBinder");
        // The directory is removed only after findClass has returned the class object.
        Directory.Delete(targetDir, true);


    }

    public void setReadyForGoogleSync()
    {
        readyForGoogleSync = true;
    }

	void Update () {
	    // Runs once, and only on Android with the game online and a positive user ID;
	    // m_RunningOnAndroid also means Start went on to call LoadServiceBinder, which sets
	    // m_Activity and m_LVLCheckType.
	    if (!attemptedGoogleSync && !GameManager.getInstance().getOffline() && !(Application.platform != RuntimePlatform.Android) && GameManager.getInstance().userID > 0 && m_RunningOnAndroid)
	    {
	        var nonceBytes = new byte[4];
	        using (var rng = new RNGCryptoServiceProvider())
	        {
	            rng.GetBytes(nonceBytes);
	        }
	        // Masking with int.MaxValue clears the sign bit, so the nonce is never negative; for
	        // example, bytes that read as -5 become 2147483643.
	        m_Nonce = BitConverter.ToInt32(nonceBytes, 0) & int.MaxValue;
	        var clickConstructorParams = new object[] {
	            new AndroidJavaObject[] { m_Activity }
	        };
	        // The first public constructor is called through reflection with the activity as its
	        // only argument; the outer object array is the argument list and the inner array is
	        // what newInstance receives.
	        var constructors = m_LVLCheckType.Call<AndroidJavaObject[]>("getConstructors");
	        m_LVLCheck = constructors[0].Call<AndroidJavaObject>("newInstance", clickConstructorParams);
	        // create receives the nonce and a runnable wrapping Process; the Java side invokes it
	        // when the response is ready, and Process then reads the result from the object's
	        // fields.
	        m_LVLCheck.Call("create", m_Nonce, new AndroidJavaRunnable(Process));
	        attemptedGoogleSync = true;
	    }
        if (readyForServerSync)
        {
            readyForServerSync = false;
            StartCoroutine(PlayLicenseSyncCoroutine(licenseCheckData));
        }
	}

    /// <summary>
    /// Turns a count since the Unix epoch into DateTime ticks at 10,000 ticks per unit, which is
    /// one millisecond per unit. For example, 1000 gives the epoch's ticks plus 10,000,000, one
    /// second later. Negative input is clamped to 0, and large input to num2, the most units that
    /// still fit below DateTime.MaxValue, so new DateTime(result) cannot throw.
    /// </summary>
    private long ConvertEpochSecondsToTicks(long secs)
    {
        DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        long num = 10000L;
        long num2 = (DateTime.MaxValue.Ticks - dateTime.Ticks) / num;
        if (secs < 0L)
        {
            secs = 0L;
        }
        if (secs > num2)
        {
            secs = num2;
        }
        return dateTime.Ticks + secs * num;
    }

    /// <summary>
    /// Splits an &amp;-separated key=value string into a dictionary, URL-unescaping keys and
    /// values; an empty string gives an empty dictionary. For GR=3&amp;VT=100, the first pass finds
    /// '=' at 2 and '&amp;' at 4, giving key GR and value 3. The second pass runs to the end,
    /// giving VT and 100.
    /// </summary>
    internal static Dictionary<string, string> DecodeExtras(string query)
    {
        Dictionary<string, string> extras = new Dictionary<string, string>();
        if (query.Length == 0)
        {
            return extras;
        }
        string text = query;
        int length = text.Length;
        int num = 0;
        bool flag = true;
        while (num <= length)
        {
            // num marks the start of the current pair, num2 the index just after its first '=',
            // and num3 the index of the '&' that ends it.
            int num2 = -1;
            int num3 = -1;
            int i = num;
            while (i < length)
            {
                if (num2 == -1 && text[i] == '=')
                {
                    num2 = i + 1;
                }
                else if (text[i] == '&')
                {
                    num3 = i;
                    break;
                }
                else
                {
                    i++;
                }
            }
            // Only the first pair may start with '?', which is skipped so it does not become part
            // of the key.
            if (flag)
            {
                flag = false;
                if (text[num] == '?')
                {
                    num++;
                }
            }
            string key;
            if (num2 == -1)
            {
                key = null;
                num2 = num;
            }
            else
            {
                key = WWW.UnEscapeURL(text.Substring(num, num2 - num - 1));
            }
            // With no '&' left this is the last pair: the value runs to the end of the text, and
            // num = -1 ends the loop after the add.
            if (num3 < 0)
            {
                num = -1;
                num3 = text.Length;
            }
            else
            {
                num = num3 + 1;
            }
            string value = WWW.UnEscapeURL(text.Substring(num2, num3 - num2));
            // Keys go in with Add, so a repeated key throws rather than overwriting the earlier
            // value.
            extras.Add(key, value);
            if (num == -1)
            {
                break;
            }
        }
        return extras;
    }

    /// <summary>
    /// Callback from the Java check. It rejects the response if it is empty, has a negative code,
    /// carries a bad signature, or disagrees with its own code field. Otherwise it fills the
    /// _Received fields and queues a server sync for code 0.
    /// </summary>
    private void Process()
    {
        m_LVL_Received = true;
        if (m_LVLCheck == null)
        {
            return;
        }


        // The Java object stores the callback data in the fields _arg0 to _arg2: the response
        // code, the signed message and its base64 signature.
        int responseCode = m_LVLCheck.Get<int>("_arg0");
        string message = m_LVLCheck.Get<string>("_arg1");
        string signature = m_LVLCheck.Get<string>("_arg2");
        Debug.Log("Google Play license server response received - response code: " + responseCode + " - message: " + message + " - signature: " + signature);
        // Cleared so that a repeated callback returns early at the null check above.
        m_LVLCheck = null;
        m_ResponseCode_Received = responseCode.ToString();
        if (responseCode < 0 || string.IsNullOrEmpty(message) || string.IsNullOrEmpty(signature))
        {
            m_PackageName_Received = "<Failed>";
            return;
        }

        byte[] messageBytes = Encoding.UTF8.GetBytes(message);
        byte[] signatureBytes = Convert.FromBase64String(signature);

        var provider = new RSACryptoServiceProvider();
        provider.ImportParameters(m_PublicKey);
        var sha = new SHA1Managed();

        // The signature is RSA with SHA-1 over the UTF-8 bytes of the message, checked against the
        // embedded public key; VerifyHash needs the hash algorithm's OID, which MapNameToOID
        // supplies.
        bool success = provider.VerifyHash(sha.ComputeHash(messageBytes),
                CryptoConfig.MapNameToOID ("SHA1"), signatureBytes);

        if (!success)
        {
            m_ResponseCode_Received = "<Failed>";
            m_PackageName_Received = "<Invalid Signature>";
            return;
        }

        // The signed message holds pipe-separated fields, optionally followed by ':' and
        // query-style extras. For example, 0|123|pkg|7|uid|1000:GR=3 gives six fields and the
        // extras GR=3.
        int colonIndex = message.IndexOf(':');
        string args;
        string extras;
        if (colonIndex == -1)
        {
            args = message;
            extras = string.Empty;
        }
        else
        {
            args = message.Substring(0, colonIndex);
            extras = (colonIndex < message.Length) ? message.Substring(colonIndex + 1) : string.Empty;
        }

        string[] responseFields = args.Split(new char[]
        {
            '|'
        });
        // The code inside the signed text must equal the one passed separately, so a code that
        // differs from the signed one is rejected.
        if (responseFields[0].CompareTo(responseCode.ToString()) != 0)
        {
            m_ResponseCode_Received = "<Failed>";
            m_PackageName_Received = "<Response Mismatch>";
            return;
        }

        m_ResponseCode_Received = responseFields[0];
        // Fields 1 to 5 are the nonce, package name, version code, user ID and timestamp; fewer
        // than six fields, or text where a number is expected, throws here.
        m_Nonce_Received = Convert.ToInt32(responseFields[1]);
        m_PackageName_Received = responseFields[2];
        m_VersionCode_Received = Convert.ToInt32(responseFields[3]);
        m_UserID_Received = responseFields[4];
        long ticks = ConvertEpochSecondsToTicks(Convert.ToInt64(responseFields[5]));
        // new DateTime(ticks) has unspecified kind, which ToLocalTime treats as UTC, so the stored
        // text is in the device's local time.
        m_Timestamp_Received = new DateTime(ticks).ToLocalTime().ToString();
        // Extras are parsed only when present; without them, the extra fields keep whatever values
        // they already had.
        if (!string.IsNullOrEmpty(extras))
        {
            Dictionary<string, string> dictionary = DecodeExtras(extras);
            // GR, VT, GT, UT and the file sizes are read as numbers and the file URLs and names as
            // text; each missing key resets its field to zero, null or empty.
            if (dictionary.ContainsKey("GR"))
            {
                m_MaxRetry_Received = Convert.ToInt32(dictionary["GR"]);
            }
            else
            {
                m_MaxRetry_Received = 0;
            }
            if (dictionary.ContainsKey("VT"))
            {
                ticks = ConvertEpochSecondsToTicks(Convert.ToInt64(dictionary["VT"]));
                m_LicenceValidityTimestamp_Received = new DateTime(ticks).ToLocalTime().ToString();
            }
            else
            {
                m_LicenceValidityTimestamp_Received = null;
            }
            if (dictionary.ContainsKey("GT"))
            {
                ticks = ConvertEpochSecondsToTicks(Convert.ToInt64(dictionary["GT"]));
                m_GracePeriodTimestamp_Received = new DateTime(ticks).ToLocalTime().ToString();
            }
            else
            {
                m_GracePeriodTimestamp_Received = null;
            }
            if (dictionary.ContainsKey("UT"))
            {
                ticks = ConvertEpochSecondsToTicks(Convert.ToInt64(dictionary["UT"]));
                m_UpdateTimestamp_Received = new DateTime(ticks).ToLocalTime().ToString();
            }
            else
            {
                m_UpdateTimestamp_Received = null;
            }
            if (dictionary.ContainsKey("FILE_URL1"))
            {
                m_FileURL1_Received = dictionary["FILE_URL1"];
            }
            else
            {
                m_FileURL1_Received = string.Empty;
            }
            if (dictionary.ContainsKey("FILE_URL2"))
            {
                m_FileURL2_Received = dictionary["FILE_URL2"];
            }
            else
            {
                m_FileURL2_Received = string.Empty;
            }
            if (dictionary.ContainsKey("FILE_NAME1"))
            {
                m_FileName1_Received = dictionary["FILE_NAME1"];
            }
            else
            {
                m_FileName1_Received = null;
            }
            if (dictionary.ContainsKey("FILE_NAME2"))
            {
                m_FileName2_Received = dictionary["FILE_NAME2"];
            }
            else
            {
                m_FileName2_Received = null;
            }
            if (dictionary.ContainsKey("FILE_SIZE1"))
            {
                m_FileSize1_Received = Convert.ToInt32(dictionary["FILE_SIZE1"]);
            }
            else
            {
                m_FileSize1_Received = 0;
            }
            if (dictionary.ContainsKey("FILE_SIZE2"))
            {
                m_FileSize2_Received = Convert.ToInt32(dictionary["FILE_SIZE2"]);
            }
            else
            {
                m_FileSize2_Received = 0;
            }
        }
        // Only code 0 is forwarded to the server; any other verified code just leaves the parsed
        // fields set.
        if (responseCode == 0) //success
        {
	        licenseCheckData = new LicenseCheckData();
	        licenseCheckData.responseCode = responseCode;
	        licenseCheckData.message = message;
	        licenseCheckData.signature = signature;
            readyForServerSync = true;
        }
    }

    /// <summary>
    /// Posts the verified response, together with the player's ID, token, shard and locale, to the
    /// game's web API.
    /// </summary>
    IEnumerator PlayLicenseSyncCoroutine(LicenseCheckData licenseCheckData)
    {
	    var form = new WWWForm();
		form.AddField("action", "googlePlaySync");
        form.AddField("locale", S.GetLocale() + ".utf8");
        form.AddField("userID", GameManager.getInstance().userID);
        form.AddField("token", GameManager.getInstance().authToken);
        form.AddField("shardID", GameManager.getInstance().shardID);
        form.AddField("responseCode", licenseCheckData.responseCode);
        form.AddField("message", licenseCheckData.message);
        form.AddField ("signature", licenseCheckData.signature);

	    WWW request = new WWW(GameManager.getInstance().GetWebApiUrl(), form);
	    yield return request;

	    // A network error puts the game offline, while a server-side failure or an unreadable
	    // reply is only logged.
	    if (!string.IsNullOrEmpty(request.error))
	    {
		    GameManager.getInstance().goOffline();
	    }
	    else
	    {
            try {
                var resultJson = SimpleJSON.JSON.Parse(request.text);
                if (resultJson["success"].AsBool) {
                    Debug.Log ("GooglePlaySync OK");
                }
                else {
                    Debug.Log("GooglePlaySync Problem: " + request.text);
                }

            } catch (Exception e) {
                Debug.Log("GooglePlaySync Exception: " + e.Message + " / " + request.text);
            }
	    }
    }

    /// <summary>
    /// Returns the component that most recently ran Start, or null before any has.
    /// </summary>
    public static GooglePlaySync getInstance()
    {
        return instance;
    }

}
