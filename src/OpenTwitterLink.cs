/*
 * Opens the web page for the profile named in twitterUsername when called.
 */
using UnityEngine;

public class OpenTwitterLink : MonoBehaviour
{
    public string twitterUsername;

    public void GoToTwitterURL()
    {
        Application.OpenURL("https://twitter.com/" + twitterUsername);
    }
}
