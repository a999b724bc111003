/*
 * Plays sound effects and songs for the game. Sounds are loaded on first use and kept by name, and
 * each play makes a new instance. Those instances are tracked under a lock, because PlaySound may
 * run on another thread while Update disposes the ones that have stopped. The song volume is the
 * music volume times a fade factor. FadeSong sets up a fade and each Update moves it along,
 * stopping the song when a fade ends at zero. PlaySong cancels any fade.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace velralix
{
    /// <summary>
    /// Plays sounds by asset name (loaded once; a missing one plays nothing) and songs through the
    /// MediaPlayer, with the sound and music volumes. Sounds may be played from the physics thread.
    /// </summary>
    public class fgAudio : fgLib
    {
        /// <summary>
        /// Set by the constructor, so the last instance constructed is the one Get returns.
        /// </summary>
        static fgAudio _p_this;
        public static fgAudio Get { get { return _p_this; } }

        Dictionary<string, SoundEffect> _sounds = new Dictionary<string, SoundEffect>();
        List<SoundEffectInstance> _playing = new List<SoundEffectInstance>();
        float _sound_volume = 1;
        float _music_volume = 1;
        /// <summary>
        /// The fade factor, from 0 (silent) to 1 (full music volume).
        /// </summary>
        float _fade = 1;
        float _fade_from;
        float _fade_to;
        float _fade_time;
        float _fade_duration;
        bool _b_fading;

        /// <summary>
        /// Only sounds played afterwards use the new value; instances already playing keep the
        /// volume they were given.
        /// </summary>
        public float SoundVolume { set { _sound_volume = value; } }
        public float MusicVolume
        {
            set
            {
                _music_volume = value;
                // Takes effect at once, with the current fade still applied.
                MediaPlayer.Volume = _music_volume * _fade;
            }
        }

        public bool IsSongActive { get { return MediaPlayer.State == MediaState.Playing; } }

        public fgAudio(int uo) : base(uo)
        {
            _p_this = this;
        }

        public SoundEffectInstance PlaySound(string name)
        {
            return PlaySound(name, 1, 0, 0, false);
        }

        public SoundEffectInstance PlaySound(string name, bool loop)
        {
            return PlaySound(name, 1, 0, 0, loop);
        }

        /// <summary>
        /// attenuation is the share of the volume taken off. The sound volume scales every sound.
        /// </summary>
        public SoundEffectInstance PlaySound(string name, float volume = 1, float pitch = 0, float pan = 0, bool loop = false, float attenuation = 0)
        {
            // The same lock guards _sounds and _playing, so Update can prune instances while
            // another thread plays a sound.
            lock (_sounds)
            {
                SoundEffect sound;
                if (!_sounds.TryGetValue(name, out sound))
                {
                    sound = _Load<SoundEffect>(name);
                    // A null result is cached as well, so a missing sound is not looked up again
                    // and later plays go straight to the null return.
                    _sounds[name] = sound;
                }
                if (sound == null)
                {
                    return null;
                }
                SoundEffectInstance instance = sound.CreateInstance();
                // For example, volume 0.8 with attenuation 0.25 and sound volume 0.5 gives 0.8 ×
                // 0.75 × 0.5 = 0.3.
                instance.Volume = MathHelper.Clamp(volume * (1 - attenuation) * _sound_volume, 0, 1);
                instance.Pitch = pitch;
                instance.Pan = pan;
                instance.IsLooped = loop;
                instance.Play();
                _playing.Add(instance);
                return instance;
            }
        }

        public void PlaySong(string name, bool loop)
        {
            Song song = _Load<Song>(name);
            if (song == null)
            {
                return;
            }
            // Starting a song cancels any fade in progress and resets the factor to full.
            _b_fading = false;
            _fade = 1;
            MediaPlayer.IsRepeating = loop;
            MediaPlayer.Volume = _music_volume;
            MediaPlayer.Play(song);
        }

        /// <summary>
        /// Brings the music to volume (a share of the music volume) over duration; at 0 the song
        /// stops.
        /// </summary>
        public void FadeSong(float volume, TimeSpan duration)
        {
            // The fade starts from the current factor, so a new fade begun during another one
            // carries on without a jump.
            _fade_from = _fade;
            _fade_to = volume;
            _fade_time = 0;
            _fade_duration = (float)duration.TotalSeconds;
            _b_fading = true;
        }

        /// <summary>
        /// Without an audio device, sounds and songs load as missing.
        /// </summary>
        static T _Load<T>(string name)
        {
            try
            {
                return fgGame.Get.TryLoadContent<T>(name);
            }
            catch (NoAudioHardwareException)
            {
                return default(T);
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (_b_fading)
            {
                _fade_time += (float)gameTime.ElapsedGameTime.TotalSeconds;
                _b_fading = _fade_time < _fade_duration;
                // Fading from 1 to 0 over 2 s gives 0.75 after 0.5 s. Once the time reaches the
                // duration, the factor snaps to the target; with a zero duration this happens on
                // the first Update.
                _fade = _b_fading ? MathHelper.Lerp(_fade_from, _fade_to, _fade_time / _fade_duration) : _fade_to;
                MediaPlayer.Volume = _music_volume * _fade;
                if (!_b_fading && _fade == 0)
                {
                    MediaPlayer.Stop();
                }
            }

            // Instances are released once they have stopped.
            lock (_sounds)
            {
                // The loop runs backwards so that RemoveAt does not skip the next entry. Looped
                // instances stay in the list until they are stopped.
                for (int i = _playing.Count - 1; i >= 0; i--)
                {
                    if (_playing[i].State == SoundState.Stopped)
                    {
                        _playing[i].Dispose();
                        _playing.RemoveAt(i);
                    }
                }
            }
            base.Update(gameTime);
        }
    }
}
