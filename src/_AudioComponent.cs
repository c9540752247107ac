using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;


namespace MarbleArena
{

    /// <summary>
    /// XNA Component that handles playing audio.  This limits how many sounds
    /// can be started per frame and the total number of sounds being played.
    /// </summary>
    public class _AudioComponent : GameComponent
    {
        /// <summary>
        /// Typed as StarterGame so the settings and LastException can be reached.
        /// </summary>
        StarterGame Game;

        /// <summary>
        /// The XACT audio engine
        /// </summary>
        public AudioEngine AudioEngine;

        /// <summary>
        /// Location for the XWB file created for this project
        /// </summary>
        WaveBank SFXWaveBank;
        public WaveBank MusicWaveBank;

        /// <summary>
        /// Location for the XSB file created for this project
        /// </summary>
        public SoundBank SFXBank;
        public SoundBank MusicBank;

        /// <summary>
        /// Accounts for how many sounds we've played this frame
        /// </summary>
        public int FrameSoundLimit;

        /// <summary>
        /// Current song being played
        /// </summary>
        public Cue Music;
        public bool IsMusicPlaying;

        public _AudioComponent(StarterGame Game) : base(Game)
        {
            this.Game = Game;
        }

        /// <summary>
        /// Starts the given song from the music bank
        /// </summary>
        public void PlayMusic(string CueName)
        {
            // If the engine failed to load in Initialize, all audio calls do nothing.
            if (AudioEngine == null)
                return;
            try
            {
                CurrentSong = CueName;
                // The previous song stops first; Update drops its cue from PlayingCues once stopped.
                if (Music != null && !Music.IsDisposed)
                    Music.Stop(AudioStopOptions.AsAuthored);
                Music = MusicBank.GetCue(CueName);
                Music.Play();
                this.PlayingCues.Add(Music);
            }
            catch (Exception E)
            {
                // Errors are recorded on the game instead of thrown.
                Game.LastException = E.ToString();

            }

        }

        private bool CanPlay()
        {
            if (AudioEngine == null)
                return false;

            // At most 20 tracked cues at once, music included.
            if (PlayingCues.Count() >= 20)
                return false;

            return true;
        }

        /// <summary>
        /// Spammy calls to this function will be blocked
        /// </summary>
        public void PlayCue(string CueName)
        {
            if (CanPlay() == false)
                return;
            // CanPlay comes first so a refused sound doesn't spend a frame allowance.
            if (LimitHit())
                return;
            try
            {
                Cue Cue = SFXBank.GetCue(CueName);
                Cue.Play();
                this.PlayingCues.Add(Cue);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Plays an audio cue with an emitter to control 3D placement
        /// Spammy calls to this function will be blocked
        /// </summary>
        public void PlayCue(string CueName, AudioEmitter Emitter)
        {
            // A null emitter falls back to a plain 2D cue.
            if (Emitter == null)
            {
                PlayCue(CueName);
                return;
            }

            if (CanPlay() == false)
                return;
            if (LimitHit())
                return;
            try
            {
                Cue Cue = SFXBank.GetCue(CueName);
                Cue.Apply3D(Listener, Emitter);
                Cue.Play();
                this.PlayingCues.Add(Cue);
            }
            catch
            {
            }
        }

        public void PlayCue(string CueName, AudioEmitter Emitter, string Variable, float Value)
        {
            // Unlike the two-argument version there is no null-emitter fallback; errors are
            // swallowed by the catch.
            if (CanPlay() == false)
                return;
            if (LimitHit())
                return;
            try
            {
                Cue Cue = SFXBank.GetCue(CueName);
                Cue.SetVariable(Variable, Value);
                Cue.Apply3D(Listener, Emitter);
                Cue.Play();
                this.PlayingCues.Add(Cue);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Used for 3D sounds.  For example, the listener is often used to orient towards the camera.
        /// </summary>
        public AudioListener Listener = new AudioListener();

        /// <summary>
        /// Used for 3D sounds.  An emitter emits a sound from a position. The location of the listener in relation to the emitter then determines the pitch, volume, pan and delay applied to the sound when it’s played with Apply3D.
        /// </summary>
        AudioEmitter Emitter = new AudioEmitter();

        /// <summary>
        /// Initializes the sound bank and wave banks and prepares for loading.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                AudioEngine = new AudioEngine(@"Content/Audio/MarbleArena.xgs");
            }
            catch
            {
                return;
            }

            // The music wave bank is opened for streaming from offset 0 with a packet size of 45.
            MusicWaveBank = new WaveBank(AudioEngine, @"Content/Audio/Music.xwb", 0, 45);
            MusicBank = new SoundBank(AudioEngine, @"Content/Audio/Music.xsb");
            SFXWaveBank = new WaveBank(AudioEngine, @"Content/Audio/Wav.xwb");
            SFXBank = new SoundBank(AudioEngine, @"Content/Audio/SFX.xsb");
            
                // One engine update before setting volumes lets the banks finish preparing.
                AudioEngine.Update();
            Listener = new AudioListener();
                
            UpdateVolumes();
            base.Initialize();

        }

        List<Cue> PlayingCues = new List<Cue>();

        public override void Update(GameTime gameTime)
        {
            Update();
        }
        List<Cue> CuesToRemove = new List<Cue>();
        public string CurrentSong = "";

        public void Update()
        {
            if (AudioEngine == null)
                return;
            // Finished cues are gathered first and removed after the loop, because removing from
            // PlayingCues while enumerating it would throw.
            foreach (Cue Cue in PlayingCues)
            {
                if (Cue.IsStopped || Cue.IsDisposed)
                {
                    try
                    {
                        if (Cue.IsDisposed == false)
                            Cue.Dispose();
                    }
                    finally
                    {
                        // Removal sits in finally so a failed Dispose still drops the cue from
                        // tracking.
                        CuesToRemove.Add(Cue);
                    }
                }
            }

            foreach (Cue Cue in CuesToRemove)
                PlayingCues.Remove(Cue);
            CuesToRemove.Clear();

            AudioEngine.Update();

            // The allowance gains 2 per frame up to a cap of 6, e.g. three silent frames let one
            // frame start 6 sounds, while steady use gets 2 per frame.
            if (FrameSoundLimit < 0)
                FrameSoundLimit = 0;
            FrameSoundLimit += 2;
            if (FrameSoundLimit > 6)
                FrameSoundLimit = 6;
        }
        public void UpdateVolumes()
        {
            try
            {
                // Volumes are clamped in the saved settings too, so bad values from the file get
                // fixed.
                Game.Settings.SFXVolume = MathHelper.Clamp(Game.Settings.SFXVolume, 0.0f, 1.0f);
                Game.Settings.MusicVolume = MathHelper.Clamp(Game.Settings.MusicVolume, 0.0f, 1.0f);
                AudioEngine.GetCategory("Default").SetVolume(Game.Settings.SFXVolume);
                AudioEngine.GetCategory("Music").SetVolume(Game.Settings.MusicVolume);
            }
            catch
            {
            }
            
        }
        /// <summary>
        /// Note t hat this call will always count down - even just chekcing
        /// </summary>
        public bool LimitHit()
        {
            // The count drops even on refusal and Update floors it back at 0, so a burst of
            // refused calls costs no more than one frame.
            FrameSoundLimit--;
            if (FrameSoundLimit < 0)
                return true;
            return false;
        }
    }
}
