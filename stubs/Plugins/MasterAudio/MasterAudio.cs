// Stand-in for Master Audio (DarkTonic.MasterAudio): sound groups, voices and playlists kept as state on unscaled time; no sound output.
namespace DarkTonic.MasterAudio
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>A song of a playlist: its name and length in seconds (0: it plays until changed).</summary>
    public class MusicSetting
    {
        public string songName;
        public float songLength;

        public MusicSetting(string _songName, float _songLength)
        {
            songName = _songName;
            songLength = _songLength;
        }
    }

    /// <summary>
    /// The sound groups and playlists the host registers (as the Master Audio prefab of a scene holds them),
    /// the voices playing, and the master volumes. Everything is dropped when the engine resets.
    /// </summary>
    public static class MasterAudio
    {
        private class SoundGroup
        {
            public float length;
            public bool loop;
        }

        private class Voice
        {
            public string groupName;
            public float timeLeft;
            public bool loop;
        }

        private static readonly Dictionary<string, SoundGroup> s_groups = new Dictionary<string, SoundGroup>();
        private static readonly Dictionary<string, List<MusicSetting>> s_playlists = new Dictionary<string, List<MusicSetting>>();
        private static readonly List<Voice> s_voices = new List<Voice>();

        /// <summary>Volume of all sound effects, 0..1.</summary>
        public static float MasterVolumeLevel { get; set; } = 1f;

        /// <summary>Volume of all playlists (music), 0..1.</summary>
        public static float PlaylistMasterVolume { get; set; } = 1f;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookEngine()
        {
            Engine.Resetting += () =>
            {
                s_groups.Clear();
                s_playlists.Clear();
                s_voices.Clear();
                MasterVolumeLevel = 1f;
                PlaylistMasterVolume = 1f;
            };
            Engine.Updating += AdvanceVoices;
        }

        /// <summary>Host side: a sound group the game can play by name; a looped one plays until stopped.</summary>
        public static void AddSoundGroup(string _groupName, float _length, bool _loop = false)
        {
            s_groups[_groupName] = new SoundGroup { length = _length, loop = _loop };
        }

        /// <summary>Host side: a playlist a PlaylistController can change to by name.</summary>
        public static void AddPlaylist(string _playlistName, params MusicSetting[] _songs)
        {
            s_playlists[_playlistName] = new List<MusicSetting>(_songs);
        }

        public static bool PlaySound(string _groupName)
        {
            if (!s_groups.TryGetValue(_groupName, out SoundGroup group))
            {
                Debug.LogWarning("MasterAudio: no sound group named " + _groupName);
                return false;
            }
            s_voices.Add(new Voice { groupName = _groupName, timeLeft = group.length, loop = group.loop });
            return true;
        }

        /// <summary>Plays the sound without handing back a way to stop it singly.</summary>
        public static bool PlaySoundAndForget(string _groupName)
        {
            return PlaySound(_groupName);
        }

        public static void StopAllOfSound(string _groupName)
        {
            s_voices.RemoveAll(v => v.groupName == _groupName);
        }

        public static bool IsSoundGroupPlaying(string _groupName)
        {
            return s_voices.Exists(v => v.groupName == _groupName);
        }

        internal static List<MusicSetting> FindPlaylist(string _playlistName)
        {
            s_playlists.TryGetValue(_playlistName, out List<MusicSetting> songs);
            return songs;
        }

        /// <summary>Sound plays on regardless of the time scale, so voices end on unscaled time.</summary>
        private static void AdvanceVoices()
        {
            foreach (Voice voice in s_voices)
            {
                voice.timeLeft -= Time.unscaledDeltaTime;
            }
            s_voices.RemoveAll(v => !v.loop && v.timeLeft <= 0f);
        }
    }

    /// <summary>
    /// Plays the songs of one playlist after another (looping the playlist) on an AudioSource beside it, whose
    /// time (unscaled, as audio runs) tells how far the current song has played.
    /// </summary>
    public class PlaylistController : MonoBehaviour
    {
        /// <summary>Playlist started when the controller wakes; empty for none.</summary>
        public string startPlaylistName;

        private List<MusicSetting> m_songs;
        /// <summary>Index of the song playing; -1 when none is.</summary>
        private int m_songIndex = -1;

        /// <summary>Name of the playlist changed to last; null before one was.</summary>
        public string PlaylistName { get; private set; }

        /// <summary>The song playing; null when none is.</summary>
        public MusicSetting CurrentPlaylistSong => m_songIndex < 0 ? null : m_songs[m_songIndex];

        /// <summary>The source the songs play on (its time is the current song's position).</summary>
        public AudioSource ActiveAudioSource { get; private set; }

        /// <summary>Switches to the named playlist; its first song starts unless _playFirstClip is false.</summary>
        public void ChangePlaylist(string _playlistName, bool _playFirstClip = true)
        {
            List<MusicSetting> songs = MasterAudio.FindPlaylist(_playlistName);
            if (songs == null)
            {
                Debug.LogWarning("MasterAudio: no playlist named " + _playlistName);
                return;
            }
            PlaylistName = _playlistName;
            m_songs = songs;
            m_songIndex = -1;
            ActiveAudioSource.Stop();
            if (_playFirstClip)
            {
                PlayNextSong();
            }
        }

        public void PlayNextSong()
        {
            if (m_songs == null || m_songs.Count == 0)
            {
                Debug.LogWarning("MasterAudio: PlayNextSong with no playlist");
                return;
            }
            m_songIndex = (m_songIndex + 1) % m_songs.Count;
            ActiveAudioSource.Play();
        }

        private void Awake()
        {
            ActiveAudioSource = GetComponent<AudioSource>();
            if (ActiveAudioSource == null)
            {
                ActiveAudioSource = gameObject.AddComponent<AudioSource>();
            }
            if (!string.IsNullOrEmpty(startPlaylistName))
            {
                ChangePlaylist(startPlaylistName);
            }
        }

        private void Update()
        {
            MusicSetting song = CurrentPlaylistSong;
            if (song == null || song.songLength <= 0f || ActiveAudioSource.time < song.songLength)
            {
                return;
            }
            float over = ActiveAudioSource.time - song.songLength;
            PlayNextSong();
            ActiveAudioSource.time = over;
        }
    }
}
