// Stand-in for Wwise's AkSoundEngine: plain C#, no audio here. A bank is a file that must exist; once
// one is loaded, each event posted is recorded (name, game object, playing id) for the host and tests.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public enum AKRESULT
{
    AK_Success = 1,
    AK_FileNotFound = 66
}

public static partial class AkSoundEngine
{
    /// <summary>One event posted while a bank was loaded.</summary>
    public sealed partial class PostedEvent
    {
        public string name;
        public GameObject gameObject;
        public uint playingId;
    }

    /// <summary>Every event posted, in order.</summary>
    public static readonly List<PostedEvent> postedEvents = new List<PostedEvent>();

    private static readonly List<string> banks = new List<string>();
    private static uint lastPlayingId;

    /// <summary>Loads the bank file at bankPath and gives its id; AK_FileNotFound when there is none.</summary>
    public static AKRESULT LoadBank(string bankPath, out uint bankId)
    {
        bankId = 0;
        if (string.IsNullOrEmpty(bankPath) || !File.Exists(bankPath)) return AKRESULT.AK_FileNotFound;
        string full = Path.GetFullPath(bankPath);
        if (!banks.Contains(full)) banks.Add(full);
        bankId = (uint)banks.IndexOf(full) + 1;
        return AKRESULT.AK_Success;
    }

    /// <summary>Plays an event on an object: its playing id, or 0 when no bank is loaded or the name is empty.</summary>
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        if (banks.Count == 0 || string.IsNullOrEmpty(eventName)) return 0;
        var posted = new PostedEvent { name = eventName, gameObject = gameObject, playingId = ++lastPlayingId };
        postedEvents.Add(posted);
        return posted.playingId;
    }

    /// <summary>Stops a playing event; nothing plays here, so there is nothing to stop.</summary>
    public static void StopPlayingID(uint playingId) { }
}
