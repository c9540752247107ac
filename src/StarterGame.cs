/*
 * Runs the whole marble game from one XULScreen subclass. The constructor and Initialize set up
 * graphics, audio, the SunBurn scene and the XUL variables. Each Update then refreshes the HUD
 * strings, counts down the level intro and clock, steers the player marble, handles debug keys and
 * advances the scene, and Draw renders the scene once the splash screen is done. LoadLevel swaps
 * the scene for Scenes/MapN or Scenes/VSN, and BindCollisionHandlers attaches collision callbacks
 * by object name; these apply damage, shatter marbles, play sounds, rumble pads and push marbles
 * off accelerators. Objects are found by name throughout ("You", "EnemyN", "P0" to "P3", "Map"),
 * and components are created on demand. Shared state lives on a static instance that GetGame
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Shadows.Forward;
using SynapseGaming.LightingSystem.Collision;
using SynapseGaming.LightingSystem.Components;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Shadows;
using XUL;

namespace MarbleArena
{
    /// <summary>
    /// One instance runs the program; the constructor stores it in the static Game field, which
    /// GetGame returns and the static component helpers read.
    /// </summary>
    public class StarterGame : XULScreen
    {
        public static StarterGame GetGame() { return Game; }
        /// <summary>
        /// Replaces the active screen at once; Update drives whichever GameScreen is set here
        /// through its UpdateControls and Update calls.
        /// </summary>
        public void NextScreen(GameScreen NewScreen) { ActiveScreen = NewScreen; }

        private static StarterGame Game;

        public int StartingLevel = 1;

        /// <summary>
        /// Length of the level intro in Update ticks. LoadLevel resets LevelStarting to it, and the
        /// counter drops once per Update while the camera descends and control stays locked.
        /// </summary>
        private const int LevelStartingDelay = 90;

        /// <summary>
        /// Health value that fills the HUD bar; the bar width is the player's health divided by
        /// this.
        /// </summary>
        private const float FullHealth = 100f;

        public bool AlwaysShowSplashScreen = false;

        #region Startup Options

        public bool WindowsFullScreen = false;

        public bool WindowsMultiSampling = true;

        #endregion Startup Options

        public bool IsPracticing;

        public bool IsMultiplayer;

        public Settings Settings = new Settings();

        SunBurnCoreSystem sunBurnCoreSystem;

        FrameBuffers frameBuffers;

        public bool[] PlayerActive = new bool[4];

        SplashScreenGameComponent splashScreenGameComponent;

        public _AudioComponent Audio;

        public bool FreezeTimer = false;

        /// <summary>
        /// Number of the final level. A HighestLevel above it counts as finishing the game in
        /// Update, and reaching it shows "Final Level!".
        /// </summary>
        public int LastLevelOfGame = 50;

        /// <summary>
        /// Retry count shown on the HUD. RestartGame zeroes it, and restarts and skips raise it,
        /// stopping at MaxTries.
        /// </summary>
        public int Tries = 0;

        public bool BugWithTrial = false;

        public string LastException = "";

        /// <summary>
        /// Ticks left before Update switches gamepad vibration off; damaging collisions set it to
        /// 10.
        /// </summary>
        private int RumbleTimeout = 0;

        public bool IgnorePurchaseScreen;

        public int CurrentLevel;

        public bool Paused;

        /// <summary>
        /// Level clock in Update ticks. LoadLevel sets it to 2400, which the HUD shows as 40.0.
        /// </summary>
        public int TimeRemaining;

        /// <summary>
        /// Last GameTime seen by Update, kept so LoadLevel can advance a new scene once; it is null
        /// before the first Update.
        /// </summary>
        private GameTime gameTime;

        #region XUL Variables

        /// <summary>
        /// HUD strings registered with XULBase in Initialize and rewritten in place every Update,
        /// so these instances must stay the same objects.
        /// </summary>
        private XULString Health = new XULString();

        private XULString Time = new XULString();

        private XULString Retries = new XULString();

        private XULString XULLevel = new XULString();

        private XULString StartNote = new XULString();

        public XULString LevelNote = new XULString();

        public XULString HighScore = new XULString();

        public XULString TrialPurchase = new XULString();

        public XULString TrialCancel = new XULString();

        public XULString LoseReason = new XULString();

        #endregion XUL Variables

        /// <summary>
        /// Upper bound of enemy numbers scanned by UpdateAI and CheckWinConditions.
        /// </summary>
        private int MaxBalls = 11;

        /// <summary>
        /// Height below which HasFallen reports an object; LoadLevel resets it to -5.
        /// </summary>
        public float GroundPosition = -5f;

        public GameScreen ActiveScreen = new GameScreen();

        public int LevelStarting = LevelStartingDelay;

        /// <summary>
        /// Path prefix for XUL pages, joined with page file names such as PlayScreen.xml.
        /// </summary>
        public static string XULLanguage = "Content\\Screens\\en\\";

        #region Efficiency

        /// <summary>
        /// Counts Update ticks of active play since LoadLevel; StartNote shows GO! until it passes
        /// 60.
        /// </summary>
        public int Frame = 0;

        #endregion Efficiency

        #region Scene Managment

        SceneState sceneState;

        public SceneInterface sceneInterface;

        ContentRepository contentRepository;

        SceneEnvironment environment;

        #endregion Scene Managment

        GraphicsDeviceManager graphics;

        /// <summary>
        /// Separate ContentManager for level scenes, so LoadLevel can unload one map's assets
        /// without touching the shared content held by Content.
        /// </summary>
        ContentManager MapContent;

        #region Input

        KeyboardState KeyboardState;

        /// <summary>
        /// Previous tick's keyboard state; KeyPressed compares it with KeyboardState to detect new
        /// presses.
        /// </summary>
        KeyboardState LastState = Keyboard.GetState();

        GamePadState LastGamePad = GamePad.GetState(PrimaryPlayer);

        GamePadState GamePadState = GamePad.GetState(PrimaryPlayer);

        /// <summary>
        /// Controller that steers "You", receives rumble and decides mouse visibility.
        /// </summary>
        public static PlayerIndex PrimaryPlayer = PlayerIndex.One;

        #endregion Input

        #region Camera

        private bool firstMouseSample = true;

        /// <summary>
        /// Fixed camera pose. Update rebuilds it every tick and raises its Y by LevelStarting
        /// during the intro.
        /// </summary>
        private Vector3 viewPosition = new Vector3(15.59373f, 38.84528f, 20.25425f);

        private Vector3 viewRotation = new Vector3(-4.791172f, 0.8165073f, 0f);

        private Matrix view = Matrix.Identity;

        private Matrix projection = Matrix.Identity;

        #endregion Camera

        public StarterGame()
        {
            // Set first so GetGame and the static component helpers can reach this instance.
            Game = this;
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            #region Startup Options

            // Fixes a 1280×720 back buffer with 24-bit depth and stencil. Then it adds the gamer
            // services, audio and splash components before the scene system is created.
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferMultiSampling = true;
            // MonoGame asks for 32 samples, more than most GL drivers offer (Mesa's give 4), and
            // then no device is created; 4 is what the game can count on.
            graphics.PreparingDeviceSettings += (Sender, Args) => Args.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 4;
            Window.Title = "Marble Masters: The Pit 1.9";
            graphics.ApplyChanges();


            MapContent = new ContentManager(Content.ServiceProvider, "Content");

            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));

            Audio = new _AudioComponent(this);
            Components.Add(Audio);

            splashScreenGameComponent = new SplashScreenGameComponent(this);
            splashScreenGameComponent.ShowDuringDevelopment = AlwaysShowSplashScreen;
            Components.Add(splashScreenGameComponent);

            #endregion Startup Options

            // SunBurn scene setup: forward rendering with physics collision, and the highest
            // detail preferences.
            sunBurnCoreSystem = new SunBurnCoreSystem(Services, Content);
            sceneState = new SceneState();
            sceneInterface = new SceneInterface();
            sceneInterface.CreateDefaultManagers(RenderingSystemType.Forward, CollisionSystemType.Physics, true);

            SystemPreferences Preferences = new SystemPreferences();
            Preferences.EffectDetail = DetailPreference.FullOrHigh;
            Preferences.MaxAnisotropy = 4;
            Preferences.PostProcessingDetail = DetailPreference.FullOrHigh;
            Preferences.ShadowDetail = DetailPreference.FullOrHigh;
            Preferences.ShadowQuality = 1f;
            Preferences.TextureSampling = SamplingPreference.Anisotropic;
            sceneInterface.ApplyPreferences(Preferences);

            // Saved progress (HighestLevel, CompletionRetries) is read here, before any level
            // loads.
            Settings.LoadSettings();
        }

        /// <summary>
        /// Picks a track from the level's tens digit, cycling GamePlay0 to GamePlay4: level 23
        /// gives 23/10=2, then 2%5=2, so GamePlay2. Levels 1, 50 and 51 are overridden; level 50
        /// alone would give GamePlay0. The method returns early when that track is already playing,
        /// so reloading a level doesn't restart its music.
        /// </summary>
        public void PlayLevelMusic(int LevelNumber)
        {
            string SongName = "GamePlay" + ((LevelNumber / 10) % 5);
            if (LevelNumber == 1)
            {
                SongName = "GamePlayFirst";
            }
            if (LevelNumber == 50)
            {
                SongName = "GamePlay4";
            }
            if (LevelNumber == 51)
            {
                SongName = "EndGameMusic";
            }

            if (Audio.CurrentSong == SongName)
            {
                return;
            }

            Audio.PlayMusic(SongName);
        }

        protected override void Initialize()
        {
            // Frame buffers match the viewport size and are handed to the resource manager, which
            // then owns them.
            frameBuffers = new FrameBuffers(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, DetailPreference.FullOrHigh, DetailPreference.Medium);
            sceneInterface.ResourceManager.AssignOwnership(frameBuffers);

            SoundEffect.DistanceScale = 20f;

            XULBase = new XULBase(this, Content);
            Components.Add(XULBase);

            #region XUL Binding

            // Binds each HUD string under a name in XULBase.Variable; Update rewrites the String
            // of these same objects each tick.
            XULBase.Variable.Add("Health", Health);
            XULBase.Variable.Add("Time", Time);
            XULBase.Variable.Add("Retries", Retries);
            XULBase.Variable.Add("Level", XULLevel);

            XULBase.Variable.Add("StartNote", StartNote);

            XULBase.Variable.Add("LevelNote", LevelNote);

            XULBase.Variable.Add("LoseReason", LoseReason);

            XULBase.Variable.Add("TrialPurchase", TrialPurchase);
            XULBase.Variable.Add("TrialCancel", TrialCancel);

            XULBase.Variable.Add("HighScore", HighScore);

            StartNote.String = "GO!";

            #endregion XUL Binding

            base.Initialize();

            // Shadow tuning applies only when the scene's shadow manager is the forward
            // ShadowMapManager. It disables half-float shadow textures and sets its three LOD
            // range hints.
            ShadowMapManager ShadowMap = sceneInterface.ShadowMapManager as ShadowMapManager;
            if (ShadowMap != null)
            {
                ShadowMap.PreferHalfFloatTextureFormat = false;
                ShadowMap.ShadowLODRangeHints[0] = 0.4f;
                ShadowMap.ShadowLODRangeHints[1] = 0.8f;
                ShadowMap.ShadowLODRangeHints[2] = 1.8f;
            }
            // Play starts on the logo screen; no level exists until something calls LoadLevel.
            ActiveScreen = new LogoScreen();
        }

        #region Load/Unload Content
        protected override void LoadContent()
        {
            // The six Orb meshes are loaded once into Content. ContentManager caches assets by
            // name, so later Content.Load calls for these names in the shatter code return the
            // same instances.
            contentRepository = Content.Load<ContentRepository>("Content");

            for (int i = 1; i <= 6; i++)
            {
                Content.Load<Model>("Meshes\\Orb" + i);
            }

            environment = Content.Load<SceneEnvironment>("Environment/Environment");
        }

        /// <summary>
        /// Zeroes the retry count and loads the single-player map; LoadLevel may raise and save
        /// HighestLevel.
        /// </summary>
        public void RestartGame(int StartingLevel)
        {
            Tries = 0;
            LoadLevel(StartingLevel, false);
        }

        protected override void UnloadContent()
        {
            sceneInterface.Unload();
            sunBurnCoreSystem.Unload();
            environment = null;
        }
        #endregion Load/Unload Content


        /// <summary>
        /// Looks a scene object up by name through the object manager; callers treat a null result
        /// as absent.
        /// </summary>
        public SceneObject GetSceneObject(string Object)
        {
            SceneObject Found = null;
            sceneInterface.ObjectManager.Find(Object, true, out Found);
            return Found;
        }

        /// <summary>
        /// True once the object's position is below GroundPosition; for example, Y of -5.1 against
        /// the default -5.
        /// </summary>
        private bool HasFallen(SceneObject O)
        {
            return O.World.Translation.Y < GroundPosition;
        }
        /// <summary>
        /// A name that can't be found counts as dead, so removed or never-placed enemies satisfy
        /// the win check. Otherwise the result is the DamageComponent's IsDestroyed, and the
        /// component is added if it is missing.
        /// </summary>
        public bool IsDead(string Object, bool WriteReason)
        {
            SceneObject Enemy;
            if (!sceneInterface.ObjectManager.Find(Object, true, out Enemy))
            {
                return true;
            }
            DamageComponent Damage = GetDamageComponent(Enemy);
            return Damage.IsDestroyed;
        }

        /// <summary>
        /// Removes the named object if present and does nothing otherwise.
        /// </summary>
        public void DestroyObject(string Name)
        {
            SceneObject Found;
            if (!Game.sceneInterface.ObjectManager.Find(Name, true, out Found))
            {
                return;
            }
            Game.sceneInterface.ObjectManager.Remove(Found);

        }

        /// <summary>
        /// Clears the scene before trying, so a missing map leaves it empty and returns false with
        /// a console note. Unlike LoadLevel, it loads through Content rather than MapContent, and
        /// it neither binds collision handlers nor resets level state.
        /// </summary>
        public bool LoadForEditing(int LevelNumber)
        {
            sceneInterface.Clear();
            string SceneName = "Scenes/Map" + LevelNumber;
            try
            {

                Scene Map = Content.Load<Scene>(SceneName);
                sceneInterface.Submit(Map);
                SystemConsole.AddMessage(SceneName + " Loaded for editing", 12);
                CurrentLevel = LevelNumber;

                return true;
            }
            catch
            {
                SystemConsole.AddMessage(SceneName + " not found", 12);
                return false;
            }
        }

        private void Trigger(IMovableObject collider, IMovableObject trigger)
        {

        }

        /// <summary>
        /// Projects Source onto Target's direction as dot(S,T)/|T|² × T. For S=(2,3,0) and
        /// T=(0,2,0), the dot is 6 and |T|² is 4, giving (0,3,0). A zero Target gives 0/0, so every
        /// component is NaN.
        /// </summary>
        public Vector3 ProjectVector(Vector3 Source, Vector3 Target)
        {
            float DotPro = 0;
            Vector3.Dot(ref Source, ref Target, out DotPro);
            Vector3 Projected = (DotPro / (Target.LengthSquared())) * Target;
            return Projected;
        }

        /// <summary>
        /// Measures how hard two objects met along the contact normal. Each object's move direction
        /// is projected onto the surface normal and scaled by its move distance, and the result is
        /// the length of the difference. Moves of 3 and 1 in the same direction along the normal
        /// give 2; in opposite directions they give 4. Anything that isn't a SceneObject gives 0.
        /// </summary>
        private float GetCollisionIntensity(IMovableObject A, IMovableObject B, CollisionPoint worldcollisionpoint)
        {
            SceneObject ColliderObject = A as SceneObject;
            SceneObject CollideeObject = B as SceneObject;

            if (ColliderObject == null || CollideeObject == null)
            {
                return 0;
            }

            Vector3 VectorA = ProjectVector(ColliderObject.CollisionMove.Normal, worldcollisionpoint.SurfaceNormal) * ColliderObject.CollisionMove.Distance;
            Vector3 VectorB = ProjectVector(CollideeObject.CollisionMove.Normal, worldcollisionpoint.SurfaceNormal) * CollideeObject.CollisionMove.Distance;

            Vector3 VectorC = VectorA - VectorB;


            float Intensity = VectorC.Length();

            return Intensity;
        }

        /// <summary>
        /// Pushes a marble that touches an accelerator pad. The same pad is ignored while TimeOut
        /// is above zero, so resting on it doesn't re-trigger it, while a different pad triggers at
        /// once.
        /// </summary>
        private void OnAccelerator(IMovableObject collider, IMovableObject collidee, CollisionPoint worldcollisionpoint, ref bool collisionhandled)
        {
            SceneObject ColliderObject = collider as SceneObject;
            SceneObject CollideeObject = collidee as SceneObject;
            if (ColliderObject == null || CollideeObject == null)
            {
                return;
            }


            AccelerationComponent Acceleration = GetAccelerationComponent(ColliderObject);

            if (Acceleration.TimeOut > 0)
            {
                if (Acceleration.LastAccelerator == CollideeObject)
                {
                    return;
                }
            }
            Acceleration.LastAccelerator = CollideeObject;
            AudioComponent Audio = GetAudioComponent(ColliderObject);
            Game.Audio.PlayCue("Accelerate", Audio.Emitter);


            // Force points against the pad's Forward vector and scales with the marble's mass, so
            // heavy and light marbles get the same acceleration.
            Acceleration.Force = -ColliderObject.Mass * CollideeObject.World.Forward * 35.1f;
            Acceleration.ActiveTime = 15;
            Acceleration.TimeOut = 30;
        }

        /// <summary>
        /// Plays a knock sound for marble impacts. Impacts below 2, or NaN (see ProjectVector), are
        /// silent. Non-player impacts need 8 and are then halved, so a non-player hit of 10 plays
        /// at 5. Hidden objects make no sound.
        /// </summary>
        private void CollisionReactHitSoundDelegate(IMovableObject collider, IMovableObject collidee, CollisionPoint worldcollisionpoint, ref bool collisionhandled)
        {


            SceneObject ColliderObject = collider as SceneObject;
            SceneObject CollideeObject = collidee as SceneObject;
            if (ColliderObject == null || CollideeObject == null)
            {
                return;
            }

            float Intensity = GetCollisionIntensity(collider, collidee, worldcollisionpoint);
            if (Intensity < 2f || float.IsNaN(Intensity))
            {
                return;
            }

            bool IsPlayer = (ColliderObject.Name == "You" || CollideeObject.Name == "You" || ColliderObject.Name.Contains("P0") || ColliderObject.Name.Contains("P1") || ColliderObject.Name.Contains("P2") || ColliderObject.Name.Contains("P3"));
            if (!IsPlayer && Intensity < 8f)
            {
                return;
            }
            if (ColliderObject.Visibility == ObjectVisibility.None)
            {
                return;
            }
            if (CollideeObject.Visibility == ObjectVisibility.None)
            {
                return;
            }
            if (!IsPlayer)
            {
                Intensity *= 0.5f;
            }
            AudioComponent Audio = ColliderObject.Components.GetComponent<AudioComponent>(false);

            if (Audio == null)
            {
                Audio = new AudioComponent();
                ColliderObject.Components.Add(Audio);
            }

            Game.Audio.PlayCue("Knock", Audio.Emitter, "Intensity", Intensity);


            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode && !IgnorePurchaseScreen && ActiveScreen.GetType() == typeof(GamePlayScreen) && BugWithTrial)
            {
                ActiveScreen = new PurchaseScreen();
            }
        }

        /// <summary>
        /// Damage handler bound to Spike objects. Contact with a Map object is ignored. For a
        /// marble collidee, health drops by I²·0.35+0.25, so intensity 4 costs 16·0.35+0.25 = 5.85,
        /// and even a touch costs 0.25.
        /// </summary>
        private void CollisionReactDelegate(IMovableObject collider, IMovableObject collidee, CollisionPoint worldcollisionpoint, ref bool collisionhandled)
        {
            if (collidee.Name.Contains("Map"))
            {
                return;
            }

            SceneObject ColliderObject = collider as SceneObject;
            SceneObject CollideeObject = collidee as SceneObject;

            if (ColliderObject == null || CollideeObject == null)
            {
                return;
            }

            if (collidee.Name.Contains("You") || collidee.Name.Contains("Enemy") || collidee.Name.Contains("P0") || collidee.Name.Contains("P1") || collidee.Name.Contains("P2") || collidee.Name.Contains("P3"))
            {
                bool Is1Player = collidee.Name.Contains("You") || ColliderObject.Name.Contains("P0") || ColliderObject.Name.Contains("P1") || ColliderObject.Name.Contains("P2") || ColliderObject.Name.Contains("P3");
                float Intensity = GetCollisionIntensity(collider, collidee, worldcollisionpoint);
                DamageComponent Damage = GetDamageComponent(CollideeObject);


                Damage.Health -= Intensity * Intensity * 0.35f + 0.25f;

                // Bing plays only above intensity 2, so grazing contacts that still cost health
                // stay quiet.
                if (Intensity > 2)
                {
                    AudioComponent Audio = GetAudioComponent(ColliderObject);
                    Game.Audio.PlayCue("Bing", Audio.Emitter, "Intensity", Intensity);
                }

                if (Damage.Health <= 0)
                {
                    AudioComponent Audio = GetAudioComponent(ColliderObject);
                    Game.Audio.PlayCue("MarbleShatter", Audio.Emitter);

                    string MeshName = "";

                    // Maps each marble name to the Orb mesh used for its shards; unknown names
                    // fall back to Orb2.
                    switch (CollideeObject.Name)
                    {
                        case "You":
                        case "P0":
                            MeshName = "Meshes\\Orb1";
                            break;
                        case "Enemy0":
                            MeshName = "Meshes\\Orb2";
                            break;
                        case "Enemy1":
                        case "P1":
                            MeshName = "Meshes\\Orb3";
                            break;
                        case "Enemy2":
                        case "P3":
                            MeshName = "Meshes\\Orb4";
                            break;
                        case "Enemy3":
                            MeshName = "Meshes\\Orb5";
                            break;
                        case "Enemy4":
                        case "P2":
                            MeshName = "Meshes\\Orb6";
                            break;
                        default:
                            MeshName = "Meshes\\Orb2";
                            break;
                    }

                    Model Balloon = Content.Load<Model>(MeshName);

                    ModelMesh BalloonMesh = Balloon.Meshes[0];
                    SceneObject NewBalloon = new SceneObject(BalloonMesh, "B");

                    NewBalloon.AffectedByGravity = true;
                    NewBalloon.HullType = HullType.Sphere;
                    NewBalloon.Mass = 0.02f;
                    NewBalloon.Visibility = ObjectVisibility.RenderAllShadowed;
                    NewBalloon.UpdateType = UpdateType.Dynamic;
                    NewBalloon.CollisionType = CollisionType.Dynamic;
                    NewBalloon.StaticLightingType = StaticLightingType.None;

                    // Seven shards at 0.1 scale are scattered around the broken marble. Each axis
                    // offset is (NextDouble-0.5)×5, so it stays within ±2.5 units.
                    Random Rand = new Random();
                    for (int i = 0; i < 7; i++)
                    {
                        SceneObject Shrapnel = new SceneObject();
                        Shrapnel.AffectedByGravity = true;
                        Shrapnel.HullType = HullType.ConvexHull;
                        Shrapnel.Mass = 0.02f;
                        Shrapnel.Visibility = ObjectVisibility.RenderAllShadowed;
                        Shrapnel.UpdateType = UpdateType.Dynamic;
                        Shrapnel.CollisionType = CollisionType.Dynamic;
                        Shrapnel.World = Matrix.CreateScale(0.1f) * Matrix.CreateTranslation(CollideeObject.World.Translation + new Vector3((float)Rand.NextDouble() - 0.5f, (float)Rand.NextDouble() - 0.5f, (float)Rand.NextDouble() - 0.5f) * 5);
                        Shrapnel.AddModelMesh(BalloonMesh, null);
                        sceneInterface.ObjectManager.Submit(Shrapnel);
                    }

                    // The player is hidden and taken out of collision and update rather than
                    // removed, so lookups of "You" in Update and CheckWinConditions still find it.
                    // Other marbles are removed outright.
                    if (CollideeObject.Name.Contains("You"))
                    {
                        CollideeObject.Visibility = ObjectVisibility.None;
                        CollideeObject.CollisionType = CollisionType.None;
                        CollideeObject.UpdateType = UpdateType.None;
                    }
                    else
                    {
                        sceneInterface.ObjectManager.Remove(CollideeObject);
                    }
                }

                // Rumble scales with intensity: 5 gives 0.5 on the left motor and 0.25 on the
                // right. Update switches it off once RumbleTimeout's 10 ticks have run down.
                if (Is1Player)
                {
                    float VibrateIntensity = Intensity * 0.1f;
                    GamePad.SetVibration(PrimaryPlayer, VibrateIntensity, VibrateIntensity * 0.5f);
                    RumbleTimeout = 10;
                }

            }
        }

        /// <summary>
        /// Attaches collision callbacks by name substring to every SceneObject in the scene, so it
        /// only affects objects that have already been submitted. An object whose name matches
        /// several rules gets each matching handler.
        /// </summary>
        public void BindCollisionHandlers()
        {
            List<SceneEntity> Objects = new List<SceneEntity>();
            sceneInterface.ObjectManager.Find(Objects, (ObjectFilter)65535);//0xFFFF
            foreach (SceneEntity A in Objects)
            {
                SceneObject Object = A as SceneObject;
                if (Object != null)
                {

                    if (Object.Name.Contains("Spike"))
                    {
                        CollisionReactDelegate deleg = new CollisionReactDelegate(CollisionReactDelegate);
                        Object.CollisionReactEvent += deleg;
                    }
                    if (Object.Name.Contains("Enemy") || Object.Name.Contains("You") || Object.Name.Contains("P0") || Object.Name.Contains("P1") || Object.Name.Contains("P2") || Object.Name.Contains("P3"))
                    {
                        CollisionReactDelegate deleg = new CollisionReactDelegate(CollisionReactHitSoundDelegate);

                        Object.CollisionReactEvent += deleg;
                    }

                    if (Object.Name.Contains("Arrow") || Object.Name.Contains("Acceler"))
                    {
                        CollisionReactDelegate deleg = new CollisionReactDelegate(OnAccelerator);
                        Object.CollisionReactEvent += deleg;
                    }
                }
            }
        }

        /// <summary>
        /// Upper bound for Tries; restarts and skips stop counting there.
        /// </summary>
        public static int MaxTries = 10000;

        /// <summary>
        /// Replaces the current scene with Scenes/MapN, or Scenes/VSN for multiplayer, and resets
        /// the per-level state. HighestLevel is raised and saved before the number is clamped to at
        /// least 1. On any exception, the text goes to LastException, the end-game scene is shown
        /// instead, and the method returns false.
        /// </summary>
        public bool LoadLevel(int LevelNumber, bool Multiplayer)
        {

            IsMultiplayer = Multiplayer;
            if (Settings.HighestLevel < LevelNumber)
            {
                Settings.HighestLevel = LevelNumber;
                Settings.SaveSettings();
            }

            FreezeTimer = false;
            if (LevelNumber < 1)
            {
                LevelNumber = 1;
            }
            Paused = false;
            // The scene is cleared before MapContent is unloaded and replaced, so no object still
            // refers to the previous map's assets.
            sceneInterface.Clear();
            MapContent.Unload();
            MapContent.Dispose();
            MapContent = new ContentManager(Content.ServiceProvider, "Content");
            IgnorePurchaseScreen = false;
            TimeRemaining = 2400;
            LoseReason.String = "";
            LevelNote.String = "";
            GroundPosition = -5f;

            BugWithTrial = false;
            Frame = 0;

            string SceneName = "Scenes/Map" + LevelNumber;
            if (Multiplayer)
            {
                SceneName = "Scenes/VS" + LevelNumber;
            }
            try
            {

                Scene Map = MapContent.Load<Scene>(SceneName);
                sceneInterface.Submit(Map);

                // A light named NewLight is taken out of each loaded map when present.
                BaseLight NewLight = sceneInterface.LightManager.Find<BaseLight>("NewLight", false);
                if (NewLight != null)
                {
                    sceneInterface.LightManager.Remove(NewLight);
                }


                GC.Collect();
                CurrentLevel = LevelNumber;

                // Handlers are bound only after Submit, because BindCollisionHandlers scans the
                // objects now in the scene.
                BindCollisionHandlers();

                // Restarting the intro countdown locks control and lowers the camera over the next
                // 90 ticks.
                LevelStarting = LevelStartingDelay;
                GC.Collect();
                // One scene update places the new objects before the next draw; it is skipped
                // until the first Update has stored a GameTime.
                if (gameTime != null)
                {
                    sceneInterface.Update(gameTime);
                }

                return true;
            }
            catch (Exception Exception)
            {
                LastException = Exception.ToString();
                OnEndGame();
                return false;
            }

        }

        static public void RespawnSound()
        {
            GetGame().Audio.PlayCue("StartLevel");
        }

        /// <summary>
        /// Requires the player to exist, then gives each present enemy an AIComponent;
        /// GetAIComponent sets the power only when it first adds one.
        /// </summary>
        public void UpdateAI()
        {
            SceneObject Player = GetSceneObject("You");

            if (Player == null)
            {
                return;
            }

            for (int i = 0; i < MaxBalls; i++)
            {
                SceneObject o = GetSceneObject("Enemy" + i);
                if (o != null)
                {
                    GetAIComponent(o);
                }
            }
        }
        public void CheckWinConditions()
        {
            bool AllDead = true;
            // Enemies are looked up as Enemy0 to Enemy10 (MaxBalls is 11). Because IsDead is true
            // for missing names, gaps in the numbering are allowed. The loop stops at the first
            // living enemy.
            for (int i = 0; i < MaxBalls; i++)
            {
                if (!IsDead("Enemy" + i, false))
                {
                    AllDead = false;
                    break;
                }
            }
            // With the editor attached, the win and lose transitions are skipped.
            if (sceneInterface.Editor.EditorAttached)
            {
                return;
            }
            if (AllDead)
            {
                // Prevents WaitForWinScreen from being recreated every tick once all enemies are
                // gone.
                if (ActiveScreen.GetType() != typeof(WaitForWinScreen))
                {
                    NextScreen(new WaitForWinScreen());
                }
            }
            SceneObject Player = GetSceneObject("You");
            if (Player != null)
            {
                if (IsDead("You", true))
                {
                    OnDie();
                }
            }
        }

        /// <summary>
        /// Loads the end-game scene into the current scene and shows the finish screen; LoadLevel
        /// falls back to this when a map fails to load.
        /// </summary>
        void OnEndGame()
        {
            Scene Map = MapContent.Load<Scene>("Scenes\\EndGame");
            sceneInterface.Submit(Map);
            NextScreen(new FinishGameScreen());
        }
        void OnWinLevel()
        {
        }
        void OnDie()
        {

            NextScreen(new LoseScreen(45));
        }
        /// <summary>
        /// The lambda is passed to FadeOut as its callback. It raises the retry count up to
        /// MaxTries, sets the play screen, plays the start cue and reloads CurrentLevel.
        /// </summary>
        public void OnRestartLevel()
        {
            FadeOut(() =>
                        {
                            if (Game.Tries < MaxTries)
                            {
                                Game.Tries++;
                            }
                            ActiveScreen = new GamePlayScreen();
                            RespawnSound();
                            LoadLevel(CurrentLevel, false);
                        });

        }

        /// <summary>
        /// Counts the retry immediately rather than inside the fade callback. The callback queues
        /// PlayScreen.xml and reloads CurrentLevel.
        /// </summary>
        public void OnSkipLevel()
        {
            if (Game.Tries < MaxTries)
            {
                Game.Tries++;
            }

            FadeOut(() =>
            {
                
                QuePage = XULLanguage + "PlayScreen.xml";
                RespawnSound();
                LoadLevel(CurrentLevel, false);
            });


        }

        /// <summary>
        /// True only on the tick a key goes from up to down, so holding P toggles pause once. It
        /// relies on LastState being saved near the end of Update, after every KeyPressed check.
        /// </summary>
        private bool KeyPressed(Keys Key)
        {
            return LastState.IsKeyUp(Key) && KeyboardState.IsKeyDown(Key);
        }

        /// <summary>
        /// Scales every object whose name contains Map by Amount. With the scale on the left, it
        /// applies in the object's local space: each piece grows around its own origin and keeps
        /// its position, so Amount 2 doubles the size while the translation stays the same.
        /// </summary>
        public void ScaleArena(float Amount)
        {
            SceneObject o;

            List<SceneEntity> Objects = new List<SceneEntity>();
            sceneInterface.ObjectManager.Find(Objects, (ObjectFilter)65535);//0xFFFF
            foreach (SceneEntity A in Objects)
            {
                o = A as SceneObject;
                if (o != null)
                {
                    if (o.Name.Contains("Map"))
                    {
                        o.World = Matrix.CreateScale(Amount) * o.World;
                    }
                }
            }
        }

        /// <summary>
        /// Steers the named object with the given controller's left stick. Input is zeroed on every
        /// screen except the four play screens, and objects without a CollisionMove are skipped.
        /// </summary>
        public void ControlObject(int PlayerIndex, string ObjectName)
        {
            SceneObject Object;
            if (!sceneInterface.ObjectManager.Find(ObjectName, true, out Object))
            {
                return;
            }
            if (Object.CollisionMove == null)
            {
                return;
            }

            float Force = 0.35f;
            Vector2 Stick = GamePad.GetState((Microsoft.Xna.Framework.PlayerIndex)PlayerIndex).ThumbSticks.Left;

            if (ActiveScreen.GetType() != typeof(MultiplayerPlayScreen) && ActiveScreen.GetType() != typeof(GamePlayScreen) && ActiveScreen.GetType() != typeof(WaitForWinScreen) && ActiveScreen.GetType() != typeof(FinishGameScreen))
            {
                Stick = Vector2.Zero;
            }

            // Below 0.05 the stick counts as centred. Above it, the stick is boosted by 5% and
            // capped at length 1, so 0.96 becomes 1.008 and is normalised to 1, reaching full
            // force a little before full tilt.
            if (Stick.Length() > 0.05f)
            {
                Stick *= 1.05f;
                if (Stick.LengthSquared() > 1f)
                {
                    Stick.Normalize();
                }
                // Force peaks at 0.35, with stick Y driving world X and stick X driving world Z.
                // It is applied 1.9 units above the centre, so it also spins the marble.
                Object.CollisionMove.ApplyWorldForce(Object.World.Translation + new Vector3(0f, 1.9f, 0f), new Vector3(Stick.Y, 0f, Stick.X) * Force);
            }
        }

        /// <summary>
        /// Returns the entity's AIComponent, creating one on first use with a power based on
        /// Game.CurrentLevel: 0.1 plus 0.01 per level, so level 20 gives 0.3. The listed levels
        /// override this, with levels 1, 12 and 29 to 31 getting 0. An existing component keeps the
        /// power it was given.
        /// </summary>
        private static AIComponent GetAIComponent(ISceneEntity Entity)
        {
            AIComponent AI = Entity.Components.GetComponent<AIComponent>(false);
            if (AI != null)
            {
                return AI;
            }
            AI = new AIComponent();
            Entity.Components.Add(AI);

            #region AI Power
            float Power = 0.1f;
            Power += 0.01f * Game.CurrentLevel;

            switch (Game.CurrentLevel)
            {
                case 1:
                    Power = 0.0f;
                    break;
                case 8:
                    Power = 0.25f;
                    break;
                case 26:
                    Power = 0.20f;
                    break;
                case 12:
                    Power = 0.0f;
                    break;
                case 14:
                    Power = 0.16f;
                    break;
                case 19:
                    Power = 0.30f;
                    break;
                case 29:
                case 30:
                case 31:
                    Power = 0.0f;
                    break;
            }

            AI.AIPower = Power;
            #endregion

            return AI;
        }

        /// <summary>
        /// Like the audio and damage getters below, it adds the component when missing, so callers
        /// never get null and the first call attaches it.
        /// </summary>
        private static AccelerationComponent GetAccelerationComponent(ISceneEntity Entity)
        {
            AccelerationComponent Acceleration = Entity.Components.GetComponent<AccelerationComponent>(false);
            if (Acceleration != null)
            {
                return Acceleration;
            }
            Acceleration = new AccelerationComponent();
            Entity.Components.Add(Acceleration);
            return Acceleration;
        }

        private static AudioComponent GetAudioComponent(ISceneEntity Entity)
        {
            AudioComponent Audio = Entity.Components.GetComponent<AudioComponent>(false);
            if (Audio != null)
            {
                return Audio;
            }
            Audio = new AudioComponent();
            Entity.Components.Add(Audio);
            return Audio;
        }

        private static DamageComponent GetDamageComponent(ISceneEntity Entity)
        {
            DamageComponent Damage = Entity.Components.GetComponent<DamageComponent>(false);
            if (Damage != null)
            {
                return Damage;
            }
            Damage = new DamageComponent();
            Entity.Components.Add(Damage);
            return Damage;
        }

        /// <summary>
        /// Runs one tick in a fixed order: HUD strings, listener and camera, the clock and AI,
        /// player steering, the active screen, debug keys, the intro counter, then the scene.
        /// Gameplay systems stop whenever Paused or HasNoControl is true, while the editor keeps
        /// updating.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            HighScore.String = "Skill: Level " + Settings.HighestLevel;

            // Beating the last level puts HighestLevel above LastLevelOfGame, for example 51. The
            // title then reflects CompletionRetries, with special wording for 0 and 1.
            if (Settings.HighestLevel > LastLevelOfGame)
            {
                HighScore.String = "Skill: Marble Master (" + Settings.CompletionRetries + " Retries)";
                if (Settings.CompletionRetries == 1)
                {
                    HighScore.String = "Skill: Super Marble Master(1 Retry)";
                }
                if (Settings.CompletionRetries == 0)
                {
                    HighScore.String = "Skill: Perfect Marble Master";
                }
            }

            SceneObject Player = GetSceneObject("You");
            if (Player != null)
            {
                if (!sceneInterface.Editor.EditorAttached)
                {
                    DamageComponent Damage = GetDamageComponent(Player);
                    // Health text is floored at 0 and rounded to whole numbers. The bar width is
                    // health/100 of its parent's width, so 60 in a 300-wide parent gives 180.
                    Health.String = Math.Max(0f, Damage.Health).ToString("0.") + "%";

                    XULWidget Bar = XULBase.GetWidget("HealthBar");
                    if (Bar != null)
                    {
                        Bar.Size.X = (Damage.Health / FullHealth) * Bar.Parent.Size.X;
                    }
                }
            }

            UpdateFade(gameTime);
            // The clock drops once per play tick, and 2400 ticks shows as 40.0.
            Time.String = (TimeRemaining / 60.0f).ToString("0.0");

            if (!Game.IsPracticing)
            {
                Retries.String = Tries.ToString();
            }
            else
            {
                Retries.String = Tries.ToString() + " (Practice)";
            }
            XULLevel.String = CurrentLevel.ToString();

            

            // The intro shows the level number, then GO! for the first 60 ticks of play, then
            // nothing; Paused overrides all three.
            if (LevelStarting > 0)
            {
                StartNote.String = "Level " + CurrentLevel;
                if (CurrentLevel == LastLevelOfGame)
                {
                    StartNote.String = "Final Level!";
                }
            }
            else if (Frame > 60)
            {
                StartNote.String = "";

            }
            else
            {
                StartNote.String = "GO!";
            }

            if (Paused)
            {
                StartNote.String = "Paused";
            }
            this.gameTime = gameTime;
            GamePadState = GamePad.GetState(PrimaryPlayer);
            // The listener sits at the camera, whose placement is the inverse of the view matrix.
            Matrix Camera = Matrix.Invert(view);
            Audio.Listener.Up = Camera.Up;
            Audio.Listener.Forward = Camera.Forward;
            // The listener sits 10 units ahead of the camera along its forward direction.
            Audio.Listener.Position = Camera.Translation + Camera.Forward * 10;

            if (RumbleTimeout > 0)
            {
                RumbleTimeout--;
            }
            // Vibration is cleared on every tick the counter is at 0, not only on the tick it
            // expires.
            if (RumbleTimeout == 0)
            {
                GamePad.SetVibration(PrimaryPlayer, 0f, 0f);
            }

            KeyboardState = Keyboard.GetState(PlayerIndex.One);
            // Camera Y is raised by LevelStarting, at most 90, and the view gets a further 0.8 per
            // remaining tick, so the camera drops into place as the intro counts down.
            viewPosition = new Vector3(15.59373f, 38.84528f + LevelStarting, 20.25425f);
            viewRotation = new Vector3(-4.791172f, 0.8165073f, 0f);

            if (!sceneInterface.Editor.EditorAttached)
            {
                // Escape quits only when no editor is attached.
                if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                {
                    this.Exit();
                }

                view = ProcessCameraInput(gameTime);
                if (LevelStarting > 0)
                {
                    view.Translation += new Vector3(0, LevelStarting * 0.8f, 0);
                }
            }

            bool CanUpdateTimer = ActiveScreen.GetType() == typeof(GamePlayScreen) || ActiveScreen.GetType() == typeof(WaitForWinScreen);

            // AI, the Frame counter and the clock advance only during unlocked, unpaused play. The
            // clock runs only on levels above 1 and on the two play screens. Between 299 and 1, a
            // CountDown cue plays on multiples of 60 (240, 180, 120, 60), and reaching 0 shows the
            // Time Up lose screen.
            if (!Paused && !HasNoControl() && LevelStarting == 0 && !FreezeTimer)
            {
                UpdateAI();
                Frame++;
                if (TimeRemaining > 0)
                {
                    if (CanUpdateTimer)
                    {
                        if (CurrentLevel > 1)
                        {
                            TimeRemaining--;
                            if (TimeRemaining > 0 && TimeRemaining < 300 && TimeRemaining % 60 == 0)
                            {
                                Audio.PlayCue("CountDown");
                            }
                            if (TimeRemaining == 0 && !sceneInterface.Editor.EditorAttached)
                            {
                                LoseReason.String = "Time Up!";
                                ActiveScreen = new LoseScreen(0);
                                Audio.PlayCue("Buzzer");
                            }
                        }
                    }
                }

            }

            // Steering continues during fades and the guide overlay, which HasNoControl would
            // block; only pausing and the intro stop it.
            if (!Paused && LevelStarting == 0)
            {
                ControlObject((int)PrimaryPlayer, "You");
            }

            ActiveScreen.UpdateControls();
            ActiveScreen.Update(HasNoControl());

            {
                // && binds tighter than ||, so P works only without an attached editor, while
                // tilde toggles pause even with one.
                if (KeyPressed(Keys.P) && !sceneInterface.Editor.EditorAttached || KeyPressed(Keys.OemTilde))
                {
                    Paused = !Paused;
                    SystemConsole.AddMessage("Paused: " + Paused, 5);
                }
            }
            if (KeyPressed(Keys.F5))
            {
                LoadLevel(CurrentLevel, false);
            }

            // Level-stepping keys load multiplayer maps when the session is multiplayer and leave
            // the game paused; stepping forward also resets the screen to GamePlayScreen.
            if (KeyPressed(Keys.Add) || KeyPressed(Keys.OemCloseBrackets))
            {
                LoadLevel(CurrentLevel + 1, IsMultiplayer);
                ActiveScreen = new GamePlayScreen();
                Paused = true;
            }

            if (KeyPressed(Keys.Subtract) || KeyPressed(Keys.OemOpenBrackets))
            {
                LoadLevel(CurrentLevel - 1, IsMultiplayer);
                Paused = true;
            }

            if (LevelStarting > 0)
            {
                LevelStarting--;
            }

            // Projection is rebuilt every tick to track the viewport's aspect ratio, with the far
            // plane at the environment's visible distance.
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(70), GraphicsDevice.Viewport.AspectRatio, 0.1f, environment.VisibleDistance);
            // Saved after every KeyPressed check, so the next tick compares against this one.
            LastState = KeyboardState;
            LastGamePad = GamePadState;


            // While gameplay is frozen only the editor updates, so physics stops but editing still
            // works.
            if (!Paused && !HasNoControl() && LevelStarting == 0)
            {
                sceneInterface.Update(gameTime);
            }
            else
            {
                sceneInterface.Editor.Update(gameTime);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// True during the intro countdown, during a fade, or while the system guide is shown.
        /// </summary>
        public bool HasNoControl()
        {
            return LevelStarting > 0 || IsFading || Microsoft.Xna.Framework.GamerServices.Guide.IsVisible;
        }

        protected override void Draw(GameTime gameTime)
        {
            // Until the splash screen finishes, only the components draw, so the scene isn't
            // rendered underneath it.
            if (!SplashScreenGameComponent.DisplayComplete)
            {
                base.Draw(gameTime);
                return;
            }

            // SceneState begins first and ends last, wrapping the scene interface's frame.
            sceneState.BeginFrameRendering(view, projection, gameTime, environment, frameBuffers, true);
            sceneInterface.BeginFrameRendering(sceneState);
            sceneInterface.RenderManager.Render();
            sceneInterface.EndFrameRendering();
            sceneState.EndFrameRendering();


            base.Draw(gameTime);
        }

        /// <summary>
        /// Only sets the mouse cursor, shown when the window is inactive or the pad is connected,
        /// and returns the fixed view from GetViewMatrix.
        /// </summary>
        public Matrix ProcessCameraInput(GameTime gameTime)
        {
            {

                if (!IsActive || GamePad.GetState(PrimaryPlayer).IsConnected)
                {
                    IsMouseVisible = true;
                }
                else
                {
                    IsMouseVisible = false;
                }

            }

            return GetViewMatrix();
        }

        /// <summary>
        /// Builds a look-at from viewPosition toward one unit along Vector3.Backward, rotated by
        /// the yaw, pitch and roll in viewRotation.
        /// </summary>
        private Matrix GetViewMatrix()
        {
            Matrix cameraRotation = Matrix.CreateFromYawPitchRoll(
                viewRotation.X, viewRotation.Y, viewRotation.Z);

            Vector3 transformedReference = viewPosition + Vector3.Transform(Vector3.Backward, cameraRotation);

            return Matrix.CreateLookAt(viewPosition, transformedReference, Vector3.Up);
        }

        #region Program
        /// <summary>
        /// Entry point: the game is created in a using block, so it is disposed after Run returns.
        /// </summary>
        static class Program
        {
            [STAThread]
            static void Main(string[] args)
            {
                using (StarterGame game = new StarterGame())
                {
                    game.Run();
                }
            }
        }
        #endregion Program
    }
}
