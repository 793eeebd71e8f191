/*
 * Runs the game loop. Initialize loads fonts, the tint effect, sound and settings, and adds the
 * highscore and gamer-services components. While word definitions load, a worker thread draws a
 * loading animation. Each Update advances the background, players, sound, error popups and
 * networking, steps a GameState machine that rebuilds the scene and menus MovieClip trees, then
 * processes fades and updates both trees. Draw renders the background, then the scene and menus
 * through DrawFades, which slides fading clips through an off-screen render target. A static
 * Instance and static fields expose shared content, settings and random numbers to other classes.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;


namespace Puzzwords
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
		public static int VERSION = 1;
		#region instance
		/// <summary>
		/// The constructor assigns this, and the Instance getter creates a game only when none
		/// exists yet.
		/// </summary>
		private static Game1 instance;
		public GameState GameState;
		#endregion

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
		/// <summary>
		/// A 1280x720 off-screen target into which DrawFades renders a fading clip before drawing
		/// it to the screen.
		/// </summary>
		RenderTarget2D rtarg;
		/// <summary>
		/// When this is non-null, Update opens a message box with the text, and the box's callback
		/// sets it back to null.
		/// </summary>
		public string errorPopup;

		public MovieClip menus, scene;
		static Random random;
		public Microsoft.Xna.Framework.Graphics.Effect tintEffect;

		//Global fonts
		public static SpriteFont MenuFont, MenuBigFont;
		public static SpriteFont ArialFont, BigArialFont, Pericles;

		#region statistics
		public static PlayerStats PlayerStats;
		public static Cue music;
		public static Sounds bgSong;
		#endregion

		#region option settings
		public static OptionSettings Settings;
		/// <summary>
		/// These wrappers read and write the matching member of Settings, which Initialize creates.
		/// </summary>
		public static MusicSetting musicSetting {
			get { return Settings.musicSetting; }
			set { Settings.musicSetting = value; }
		}
		public static bool sfxEnabled {
			get { return Settings.sfxEnabled; }
			set { Settings.sfxEnabled = value; }
		}
		public static bool vibrationEnabled {
			get { return Settings.vibrationEnabled; }
			set { Settings.vibrationEnabled = value; }
		}
		public static bool bigLetters {
			get { return Settings.bigLetters; }
			set { Settings.bigLetters = value; }
		}
		public static bool bgScroll {
			get { return Settings.bgScroll; }
			set { Settings.bgScroll = value; }
		}
		#endregion

		public static Players Players {
			get { return Puzzwords.Players.Instance; }
		}

		public static StorageDevice StorageDevice = null;
		
		Texture2D loading;
		Thread backgroundThread;
		EventWaitHandle backgroundThreadExit;
		/// <summary>
		/// Preserving contents keeps what was already drawn to the back buffer when DrawFades
		/// switches to rtarg and back within a frame.
		/// </summary>
		private void OnPreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e) {
			e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
		}

        static public Game1 Instance
        {
            get
            {
                if (instance == null) {
                    instance = new Game1();
                }
                return instance;
            }
        }
		public static Random Random
		{
			get { return random; }
		}
		public SpriteBatch SpriteBatch
		{
			get { return spriteBatch; }
		}
		/// <summary>
		/// Initialize points this at SignedOut, and AddSignOutEvent subscribes it to
		/// SignedInGamer.SignedOut.
		/// </summary>
		public static event EventHandler<SignedOutEventArgs> signedOutHandler;

        public Game1()
        {
			instance = this;
            Content.RootDirectory = "Content";
            graphics = new GraphicsDeviceManager(this);
			graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(OnPreparingDeviceSettings);
        }
		public void AddSignOutEvent() {
			SignedInGamer.SignedOut += signedOutHandler;
		}
		public void RemoveSignOutEvent() {
			SignedInGamer.SignedOut -= signedOutHandler;
		}
		/// <summary>
		/// Called from the worker thread. It draws the same rectangle of the loading texture at the
		/// same screen position and presents immediately. Any exception is swallowed so the loop
		/// keeps running.
		/// </summary>
		private void DrawLoadAnimation(Rectangle sourceRect) {
			GraphicsDevice device = GraphicsDevice;
			if (device == null || device.IsDisposed)
				return;
			try {
				device.Clear(Color.Black);
				SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				spriteBatch.Draw(loading, sourceRect, sourceRect, Color.White);
				spriteBatch.End();
				device.Present();
			} catch {
				device = null;
			}
		}

		private void BackgroundWorkerThread() {
			int frame = 0;
			// WaitOne returns true once backgroundThreadExit is set, ending the loop. Because of
			// the 500 ms sleep, each pass lasts roughly 0.53 s, and stopping can lag the signal by
			// up to that long. Passes cycle through widths of 739, 749 and 1280 pixels of the
			// loading image.
			while (!backgroundThreadExit.WaitOne(33, false)) {
				Thread.Sleep(500);
				switch(frame++ % 3) {
				case 0:
					DrawLoadAnimation(new Rectangle(0, 0, 739, 720));
					break;
				case 1:
					DrawLoadAnimation(new Rectangle(0, 0, 749, 720));
					break;
				case 2:
					DrawLoadAnimation(new Rectangle(0, 0, 1280, 720));
					break;
				}
			}
			
		}
        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
			// Default option settings, in place before any other code reads the static wrappers.
			Settings = new OptionSettings( MusicSetting.TYPE1, true, true, true, false );

			//load fonts
			MenuFont = Content.Load<SpriteFont>("fonts/MenuArial");
			MenuBigFont = Content.Load<SpriteFont>("fonts/MenuBigArial");
			Pericles = Content.Load<SpriteFont>("fonts/BigPericles");
			ArialFont = Content.Load<SpriteFont>("fonts/Arial");
			BigArialFont = Content.Load<SpriteFont>("fonts/BigArial");
			menus = new MovieClip();
			scene = new MovieClip();

			tintEffect = Content.Load<Effect>("fx/tint");

			Sound.Initialize();
			bgSong = Sounds.Music_Sheep;
			
			
			// Fixes a 1280x720 back buffer and a 30 updates-per-second step, which matches the
			// 1/30 s that ProcessFades adds per update.
			graphics.PreferredBackBufferWidth = 1280;
			graphics.PreferredBackBufferHeight = 720;
			graphics.ApplyChanges();
			TargetElapsedTime = TimeSpan.FromMilliseconds(1000 / 30.0);
            // Slot 0 of the session properties marks the session type. OnInviteAccepted reads that
            // slot to refuse joining highscore trading sessions.
            NetworkSessionProperties gameProps = new NetworkSessionProperties();
            gameProps[0] = (int)SessionType.HighscoreTrading;

			NetworkSessionProperties filterProps = new NetworkSessionProperties();
            filterProps[1] = (int)SessionType.HighscoreTrading;

			Highscores.HighscoreComponent hsComponent = new Highscores.HighscoreComponent(this, gameProps, filterProps, "Puzzwords");
			Components.Add(hsComponent);
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
            // base.Initialize initialises the added components and runs LoadContent, so
            // spriteBatch exists before the loading thread starts drawing.
            base.Initialize();
            random = new Random();

			signedOutHandler = SignedOut;
			AddSignOutEvent();
			
			loading = Content.Load<Texture2D>("graphics/loading");
			backgroundThread = new Thread( BackgroundWorkerThread );
			backgroundThreadExit = new ManualResetEvent (false );

			if( backgroundThread != null ) backgroundThread.Start();
			
			// Definitions load on this thread while the worker animates. The extra one-second
			// sleep keeps the loading screen up a little longer, and Join makes sure the worker
			// has stopped using the device before the main thread continues.
			WordList.Instance.SetDefinitions();
			Thread.Sleep(1000);

			if( backgroundThread != null ) { backgroundThreadExit.Set(); backgroundThread.Join(); };

			PlayerStats = new PlayerStats();
			rtarg = new RenderTarget2D(GraphicsDevice, 1280, 720, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
        }


		/// <summary>
		/// Each guard either sets errorPopup and returns, or returns silently. The guards cover
		/// trial mode, no players, an accepting gamer other than player 0, and a profile without
		/// online privileges. Only when all pass is the invited session joined.
		/// </summary>
		public static void OnInviteAccepted(Object sender, InviteAcceptedEventArgs args) {
			if (Guide.IsTrialMode) {
				Game1.Instance.errorPopup = "Online sessions not available in trial mode.";
				return;
			}
			if (Players == null || Players.Count <= 0)
				return;
			if (Players[0].gamer == null || (Players[0].gamer != null && Players[0].gamer != args.Gamer)) {
				Game1.Instance.errorPopup = "Please restart the game using controller " + args.Gamer.PlayerIndex + " to accept an invite on this profile.";
				return;
			}
			if (!args.Gamer.Privileges.AllowOnlineSessions) {
				Game1.Instance.errorPopup = "This profile is not allowed into online sessions.";
				return;
			}
			NetworkSession session = Networking.Instance.networkSession;
			// Only the local variable is cleared here; the Networking field is overwritten by the
			// join result below.
			if (session != null) {
				session.Dispose();
				session = null;
			}
			try {
				// If the join throws, the field is set to null and the method returns without
				// changing any menus.
				Networking.Instance.networkSession = NetworkSession.JoinInvited(1);
			} catch {
				Networking.Instance.networkSession = null;
			}
			if (Networking.Instance.networkSession == null)
				return;
			if (Networking.Instance.networkSession != null && Networking.Instance.networkSession.SessionProperties[0] == (int)Puzzwords.SessionType.HighscoreTrading) {
				Game1.Instance.errorPopup = "Other session is a highscore trading session.";
				Networking.Instance.networkSession.Dispose();
				Networking.Instance.networkSession = null;
				return;
			}
			// On success, the accepting gamer becomes the only player, the lobby replaces all
			// menus, networking moves to JoinedServer and the highscore component is switched off.
			Puzzwords.Players.Instance.Clear();
			Puzzwords.Players.Instance.AddPlayer(new Player(args.Gamer));
			Game1.Instance.menus.Clear();
			Game1.Instance.menus.addChild(new LobbyMenu());
			Networking.Instance.HookSessionEvents();
			Networking.Instance.state = State.JoinedServer;
			Trace.WriteLine("disable highscores");
			Highscores.HighscoreComponent.Global.Enabled = false;
		}

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

		protected override void EndRun()
		{
			// Puzzle's background thread is stopped before the base shutdown runs.
			Puzzle.StopBackgroundThread();
			base.EndRun();
		}
        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Acts only in the Begin or GameStarted states. Because of the return inside the loop,
        /// only the first enumerated player is compared. A match sends the state back to
        /// Initialize, which the next Update turns into a fresh intro.
        /// </summary>
        void SignedOut(object sender, SignedOutEventArgs e) {
			if (GameState == Puzzwords.GameState.Begin || GameState == Puzzwords.GameState.GameStarted) {
				foreach (var player in Players) {
					if (e.Gamer.PlayerIndex == player.input.playerIndex) {
						GameState = Puzzwords.GameState.Initialize;
					}
					return;
				}
			}
		}

		public void SignedIn(object sender, SignedInEventArgs e) {
		}
		public void SetPresence(GamerPresenceMode mode) {

			Console.WriteLine("presence: " + mode.ToString());
			// Presence is set only for player 0, and only when both the gamer and its presence
			// object exist. Score mode also publishes the all-time arcade score.
			if (Players != null && Players.Count > 0 && Players[0].gamer != null && Players[0].gamer.Presence != null) {
				Players[0].gamer.Presence.PresenceMode = mode;
				if (mode == GamerPresenceMode.Score) {
					try {
						Players[0].gamer.Presence.PresenceValue = PlayerStats.AllTime.arcade.score;
					} catch { } //errors with async with certain gamers
				}
			}
		}

        protected override void Update(GameTime gameTime)
        {
			Background.Instance.Update();
			Players.Update( gameTime.ElapsedGameTime );
			Sound.Update();

			if (errorPopup != null && !Guide.IsVisible) {
				// The box is shown on the first player's controller. The IsVisible check stops it
				// from being reopened while the guide is still on screen.
				Guide.BeginShowMessageBox( Puzzwords.Players.FirstPlayer.input.playerIndex, "Error", errorPopup, new string[]{"OK"}, 0, MessageBoxIcon.Error, delegate(IAsyncResult r){ errorPopup = null;}, null);
			}
			Highscores.HighscoreComponent.Global.UpdateStatusFade( gameTime.ElapsedGameTime );
			// Networking is updated only while connecting or in the lobby: the state is neither
			// Unconnected nor Playing, and a session exists that is not yet playing.
			if (Networking.Instance.state != State.Unconnected && Networking.Instance.state != State.Playing && Networking.Instance.networkSession != null && Networking.Instance.networkSession.SessionState != NetworkSessionState.Playing)
				Networking.Instance.Update(gameTime.ElapsedGameTime);



			switch (GameState) {
			// Each of these states does its work once and then moves to Begin, so the switch does
			// nothing on later updates until another state is set.
			case Puzzwords.GameState.Initialize:
				Highscores.HighscoreComponent.Global.Enabled = false;
				Microsoft.Xna.Framework.Net.NetworkSession.InviteAccepted -= OnInviteAccepted;
				menus.Clear();
				scene.Clear();

				scene.addChild(new Puzzwords.Intro());
				GameState = Puzzwords.GameState.Begin;
				Background.Instance.index = 1;
				break;

			case Puzzwords.GameState.GameEnded:
				SetPresence(GamerPresenceMode.TryingForRecord);
				menus.Clear();
				// Scene clips are flagged to fade out, and ProcessFades marks them deleted once
				// their fade ends.
				foreach (var mc in scene) { mc.fadeOut = true; }
				var menu = new MainMenu(Game1.Players[0].input.playerIndex);
				menu.fadeIn = true;
				menus.Add(menu);
				GameState = Puzzwords.GameState.Begin;
				Background.Instance.index = 1;
				break;

			case Puzzwords.GameState.GameStarted:
				break;
			case Puzzwords.GameState.Begin:
				break;
			case Puzzwords.GameState.Quit:
				Exit();
				break;
			}
			
			ProcessFades(scene);
			ProcessFades(menus);

			if (menus.Count > 0) {
				// The menus are held still for the first 0.75 s of the front menu's fade-in.
				if (!menus[0].fadeIn || menus[0].fadeTimer > TimeSpan.FromSeconds( 0.75 ) ) {
					menus.Update();
				}
			}
			scene.Update();
			// Removal runs after the updates, so clips flagged for deletion this frame, by
			// ProcessFades or by their own Update, are gone before Draw.
			menus.RemoveDeleted();
			scene.RemoveDeleted();

            base.Update(gameTime);
        }
		/// <summary>
		/// Adds a fixed 1/30 s per update to the fade timer, whatever the real elapsed time. The
		/// check runs before the increment: after 38 steps the timer reads 1.267 s, so the 39th
		/// call ends a fade-in or marks a fade-out for deletion. The timer is not reset here.
		/// </summary>
		private void ProcessFades(MovieClip list) {
			foreach (MovieClip clip in list) {
				if (clip.fadeOut || clip.fadeIn) {
					if (clip.fadeIn && clip.fadeTimer.TotalSeconds > 1.25)
						clip.fadeIn = false;
					if (clip.fadeOut && clip.fadeTimer.TotalSeconds > 1.25) {
						clip.delete = true;
						clip.fadeOut = false;
					}
					clip.fadeTimer += TimeSpan.FromSeconds(1.0 / 30);
				}
			}

		}
		/// <summary>
		/// Draws a fading clip into rtarg, then draws that target to the screen with a vertical
		/// slide and alpha change. Clips that are not fading are rendered directly.
		/// </summary>
		private void DrawFades(MovieClip list) {
			float ease, alpha;
			Vector2 offs;
			foreach (MovieClip clip in list) {
				if (clip.fadeOut || clip.fadeIn) {
					// The batch must be ended before the render target changes. It is restarted on
					// rtarg and then on the back buffer.
					spriteBatch.End();
					Instance.GraphicsDevice.SetRenderTarget(rtarg);
					Instance.GraphicsDevice.Clear(Color.Transparent);

					spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
					clip.Render(Vector2.Zero);
					clip.Render(Vector2.Zero);
					clip.Render(Vector2.Zero);
					spriteBatch.End();
					Instance.GraphicsDevice.SetRenderTarget(null);
					spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
					offs = Vector2.Zero;
					// Both values clamp at 1 after one second, so for the last 0.25 s of a 1.25 s
					// fade the clip rests at its final position and tint.
					alpha = MathHelper.Clamp((float)clip.fadeTimer.TotalSeconds, 0, 1);
					ease = MathHelper.Clamp((float)clip.fadeTimer.TotalSeconds, 0, 1);
					ease *= ease;
					// ease = t². At t = 0.5, ease is 0.25: a fading-out clip sits 180 pixels down,
					// and a fading-in clip sits at -540, sliding down to 0.
					offs = Vector2.Zero + new Vector2(0, 720) * ease;
					if (clip.fadeIn) {
						offs = new Vector2(0, -720) + new Vector2(0, 720) * ease;
						// A fade-in goes from half-transparent white to opaque; a fade-out goes
						// the other way.
						spriteBatch.Draw(rtarg, offs, Color.Lerp(new Color(1, 1, 1, 0.5f), Color.White, alpha));
					}
					else
						spriteBatch.Draw(rtarg, offs, Color.Lerp(Color.White, new Color(1, 1, 1, 0.5f), alpha));

				}
				else {
					clip.Render(Vector2.Zero);
				}
			}
		}

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Background, scene, menus and highscore status are drawn back to front in one batch,
            // which the clips' Render and DrawFades may end and begin again.
            GraphicsDevice.Clear(Color.CornflowerBlue);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            Background.Instance.Render();
			DrawFades(scene); DrawFades(menus);
			Highscores.HighscoreComponent.Global.RenderStatus();
			spriteBatch.End();
			
			
            base.Draw(gameTime);
        }
    }
}
