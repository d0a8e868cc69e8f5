using DarkTonic.MasterAudio;
using UnityEngine;

namespace GarneRa
{
    /// <summary>
    /// Music and sound-effect volumes (0..1) over MasterAudio, and the music's beat for effects
    /// that pulse with it.
    /// </summary>
    public class AudioSystem : Singleton<AudioSystem>
    {
        /// <summary>
        /// Beats per minute of the music.
        /// </summary>
        public float Bpm = 120f;

        /// <summary>
        /// The music's playlist; the scene's PlaylistController when left empty.
        /// </summary>
        public PlaylistController Playlist;

        public float GetMusicVolume()
        {
            return MasterAudio.PlaylistMasterVolume;
        }

        public void SetMusicVolume(float _volume)
        {
            MasterAudio.PlaylistMasterVolume = Mathf.Clamp01(_volume);
        }

        public float GetSfxVolume()
        {
            return MasterAudio.MasterVolumeLevel;
        }

        public void SetSfxVolume(float _volume)
        {
            MasterAudio.MasterVolumeLevel = Mathf.Clamp01(_volume);
        }

        /// <summary>
        /// Seconds from the current song position to its next beat; a full beat when the song is
        /// right on one. Without a playing song the beat runs from song position 0.
        /// </summary>
        public float GetTimeToNextBeat()
        {
            float beatLength = 60f / Bpm;

            return beatLength - GetSongPosition() % beatLength;
        }

        private float GetSongPosition()
        {
            if (Playlist == null)
                Playlist = FindObjectOfType<PlaylistController>();

            if (Playlist == null || Playlist.ActiveAudioSource == null)
                return 0f;

            return Playlist.ActiveAudioSource.time;
        }
    }
}
