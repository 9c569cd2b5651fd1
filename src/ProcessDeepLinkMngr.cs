using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the deep link that the app was opened with (on a desktop player: a command-line
/// argument that holds "://"), and the parameters of its query string.
/// </summary>
public class ProcessDeepLinkMngr
{
    private static ProcessDeepLinkMngr instance;

    /// <summary>The one instance; it reads the launch arguments when first asked for.</summary>
    public static ProcessDeepLinkMngr Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ProcessDeepLinkMngr();
                foreach (string arg in Environment.GetCommandLineArgs())
                {
                    if (arg.Contains("://"))
                    {
                        instance.OnDeepLinkActivated(arg);
                        break;
                    }
                }
            }
            return instance;
        }
    }

    /// <summary>The last deep link the app was opened with (empty when there is none).</summary>
    public string deeplinkURL { get; private set; } = string.Empty;

    /// <summary>The parameters of the deep link's query string (null when there is no link).</summary>
    public Dictionary<string, string> Parameters { get; private set; }

    /// <summary>Takes <paramref name="url"/> as the link the app is opened with.</summary>
    public void OnDeepLinkActivated(string url)
    {
        deeplinkURL = url ?? string.Empty;
        Parameters = null;
        int query = deeplinkURL.IndexOf('?');
        if (query >= 0)
        {
            Parameters = ParseUrlParameters(deeplinkURL.Substring(query + 1));
        }
    }

    /// <summary>
    /// Splits a query string (without its "?") into its parameters, unescaping keys and values;
    /// a later repeat of a key wins, and a key without "=" gets an empty value.
    /// </summary>
    public static Dictionary<string, string> ParseUrlParameters(string query)
    {
        var result = new Dictionary<string, string>();
        if (string.IsNullOrEmpty(query))
        {
            return result;
        }
        foreach (string pair in query.Split('&'))
        {
            if (pair.Length == 0)
            {
                continue;
            }
            int eq = pair.IndexOf('=');
            string key = eq >= 0 ? pair.Substring(0, eq) : pair;
            string value = eq >= 0 ? pair.Substring(eq + 1) : string.Empty;
            result[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
        }
        return result;
    }
}
