/*
 * Opens one of two inspector-settable addresses through Application.OpenURL, one per public
 * method, each using only its own field's value.
 */
using UnityEngine;
using UnityEngine.UI;

public class MusicDownloadController : MonoBehaviour
{
    public string itunesURL = "https://geo.itunes.apple.com/us/music-video/never-gonna-give-you-up/277040657?mt=5&app=music";
    public string spotifyURL = "https://www.youtube.com/watch?v=DLzxrzFCyOs";


    public void downloadITunes()
    {
        Application.OpenURL(itunesURL);
    }
    
    public void downloadSpotify()
    {
        Application.OpenURL(spotifyURL);
    }
}
