using System.Collections.Generic;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;

/// <summary>
/// The test-automation (AirTest) entry of the scene: it keeps the embedded browsers that are
/// open, so that the test driver can reach their pages. Screens hook its two handlers to the
/// browsers' creation and destruction events.
/// </summary>
public class AirTestEntry : MonoBehaviour
{
    private readonly List<Browser> _browsers = new List<Browser>();

    public void OnAnyBrowserCreated(Browser browser)
    {
        if (browser != null && !_browsers.Contains(browser))
        {
            _browsers.Add(browser);
        }
    }

    public void OnAnyBrowserDestroyed(Browser browser)
    {
        _browsers.Remove(browser);
    }

    /// <summary>
    /// Closes every browser it keeps (a screen calls this when it leaves, so that no page of
    /// it stays open for the next one) and forgets them.
    /// </summary>
    public void CloseBrowsers()
    {
        var browsers = _browsers.ToArray();
        _browsers.Clear();
        foreach (var browser in browsers)
        {
            if (browser != null)
            {
                Object.Destroy(browser.gameObject);
            }
        }
    }
}
