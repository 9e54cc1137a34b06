using CommandsServer.Shared;
using UnityEngine;
using UnityEngine.EventSystems;
using phoneme;
using DownloadSegmentation;
using Phoneme;
using TMPro;
using Phrase;
using Game;
using Question;
using UnityEngine.UI;
using Cartoon;
using Exhibiton;
using Video;
using Model.Links;
using AchievementVideos;

/// <summary>
/// Notified when a Tab is selected; returning false leaves that click unhandled.
/// </summary>
public interface ITabListener
{
    /* Return True if the click event is handeled 
     */
    bool TabSelected(Tab tab);
}
