using System;
using UnityEngine;
using VeryFS.Utilities.Async;

/// <summary>
/// The test-automation (Poco) listener of the scene: the screen that is showing hands it the
/// answers to the test driver's custom queries. Each hook is null until a screen sets it.
/// </summary>
public class PocoCustomListener : MonoBehaviour
{
    /// <summary>Types a text into the screen's code editor.</summary>
    public Action<string> SetTextDelegate;

    /// <summary>The code that the screen's editor holds.</summary>
    public Func<FSTask<string>> GetCodeDelegate;

    /// <summary>The book's (teacher's) code of the screen, as it would run on the board.</summary>
    public Func<FSTask<string>> GetBookCodeDelegate;

    /// <summary>The pupil's own code of the screen, as it would run on the board.</summary>
    public Func<FSTask<string>> GetStudentCodeDelegate;

    /// <summary>
    /// The description of a page element: its XPath, the name of the browser that shows it and
    /// the frame index within the page.
    /// </summary>
    public Func<string, string, int, FSTask<string>> GetDomInfoDelegate;

    /// <summary>Drops every hook, as a screen does when it goes away.</summary>
    public void ClearAirTestDelegate()
    {
        SetTextDelegate = null;
        GetCodeDelegate = null;
        GetBookCodeDelegate = null;
        GetStudentCodeDelegate = null;
        GetDomInfoDelegate = null;
    }
}
