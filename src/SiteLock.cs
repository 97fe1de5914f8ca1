/*
 * In a web player build, checks the hosting page's domain against a list of accepted domains. If
 * there is no match, it redirects the top browser window to the given URL through JavaScript.
 * Returns true only when the domain is accepted; outside the web player it does nothing and
 * returns false.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public static class SiteLock
{
    public static bool Create( string redirect, params string[] acceptedDomains /* array of where you want your webgl file to run */)
    {
        if ( Application.isWebPlayer )
        {
            if ( acceptedDomains.Length > 0 )
            {
                string siteUrl = Application.webSecurityHostUrl;

                // srip the domain and check it
                string pattern = @"(http)[s]?(://)[^/]+";
                // The pattern matches the scheme and host up to the first slash, including any
                // port.
                Match domain = Regex.Match( siteUrl, pattern );

                if ( !domain.Success )
                {
                    Application.ExternalEval( "window.top.location='" + redirect + "';" );
                }

                string siteDomain = domain.Value;
                if ( siteDomain.StartsWith( "https" ) )
                {
                    siteDomain = siteDomain.Substring( 8 );
                }
                else if ( siteDomain.StartsWith( "http" ) )
                {
                    siteDomain = siteDomain.Substring( 7 );
                }

                foreach ( string acceptedDomain in acceptedDomains )
                {
                    // The comparison is an exact, case-sensitive string match.
                    if ( siteDomain == acceptedDomain )
                    {
                        return true;
                    }
                }

                // host not matched
                Application.ExternalEval( "window.top.location='" + redirect + "';" );
            }
            else
            {
                Application.ExternalEval( "window.top.location='" + redirect + "';" );
            }
        }

        // Returned both after a redirect and when not running as a web player.
        return false;
    }
}
