/*
 * Runs one player's falling-letter board: a grid of 9 visible columns, a falling three-block piece
 * with a preview piece, word detection in four reading directions, bombs, combo scoring, levels
 * and saving of player statistics. Update runs once per frame. It services menus and pause, shakes
 * the board, advances child clips through ProcessMovieClips, then either reads input in
 * GameProcess (state Normal) or steps the GameStates machine in StateProcess. A laid piece moves
 * through PieceLaid, WordsFound, Highlighting, Highlighted and BlocksRemoved, and once gravity
 * settles with no new words it goes through AddPieceDelay to a fresh piece. The blocks grid,
 * delBlocks and comboScore are the state these steps share, while a background thread, signalled
 * through the static lookupDef flag, fills in the definition of the latest word under a lock on
 * definition.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Highscores;
using System.Xml.Serialization;

namespace Puzzwords
{
    /// <summary>
    /// Base board that the versus, timed, arcade and race modes test for with "is" checks; most
    /// steps are virtual so those modes can replace them while keeping the state flow in
    /// StateProcess.
    /// </summary>
    public class Puzzle : MovieClip
    {
        /// <summary>
        /// Edge of one grid cell in pixels. Column px sits at x = px * 36 and row py at y = py *
        /// 36, so row 13 starts at 468 and the floor is at 504.
        /// </summary>
        public const int BLOCKSIZE = 36;
        /// <summary>
        /// Frames StateProcess waits in AddPieceDelay before spawning the next piece.
        /// </summary>
        protected const int ADD_PIECE_DELAY = 6;
        /// <summary>
        /// Longest run of letters FindWord reads from a start cell.
        /// </summary>
        protected const int MAXLENGTH = 5;
        /// <summary>
        /// Shortest accepted word; CheckForWord tries prefixes down to this length.
        /// </summary>
        protected const int MINLENGTH = 3;
        /// <summary>
        /// Visible columns 0..8 and rows 0..13. The grid store also keeps rows -2 and -1 above the
        /// board, so each column owns 16 slots.
        /// </summary>
        public const int MAX_PX = 9;
        public const int MAX_PY = 14;
        
        protected bool  savedStats;
        /// <summary>
        /// Interval between repeated input actions; GameProcess lowers it by one on every repeat
        /// while buttons stay held, and resets it when all are released.
        /// </summary>
        protected int repeatDelay = INIT_REPEATDELAY;
        /// <summary>
        /// Frames left before GameProcess reads buttons again.
        /// </summary>
        protected int currDelay;
        /// <summary>
        /// Frames left before the current piece takes its next fall step.
        /// </summary>
        protected int fallDelay;
        /// <summary>
        /// Frames of board shake left; Explode sets it to 20 or 40, and Update counts it down.
        /// </summary>
        protected int rumbleTimer;
        protected int addPieceDelay = ADD_PIECE_DELAY;
        protected int frame;
        public bool gamePaused;
        /// <summary>
        /// Pixels the piece drops per fall step (half a cell); doubled while DOWN is held.
        /// </summary>
        protected int FALLSPEED = 18;
        /// <summary>
        /// Points gathered by the current chain of words and explosions; PostComboCheck moves them
        /// into score.
        /// </summary>
        protected int comboScore;
        public int wordCount;
        protected int score;
        /// <summary>
        /// Grows by 0.25 per chained word pass in BlocksRemoved and is reset to 1 when the chain
        /// ends.
        /// </summary>
        protected float scoreMultiplier = 1f;
        protected int comboCount = 1;
        /// <summary>
        /// Pending bomb for the next spawn: empty for none, "1" after a four-letter word, "2" after
        /// a five-letter word. AddPiece consumes it.
        /// </summary>
        protected string SpawnBomb = "";
        
        /// <summary>
        /// Row that GameOvering greys next, walking from 13 up to -2.
        /// </summary>
        protected int gameOverTimer = 13;
        /// <summary>
        /// Static, so it is shared by every Puzzle in the process; SetLevel on one board changes
        /// the fall delay seen by all boards.
        /// </summary>
        protected static int INIT_FALLDELAY = 20;
        protected static int INIT_REPEATDELAY = 5;

        protected int currLevel = 1;
        /// <summary>
        /// Words needed in the current level before PostComboCheck levels up; compared with
        /// levelWords.
        /// </summary>
        protected int wordsNeeded = 10;

        protected Piece currPiece;
        protected Piece nextPiece;
        /// <summary>
        /// Grid store indexed by GetID; a null entry is an empty cell.
        /// </summary>
        public Block[] blocks;
        
        /// <summary>
        /// Static flag that CheckForWords raises when a new word is found; the background thread
        /// clears it and looks up lastWord.
        /// </summary>
        protected static bool lookupDef = false;
        
        public enum GameStates {
	        Normal, GetReady, GameOvering, GameOver, Explosion, WordsFound, Highlighting, Highlighted,
	        BlocksRemoved, Leveling, LevelReady, PieceLaid, AddPieceDelay
        }
        
        /// <summary>
        /// Current step of the play cycle; Update sends only Normal to GameProcess and every other
        /// value to StateProcess.
        /// </summary>
        protected Puzzle.GameStates gameState;
        /// <summary>
        /// Blocks marked for removal by found words or explosions; the same block can appear more
        /// than once, and RemoveBlocks empties the list.
        /// </summary>
        protected List<Block> delBlocks;
        private int highlightTimer = 0;
        protected Vector2 startPosition = new Vector2();
        
        /// <summary>
        /// Letters an ice block may carry; set from level 4 on by SetLevel.
        /// </summary>
        protected char[] iceLetters;
        /// <summary>
        /// Pieces left to spawn before the next ice block; only counts when iceInterval is above
        /// zero.
        /// </summary>
        protected int iceCounter = 0;
        protected int iceInterval = 0;
        /// <summary>
        /// Words counted toward the current level; SetLevel resets it to zero.
        /// </summary>
        protected int levelWords;
        
        /// <summary>
        /// Counts of words made by length: index 0 for three letters, 1 for four, 2 for five.
        /// </summary>
        public int[] wordsMade = new int[3];
        public string bestWord = "";
        /// <summary>
        /// Most recent word found; the background thread reads it for the definition lookup and
        /// DrawUI shows it.
        /// </summary>
        protected string lastWord = "";
        
        private string scoreText;
        
        public PlayerIndex player;
        protected Texture2D UI_bmp;
        protected Texture2D frame_bmp;
        protected Texture2D frame_bmp_ovl;

        protected SpriteFont font;
        /// <summary>
        /// Loads the font from content on first use and reuses it afterward.
        /// </summary>
        protected SpriteFont Font
        {
	        get {
		        if (font == null)
		        {
			        font = Game1.Instance.Content.Load<SpriteFont>("fonts/Pericles");
		        }
		        return font;
	        }
        }

        protected SpriteFont scoreFont;
        /// <summary>
        /// Same lazy load as Font, for the larger score font.
        /// </summary>
        protected SpriteFont ScoreFont {
	        get {
		        if (scoreFont == null)
		        {
			        scoreFont = Game1.Instance.Content.Load<SpriteFont>("fonts/BigPericles");
		        }
		        return scoreFont;
	        }
        }

        protected TextField recentWords;
        protected MovieClip menus;
        protected TextBox textBox;

        protected TextField definition;
        
        /// <summary>
        /// Static, so a single definition thread is tracked for the whole process;
        /// StopBackgroundThread and StartDefinitionThread replace it.
        /// </summary>
        public static Thread backgroundThread;
	    /// <summary>
	    /// Signalled to end BackgroundWorkerThread's wait loop.
	    /// </summary>
	    public static EventWaitHandle backgroundThreadExit;
	    protected PlayerStats playerStats;

    
        public Puzzle.GameStates GameState
        {
	        get { return gameState; }
	        set { gameState = value; }
        }

        public int Score
        {
	        get { return score; }
	        set { score = value; }
        }

        public Piece CurrPiece
        {
	        get { return currPiece; }
        }

        public Piece NextPiece
        {
	        get { return nextPiece; }
        }

        /// <summary>
        /// True when the player index is -1, meaning no controller is tied to this board; vibration
        /// and the Guide pause check skip such boards.
        /// </summary>
        public bool NoController
        {
	        get { return player == (PlayerIndex)(-1); }
        }

        /// <summary>
        /// Sets up the UI, the 144-slot grid and the level, then starts in GetReady with a ReadyGo
        /// clip. When that clip ends, ProcessMovieClips calls StartGame to drop the first piece.
        /// </summary>
        public Puzzle(Vector2 pos, PlayerIndex player)
	    {
		    if (Game1.musicSetting != MusicSetting.OFF)
		    {
			    Sound.PlayMusic(true);
		    }
		    
		    Game1.Instance.SetPresence((GamerPresenceMode)37);
		    
		    textBox = new TextBox(new Vector2(852, 604));
		    addChild(textBox);

		    menus = new MovieClip();
		    delBlocks = new List<Block>();
		    // 9 columns times 16 slots (rows -2 through 13).
		    blocks = new Block[144];
    
		    this.player = player;
            

		    Position = pos;
		    // Rest position the board snaps back to before each frame of shake in Update.
		    startPosition = Position;

		    UI_bmp = Game1.Instance.Content.Load<Texture2D>("graphics/ui_1players_marathon");
		    frame_bmp = Game1.Instance.Content.Load<Texture2D>("graphics/ui_puzzFrame_center");
		    frame_bmp_ovl = Game1.Instance.Content.Load<Texture2D>("graphics/ui_puzzFrame_center_ovl");

		    // The definition thread is not started for the three versus modes.
		    if (!(this is VersusBattle || this is VersusTimed || this is VersusRace))
		    {
			    StartDefinitionThread();
		    }
    	    
		    definition = new TextField(115, 265, 357, 325, FontAlignment.Left);
		    definition.lineSpace = 22;
		    definition.doContinued = true;
		    definition.shadow = true;
		    
		    recentWords = new TextField(850, 350, 225, 230, FontAlignment.Center);

		    SetLevel(1);

		    ReadyGo rgo = new ReadyGo();
		    rgo.x = 160;
		    rgo.y = 330;
		    addChild(rgo);

		    gameState = GameStates.GetReady;

		    if (!(this is VersusBattle || this is VersusTimed || this is VersusRace))
		    {
			    // Opening the tutorial pauses the board, and Update returns early while any menu
			    // is open, so ReadyGo does not advance until the tutorial is closed.
			    AddMenu(MenuType.Tutorial);
		    }
        }

        /// <summary>
        /// Clears the screen, draws "Saving" and presents the frame at once. It returns when the
        /// device is missing or disposed and swallows any drawing exception.
        /// </summary>
        private void DrawSaveMessage()
        {            
            GraphicsDevice device = Game1.Instance.GraphicsDevice;
            if (device == null || device.IsDisposed)
                return;
            try
            {
                device.Clear(Color.Black);
                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                SpriteBatch.DrawString(Game1.ArialFont, "Saving", Vector2.Zero, Color.White);
                SpriteBatch.End();
                device.Present();
            }
            catch
            {
                device = null;
            }
        }
        
        /// <summary>
        /// Body of the definition thread. About every 66 ms it checks lookupDef; when the flag is
        /// set, it finds lastWord in WordList and writes each definition line, in yellow at 0.9
        /// size, into the definition field.
        /// </summary>
        protected void BackgroundWorkerThread()
        {
	        Stopwatch s = new Stopwatch();

	        // WaitOne returns true once backgroundThreadExit is signalled, which ends the loop and
	        // the thread.
	        while (!backgroundThreadExit.WaitOne(66, false))
	        {
		        if (lookupDef)
		        {
			        // Clearing the flag before the lookup means a word found during the lookup
			        // raises it again and is picked up on a later pass.
			        lookupDef = false;

			        string defText = "";

			        s.Start();
			        string[] words = null;
			        int index = WordList.WordIndex(lastWord, true);
			        
			        // An index of -1 means the word is not in the list; the previous definition
			        // text then stays on screen.
			        if (index != -1) {
				        WordList.Instance[index].GetDefinition(out words);

				        foreach (string word in words)
				        {
					        defText += "<color><FFFF00><size><0.9>" + word + "\n";
				        }

				        // Locked because DrawUI renders the same field on the game thread under
				        // the same lock.
				        lock (definition) definition.SetText(defText);
			        }

			        s.Stop();

			        System.Console.WriteLine("findDef: " + s.ElapsedMilliseconds);

			        s.Reset();
		        }
	        }
        }
        
        /// <summary>
        /// Input of this board's player from Game1.Players; when no player is registered, a new
        /// Input object is returned on each access.
        /// </summary>
        protected virtual Input keys
	    {
		    get
		    {
                if(Game1.Players.GetPlayer(player)  != null)
                    return Game1.Players.GetPlayer(player).input;

                return new Input();
		    }
	    }
	    
	    protected int Level
	    {
		    get { return currLevel; }
	    }

	    /// <summary>
	    /// Gets the block ID by the px/py values
	    /// </summary>
	    public static int GetID(int px, int py)
	    {
		    // Converts a cell to its slot in blocks: each column holds 16 slots with row -2 first.
		    // For example, px 4 and py 0 give (0 + 2) + 4 * 16 = 66, and px 8 and py 13 give 143,
		    // the last slot. Rows outside -2..13 or columns outside 0..9 return -1.
		    if (px < 0 || px > 9) return -1;
            if (py < -2 || py >= Puzzle.MAX_PY) return -1;

		    return (py + 2) + (px * (Puzzle.MAX_PY + 2));
	    }

	    /// <summary>
	    /// Called when the ReadyGo clip ends; spawns the first piece and hands control to
	    /// GameProcess.
	    /// </summary>
	    public virtual void StartGame()
	    {
		    AddPiece();
		    gameState = GameStates.Normal;
	    }

	    /// <summary>
	    /// Stores the block in its slot and places it at the cell's pixel position.
	    /// </summary>
	    protected void SetBlock(int px, int py, Block block)
	    {
		    int line = GetID(px, py);
		    blocks[line] = block;
		    block.x = (px * Puzzle.BLOCKSIZE);
		    block.y = (py * Puzzle.BLOCKSIZE);
	    }

	    /// <summary>
	    /// Returns null for negative coordinates and for any slot outside the array, so callers can
	    /// probe past the grid edges and below the floor without checks.
	    /// </summary>
	    public Block GetBlock(int px, int py)
	    {
		    Block block = null;
		    if (px < 0) { return null; }
            if (py < -2) { return null; }
		    
		    int line = GetID(px, py);

		    if (line < blocks.Length && line >= 0)
		    {
			    block = blocks[line];
		    }
		    return block;
	    }

	    /// <summary>
	    /// Moves a block between slots and snaps it to the new cell's pixels. BlockGravity calls it
	    /// with the block's own px and py to snap a landed block onto the grid.
	    /// </summary>
	    protected void MoveBlock(int px, int py, Block block)
	    {
		    // Read before x and y change, because ID is used throughout this class as the slot of
		    // the block's current position.
		    int oldLine = block.ID;
		    int newLine = GetID(px, py);
    		
		    blocks[oldLine] = null;
		    blocks[newLine] = block;

		    block.x = (px * Puzzle.BLOCKSIZE);
		    block.y = (py * Puzzle.BLOCKSIZE);
	    }
	    
	    /// <summary>
	    /// Starts the animation of every bomb still on frame 1 and enters Explosion. The detonation
	    /// itself happens later in ProcessMovieClips, at frame 12 of that animation. Returns
	    /// whether any bomb was started.
	    /// </summary>
	    protected bool UpdateBombs()
	    {
            bool retVal = false;
    		
		    for (int j = -2; j < MAX_PY; j++)
		    {
			    for (int i = 0; i < MAX_PX; i++)
			    {
				    Block block = GetBlock(i, j);
				    if (block != null && block.isBomb)
				    {
					    if (block.currentFrame == 1)
					    {
						    block.play();
						    retVal = true;
                            gameState = GameStates.Explosion;
					    }
				    }
			    }
		    }

		    return retVal;
	    }

	    /// <summary>
	    /// Copies each lettered cell of the falling piece into a new grid block at the piece
	    /// position plus the cell offset, then hides the piece and enters PieceLaid so StateProcess
	    /// decides what follows.
	    /// </summary>
	    public virtual void LayPiece()
	    {
		    Sound.Play(Sounds.BlockDrop);

		    for (int i = 0; i < currPiece.blocks.Length; i++)
            {
			    // A space marks an empty cell of the piece; no block is created for it.
			    if (currPiece.blocks[i].Letter != ' ')
                {
				    Block block = new Block();
				    block.CopyBlock(currPiece.blocks[i]);
				    block.x = currPiece.x + currPiece.blocks[i].x;
				    block.y = currPiece.y + currPiece.blocks[i].y;
				    block.parent = this;
                    int ID = block.ID;
                    
                    // Cells whose slot falls outside the grid are dropped.
                    if (ID >= 0 && ID < blocks.Length)
                    {
					    blocks[ID] = block;
				    }
				    currPiece.visible = false;
			    }
		    }

		    gameState = GameStates.PieceLaid;
	    }

	    /// <summary>
	    /// Marks every block in a square around the bomb, the bomb included, for removal and adds
	    /// each block's value to comboScore. A normal bomb covers offsets -1..1 (3 by 3); a bomb
	    /// with letter '2' covers -2..2 (5 by 5) and shakes twice as long.
	    /// </summary>
	    protected virtual void Explode(Block block)
	    {
		    int x1 = -1, y1 = -1;
		    int x2 = 2, y2 = 2;

		    int px = block.px;
		    int py = block.py;

		    rumbleTimer = 20;

		    if (block.Letter == '2')
		    {
			    x1 = -2;
			    y1 = -2;
			    x2 = x1 + 5;
			    y2 = y1 + 5;

			    rumbleTimer = 40;
		    }

		    for (int j = y1; j < y2; j++)
		    {
			    for (int i = x1; i < x2; i++)
			    {
				    Block checkBlock = GetBlock(px + i, py + j);

				    if (checkBlock != null)
				    {
					    delBlocks.Add(checkBlock);
					    // Entering WordsFound from Explosion lets the usual highlight, remove and
					    // gravity cycle clear the blasted blocks.
					    gameState = GameStates.WordsFound;
					    comboScore += checkBlock.value;
					    checkBlock.exploded = true;
				    }
			    }
		    }
	    }

	    /// <summary>
	    /// Counts occupied cells in rows 0..13 of all columns left of the block, plus occupied
	    /// cells above the block in its own column.
	    /// </summary>
	    protected int GetDepth(Block block)
	    {
		    int depth = 0;
		    int i = 0;
		    int j = 0;
		    depth = 0;

		    for (i = 0; i < block.px; i++)
		    {
			    for (j = 0; j < Puzzle.MAX_PY; j++)
			    {
				    if (GetBlock(i, j) != null) depth++;
			    }
		    }
		    for (j = 0; j < block.py; j++)
		    {
			    if (GetBlock(block.px, j) != null) depth++;
		    }

		    return depth;
	    }

	    /// <summary>
	    /// Starts the grey-out sweep that StateProcess runs row by row from the bottom before
	    /// showing the game-over menu.
	    /// </summary>
	    protected void DoGameOver()
	    {
		    gameOverTimer = 13;
		    gameState = GameStates.GameOvering;

	    }

	    /// <summary>
	    /// Resets the spawn countdown unless the current piece's third block is a bomb. In that
	    /// case the counter keeps its old value, so when an earlier countdown has reached zero the
	    /// next piece spawns without waiting.
	    /// </summary>
	    protected virtual void AddPieceDelay()
	    {
		    if (!(currPiece[2] as Block).isBomb)
			    addPieceDelay = ADD_PIECE_DELAY;

		    gameState = GameStates.AddPieceDelay;
	    }

	    /// <summary>
	    /// Spawns the next falling piece. A pending bomb turns the current piece into a bomb piece
	    /// at column 4, row -2, without the game-over check or a new preview. Otherwise it checks
	    /// for game over, moves the preview's letters into the current piece at column 4, row -1,
	    /// rerolls the preview and may plant an ice block in it.
	    /// </summary>
	    public virtual void AddPiece()
	    {
		    System.Console.WriteLine("added piece");
		    if (SpawnBomb != "")
		    {
			    if (currPiece.orient != Piece.Orientation.Up)
			    {
				    currPiece.SpinPiece(Piece.Orientation.Up, this);
				    currPiece.spinAnim.stop();
			    }

			    currPiece.AddBomb(SpawnBomb);
			    SpawnBomb = "";
			    currPiece.x = 4 * Puzzle.BLOCKSIZE;
			    currPiece.y = -2f * Puzzle.BLOCKSIZE;
			    currPiece.visible = true;
			    return;
		    }

		    // On the first call neither piece exists yet, so the preview is created and shown left
		    // of the board, and the current piece is created to receive its letters.
		    if (nextPiece == null)
		    {
			    nextPiece = new Piece(this);
			    nextPiece.x = -58;
			    nextPiece.y = 36;
			    addChild(nextPiece);

			    currPiece = new Piece(this);
		    }

		    // A block in the spawn cell (column 4, row 0) ends the game instead of spawning.
		    if (GetBlock(4, 0) != null)
		    {
			    DoGameOver();
			    return;
		    }

		    // The piece is forced upright before placement, and the spin animation is stopped so
		    // it does not play on spawn.
		    if (currPiece.orient != Piece.Orientation.Up)
		    {
			    currPiece.SpinPiece(Piece.Orientation.Up, this);
			    currPiece.spinAnim.stop();
		    }

		    currPiece.x = 4 * Puzzle.BLOCKSIZE;
		    currPiece.y = -1 * Puzzle.BLOCKSIZE;
		    currPiece.CopyLetters(nextPiece);
		    currPiece.visible = true;
		    currPiece.blocks[0].visible = true;
		    currPiece.blocks[1].visible = true;
		    currPiece.blocks[2].visible = true;
		    nextPiece.InitLetters();

		    //add an ice block if necessary
		    if (iceInterval > 0)
		    {
			    // With iceInterval 3, an ice block appears on one preview piece, the counter
			    // resets to 3, and the next three pieces pass without one; every fourth piece
			    // carries ice. The ice block gets life 2 and a random letter from iceLetters in a
			    // random one of the three cells.
			    if (iceCounter <= 0)
			    {
				    int arrPos = Game1.Random.Next(3);
				    int letterPos = Game1.Random.Next(iceLetters.Length);

				    nextPiece.blocks[arrPos].life = 2;
				    nextPiece.blocks[arrPos].Letter = iceLetters[letterPos];

				    iceCounter = iceInterval;
			    }
			    else
			    {
				    iceCounter--;
			    }
		    }
	    }
    
        /// <summary>
        /// Reads up to five letters from a start cell in one direction (0 right, 1 up-right, 2
        /// down-right, 3 down, 4 up). It stops at the first empty or off-grid cell and appends each
        /// slot read to bArray, so bArray[k] is the slot of letter k.
        /// </summary>
        protected string FindWord(int dir, int px, int py, List<int> bArray) {
		    string sWord = "";

		    for (int i = 0; i < MAXLENGTH; i++) {
			    int line = 0;
        	
			    switch (dir) {
				     case 0:	line = GetID( px+i,	py); break;	
				     case 1:	line = GetID( px+i,	py-i); break;	
				     case 2:	line = GetID( px+i,	py+i); break;
				     case 3:	line = GetID( px,	py+i); break;
				     case 4:	line = GetID( px,	py-i); break;
			    }

			    // GetID returns -1 off the grid, and column indices past the last column map
			    // beyond the array, so both end the run here.
			    if (line < 0 || line >= blocks.Length || blocks[line] == null) break;
        	
			    sWord += blocks[line].Letter;
			    bArray.Add(line);
		    }
        	
		    return sWord;
	    }

	    /// <summary>
	    /// Applies the settings of a level: fall delay, words needed and ice letters. Values not
	    /// named in a case keep their previous setting, so level 2 keeps level 1's delay of 20, and
	    /// levels from 3 on keep wordsNeeded at 15. Levels above 13 change nothing here but the
	    /// background and piece level.
	    /// </summary>
	    protected virtual void SetLevel(int level)
	    {
		    switch (level)
		    {
			    case 1: 
				    INIT_FALLDELAY = 20;
				    break;
			    case 2:
				    wordsNeeded = 12;
				    break;
			    case 3:
				    wordsNeeded = 15;
				    INIT_FALLDELAY = 18;
				    break;
			    case 4:
				    INIT_FALLDELAY = 16;
				    // Ice letters only begin at level 4; earlier levels leave the array unset.
				    iceLetters = new char[] { 'A', 'E', 'I', 'L', 'N', 'O', 'R', 'S', 'T', 'U' };
				    break;
			    case 5:
				    INIT_FALLDELAY = 14;
				    iceLetters = new char[] { 'A', 'E', 'I', 'L', 'N', 'O', 'R', 'S', 'T', 'U', 'D', 'G' };
				    break;
			    case 6:
				    INIT_FALLDELAY = 12;
				    iceLetters = new char[] { 'D', 'G', 'B', 'C', 'M', 'P' };
				    break;
			    case 7:
				    INIT_FALLDELAY = 10;
				    iceLetters = new char[] { 'B', 'C', 'M', 'P', 'F', 'H', 'V', 'Y' };
				    break;
			    case 8:
				    INIT_FALLDELAY = 8;
				    iceLetters = new char[] { 'B', 'C', 'M', 'P', 'F', 'H', 'V', 'Y', 'K' };
				    break;
			    case 9:
				    INIT_FALLDELAY = 6;
				    iceLetters = new char[] { 'B', 'C', 'M', 'P', 'F', 'H', 'V', 'Y', 'K', 'J', 'X' };
				    break;
			    case 10:
				    INIT_FALLDELAY = 4;
				    iceLetters = new char[] { 'F', 'H', 'V', 'Y', 'K', 'J', 'X', 'Q', 'Z' };
				    break;
			    case 11:
				    INIT_FALLDELAY = 3;
				    iceLetters = new char[] { 'F', 'H', 'V', 'Y', 'K', 'J', 'X', 'Q', 'Z' };
				    break;
			    case 12:
				    INIT_FALLDELAY = 2;
				    iceLetters = new char[] { 'F', 'H', 'V', 'Y', 'K', 'J', 'X', 'Q', 'Z' };
				    break;
			    case 13:
				    INIT_FALLDELAY = 1;
				    iceLetters = new char[] { 'F', 'H', 'V', 'Y', 'K', 'J', 'X', 'Q', 'Z' };
				    break;							
		    }

		    Background.Instance.index = level;
		    Piece.SetLevel(level);

		    // Level progress restarts at zero for every new level.
		    levelWords = 0;
	    }
	    
	    /// <summary>
	    /// Shows the level-up clip next to the falling piece and applies the next level's settings.
	    /// </summary>
	    protected virtual void DoLevelUp()
	    {
		    mcLevelUp level_up = new mcLevelUp(new Vector2(currPiece.x + 15, currPiece.y));
        	
		    currLevel++;

		    SetLevel(currLevel);

		    addChild(level_up);
		    Sound.Play(Sounds.LevelUp);

	    }
    
        /// <summary>
        /// Ends a chain: banks comboScore into score, levels up when enough words were made, and
        /// returns to Normal. StateProcess calls AddPieceDelay only when the state is Normal
        /// afterward, so an override that leaves another state holds back the next piece.
        /// </summary>
        protected virtual void PostComboCheck() {
		    if (comboScore > 0) {
			    gameState = GameStates.WordsFound;
         		
			    score += comboScore;
			    comboScore = 0; 		
                scoreText = score + " pts";

			    // Levels stop rising through this path once currLevel reaches 10.
			    if (levelWords >= wordsNeeded && currLevel < 10) {
				    DoLevelUp();
			    }
			    gameState = GameStates.Normal;
		    }
            else
            {
			    gameState = GameStates.Normal;
		    }
	    }

	    /// <summary>
	    /// Scans every occupied visible cell as a start point, collects the words CheckForWord
	    /// finds there, logs each in recentWords coloured by length, updates the counts, bestWord
	    /// and lastWord, and returns the summed word scores. The same total is added to comboScore.
	    /// </summary>
	    protected virtual int CheckForWords()
	    {
		    int scoreTotal = 0;
		    int ID;
		    int i, j;
		    int wordScore;

		    for (i = 0; i < MAX_PX; i++)
		    {
			    for (j = 0; j < MAX_PY; j++)
			    {
				    // Rows -2 and -1 are never start cells, though downward and diagonal runs from
				    // visible rows may still read them.
				    ID = Puzzle.GetID(i, j);
				    if (blocks[ID] == null) continue;
    	            
				    string[] words = CheckForWord(i, j);

				    foreach (string word in words)
				    {
					    wordScore = CalculateScore(word);

					    switch (word.Length)
					    {
						    case 5:
							    recentWords.InsertText("<color><FFAA00>" + word + " - <size><0.8>" + wordScore + " pts\n");
							    wordsMade[2]++;
							    break;
						    case 4:
							    recentWords.InsertText("<color><FF0000>" + word + " - <size><0.8>" + wordScore + " pts\n");
							    wordsMade[1]++;
							    break;
						    default:
							    recentWords.InsertText(word + " - <size><0.8>" + wordScore + " pts\n");
							    wordsMade[0]++;
							    break;
					    }

					    lastWord = word;
					    // Tells the background thread to look up lastWord; only the last word of
					    // this scan is looked up.
					    lookupDef = true;

					    // A word replaces bestWord only when its score is strictly higher, so the
					    // first of two equally scored words is kept.
					    if (CalculateScore(word) > CalculateScore(bestWord) || bestWord == "")
					    {
						    bestWord = word;
					    }

					    scoreTotal += wordScore;
					    wordCount++;
				    }
				    
			    }
		    }

		    comboScore += scoreTotal;
		    return scoreTotal;
	    }
	    
	    /// <summary>
	    /// Sums the letter values and multiplies by the word length. Letters worth 1, 3 and 2 give
	    /// (1 + 3 + 2) * 3 = 18; a five-letter word with the same letter total scores five times
	    /// that total.
	    /// </summary>
	    public static int CalculateScore(string word)
	    {
		    int wordScore = 0;

		    foreach (char c in word)
		    {
			    wordScore += Block.CharValue(c);
		    }

		    wordScore *= word.Length;
		    
		    return wordScore;
	    }

	    /// <summary>
	    /// Looks for one word per direction (right, up-right, down-right, down) starting at the
	    /// cell. It tries the longest prefix of the run first and keeps the first prefix found in
	    /// the word list. With the run CATSX it tries CATSX, then CATS, then CAT; if CATS exists,
	    /// its four blocks are marked, a small bomb is queued and CAT is never tried.
	    /// </summary>
	    protected virtual string[] CheckForWord(int px, int py)
	    {
		    List<string> wordList = new List<string>();
		    for (int i = 0; i < 4; i++)
		    {
			    List<int> blockArray = new List<int>();

			    string fullWord = FindWord(i, px, py, blockArray);
    			
			    int maxLength = fullWord.Length;

			    if (maxLength >= MINLENGTH)
			    {
				    // j is the index of the prefix's last letter, so the loop covers lengths from
				    // the full run down to MINLENGTH.
				    for (int j = maxLength - 1; j > MINLENGTH - 2; j--)
				    {
					    string word = fullWord.Substring(0, j + 1);

					    if (WordList.WordExist(word, true))
					    {
						    bool recycled = true;

						    // Every block of the word is appended to delBlocks whether or not it
						    // is already there; recycled stays true only if all of them were
						    // already marked.
						    for (int k = 0; k <= j; k++)
						    {
							    int blockNum = blockArray[k];
							    
							    if (!delBlocks.Contains(blocks[blockNum]))
							    {
								    recycled = false;
							    }

							    delBlocks.Add(blocks[blockNum]);
						    }
    						
						    // A word made entirely of blocks already marked in this pass (by
						    // another word or a blast) is skipped and not counted. Either way, no
						    // shorter prefix is tried in this direction.
						    if (recycled == true) break;
						    levelWords++;
						    if (word.Length > MINLENGTH)
						    {
							    // A four-letter word does not downgrade a big bomb already queued
							    // by a five-letter word.
							    if (word.Length == 4 && SpawnBomb != "2") SpawnBomb = "1";
							    if (word.Length == 5) SpawnBomb = "2";
						    }

						    wordList.Add(word);
						    
						    break;
					    }
				    }
			    }
		    }
            return wordList.ToArray();
	    }

	    /// <summary>
	    /// Returns the smallest row holding a block in the column, or 14 when the column is empty:
	    /// the top of the stack. A column filled from row 10 to 13 returns 10, so a piece may enter
	    /// it only while its bottom is at or above 10 * 36 = 360 px.
	    /// </summary>
	    protected int CheckMaxPY(int px)
	    {
		    int maxY = MAX_PY;
		    for (int j = -2; j < MAX_PY; j++)
		    {
			    int line = GetID(px, j);
			    Block block = blocks[line];

			    if (block != null && block.py < maxY)
			    {
				    maxY = block.py;
			    }
		    }
    		
		    return maxY;
	    }
    
	    /// <summary>
	    /// Pixel y where a falling block must stop: the top of the nearest block below it, or 504
	    /// for the floor, minus one cell. A block over an empty column stops at 504 - 36 = 468, the
	    /// top of row 13.
	    /// </summary>
	    protected float BlockMaxY(Block block)
	    {
		    float maxY = 504;
		    for (int j = block.py + 1; j < MAX_PY; j++)
		    {
			    int line = GetID(block.px, j);
			    Block checkBlock = blocks[line];

			    if (checkBlock != null && checkBlock.y < maxY)
			    {
				    maxY = checkBlock.y;
			    }
		    }

		    return maxY - BLOCKSIZE;
	    }
    
	    /// <summary>
	    /// Row equivalent of BlockMaxY: the row just above the nearest block below, or 13 over an
	    /// empty column.
	    /// </summary>
	    protected int BlockMaxPY(Block block)
	    {
		    int maxY = MAX_PY;
		    for (int j = block.py + 1; j < MAX_PY; j++)
		    {
			    int line = GetID(block.px, j);
			    Block checkBlock = blocks[line];
	            
			    if (checkBlock != null && checkBlock.py < maxY)
			    {
				    maxY = checkBlock.py;
			    }
		    }

		    return maxY - 1;
	    }

	    /// <summary>
	    /// True when any marked block is not a bomb; bombs alone trigger no highlight or shrink
	    /// sound.
	    /// </summary>
	    protected bool blocksToDelete
	    {
		    get {
			    foreach (Block b in delBlocks)
				    if (!b.isBomb) return true;

			    return false;
		    }
	    }

	    /// <summary>
	    /// Starts the highlight animation of every marked block.
	    /// </summary>
	    protected void HighlightWords()
	    {
		    foreach (Block b in delBlocks)
		    {
				b.play();
		    }
	    }

	    /// <summary>
	    /// Advances all child clips and grid blocks for one frame. It removes finished clips,
	    /// starts the game when ReadyGo ends, and drives bomb detonation, explosion effects and
	    /// score popups from fixed animation frames of each block.
	    /// </summary>
	    protected virtual void ProcessMovieClips()
	    {
		    //play & delete any necessary movieclips

		    int i;
		    MovieClip mc;
		    for (i = 0; i < Count; i++)
		    {
                mc = this[i];
                // Clips added in the previous pass are skipped once so they do not advance on the
                // frame they appear.
                if (mc.justAdded) continue;

                if (mc is ReadyGo)
			    {
				    if (mc.currentFrame == 42) Sound.Play(Sounds.ReadySound);
    					
				    if (mc.Ended)
				    {
					    StartGame();
					    mc.delete = true;
					    continue;
				    }
			    }
			    if (mc is ExplosionSmall || mc is ExplosionBig)
			    {
				    if (mc.Ended)
				    {
					    mc.delete = true;
					    continue;
				    }
			    }
			    // Level-up and point popups are removed on their last shown frame and are not
			    // updated on that frame.
			    if ((mc is mcLevelUp) && mc.currentFrame == 44) 
			    {
				    mc.delete = true;
			    }
			    else if ((mc is PopupPoints) && mc.currentFrame == 22)
			    {
				    mc.delete = true;
			    }
			    else
			    {
				    // Gold debris is removed once it falls below y 600, but is still updated this
				    // frame.
				    if (mc is GoldDebris)
				    {
					    GoldDebris gd = mc as GoldDebris;

					    if (gd.y > 600)
						    gd.delete = true;
				    }

				    mc.Update();
			    }
		    }
    	            
            if (currPiece != null)
            {
                currPiece.Update();
            }

		    // Clips added after this line, during the block pass below, are not covered by this
		    // reset.
		    foreach (MovieClip m in this) m.justAdded = false;
		    foreach (Block b in blocks)
		    {
			    if (b != null)
			    {
				    MovieClip popup = null;
				    if (b.isBomb)
				    {
					    // Frame 12 of a bomb's animation is the detonation: it marks the blast
					    // area through Explode and vibrates the pad. Nine marked blocks give 3 + 9
					    // / 2 = 7.
					    if (b.currentFrame == 12)
					    {
						    Sound.Play(Sounds.Explode);
						    Explode(b);
						    if (Game1.vibrationEnabled && !NoController)
						    {
							    Game1.Players.GetPlayer(player).Set_Jiggle(3 + delBlocks.Count / 2);
						    }
					    }
					    // Frame 13 adds the blast clip and debris: 5 particles for a small bomb,
					    // 10 for a big one. Each has horizontal speed -15..14 and upward speed
					    // 0..24.
					    if (b.currentFrame == 13)
					    {
						    MovieClip explo = null;

						    if (b.isBomb)
						    {
							    int n = 5;

							    if (b.Letter == '2')
							    {
								    explo = new ExplosionBig(b.Position);
								    n = 10;
							    }
							    else
							    {
								    explo = new ExplosionSmall(b.Position);
							    }

							    for (int j = 0; j < n; j++)
							    {
								    Particle part = new Particle();
								    addChild(part);

								    part.x = b.x + 16;
								    part.y = b.y + 16;

								    part.vx = Game1.Random.Next(30) - 15;
								    part.vy = -Game1.Random.Next(25);

							    }
						    }

						    addChild(explo);
					    }

					    // At frame 34 the bomb stops and hides; it stays in the grid until
					    // RemoveBlocks clears it.
					    if (b.currentFrame == 34)
					    {
						    b.stop();
						    b.visible = false;
					    }
				    }
				    else if (b.isGold)
				    {
					    if (b.currentFrame == 32)
					    {
						    popup = new PopupPoints2(1, b.Position);
						    addChild(popup);
					    }
				    }
				    else
				    {
					    // A lettered block shows its point value at frame 26 of its highlight; the
					    // popup is added after all other children, so it draws on top.
					    if (b.currentFrame == 26)
					    {
						    popup = new PopupPoints(b.value, b.Position);
						    addChildAt(popup, Count);
					    }
				    }

				    b.Update();
			    }
		    }
    		
		    //remove the dead
		    {
			    // Dead clips are collected first and removed afterward, so the child list is not
			    // changed while it is indexed.
			    List<MovieClip> delList = new List<MovieClip>();

			    int j;
			    for (j = 0; j < Count; j++)
			    {
				    if (this[j].delete)
					    delList.Add(this[j]);
			    }

			    foreach (MovieClip dead in delList)
				    removeChild(dead);

		    }
	    }

	    /// <summary>
	    /// Clears marked blocks from the display and the grid. A block with life above 2 instead
	    /// loses one life and stays. A block listed more than once is handled once per entry, and
	    /// the list is emptied at the end.
	    /// </summary>
	    protected void RemoveBlocks()
	    {
		    foreach (Block block in delBlocks)
		    {
			    if (block.life > 2)
			    {
				    block.life--;
				    continue;
			    }

			    base.Remove(block);
			    blocks[block.ID] = null;
		    }

		    delBlocks.Clear();
	    }

	    /// <summary>
	    /// Drops every block straight down by the number of empty cells beneath it in its column,
	    /// without animation.
	    /// </summary>
	    protected void RemoveSpaces()
	    {
		    //do any spaces and send floating blocks down

		    Block block;

		    int i, j, spaces;

		    // Working from the bottom row up means lower blocks have already moved when a higher
		    // block counts the gaps below it. Blocks at rows 10 and 13 with 11 and 12 empty: row
		    // 13 stays, and row 10 counts 2 gaps and moves to 12.
		    for (j = Puzzle.MAX_PY - 1; j >= 0; j--)
		    {
			    for (i = 0; i < MAX_PX; i++)
			    {
				    //get # of spaces
				    spaces = 0;
				    for (int k = j + 1; k < Puzzle.MAX_PY; k++)
				    {
					    if (GetBlock(i, k) == null)
					    {
						    spaces++;
					    }
				    }

				    //move block to the # of spaces it needs to move down
				    block = GetBlock(i, j);

				    if (block != null)
				    {

					    MoveBlock(i, j + spaces, block);
				    }

			    }
		    }
        }

        /// <summary>
        /// A block floats when the cell below is empty and still inside the board, or when the
        /// block below is itself still falling (gravSpeed above zero). Blocks on row 13 never
        /// float.
        /// </summary>
        protected bool isFloating(Block block)
	    {
		    Block under = GetBlock(block.px, block.py + 1);

		    if (under == null)
		    {
			    if (block.py + 1 < MAX_PY)
				    return true;
		    }
		    else if (under.gravSpeed > 0)
		    {
			    return true;
		    }
    		
		    return false;
	    }

	    /// <summary>
	    /// Advances falling blocks by one frame. Each floating block speeds up by 2.5 px per frame,
	    /// so it moves 2.5, then 5, then 7.5 px. It is clamped at its landing height and re-slotted
	    /// by its new position. Returns true only when no block moved this frame.
	    /// </summary>
	    protected bool BlockGravity()
	    {
		    bool doneFalling = true;

		    Block block;

		    int i, j;

		    //fall
		    for (j = -2; j < Puzzle.MAX_PY; j++)
		    {
			    for (i = 0; i < MAX_PX; i++)
			    {
				    block = GetBlock(i, j);
				    // Scanning runs top to bottom, so a block that moved down this frame would be
				    // met again in a lower row; didGrav stops it from moving twice.
				    if (block != null && !block.didGrav)
				    {
					    if (isFloating(block))
					    {
						    int oldLine = block.ID;
						    // The landing limit is taken before the block leaves its slot, from
						    // the blocks below it.
						    float yLimit = BlockMaxY(block);
						    blocks[oldLine] = null;

						    // Setting the vacated slot to null and re-storing the block by its new
						    // ID keeps the grid in step with the pixel position.
						    block.gravSpeed += 2.5f;
						    block.y += block.gravSpeed;

						    //land block
						    if (block.y > yLimit)
						    {
							    block.y = yLimit;
							    Sound.Play(Sounds.BlockDrop);
						    }

						    blocks[block.ID] = block;
						    block.didGrav = true;
						    
						    doneFalling = false;
					    }
					    // A block that is resting, or has just landed, loses its speed and is
					    // snapped onto its cell; this runs for resting blocks every frame as well.
					    if (!isFloating(block))
					    {
						    block.gravSpeed = 0f;
						    MoveBlock(block.px, block.py, block);
					    }
				    }

			    }
		    }

		    //reset gravity flag
		    for (i = 0; i < MAX_PX; i++) {
			    // Flags are cleared after the pass so every block can move again next frame.
			    for (j = -2; j < Puzzle.MAX_PY; j++) {
				    block = GetBlock(i, j);

				    if (block != null && block.didGrav)
				    {
					    block.didGrav = false;
				    }
						
			    }
		    }

		    return doneFalling;
	    }
	    
	    /// <summary>
	    /// Hides the board and pauses gameplay, or shows it and resumes; Update stops play while
	    /// gamePaused is set.
	    /// </summary>
	    protected void PauseGame(bool b)
	    {
		    if (b)
		    {
			    visible = false;
			    gamePaused = true;
		    }
		    else
		    {
			    visible = true;
			    gamePaused = false;
		    }
	    }
	    
        /// <summary>
        /// Signals the definition thread to end, waits for it to exit, then releases the event.
        /// Safe to call with no thread running, since it checks for null first.
        /// </summary>
        public static void StopBackgroundThread()
        {
	        if (backgroundThread != null)
	        {
		        // Signal the worker (background) thread to stop.
		        backgroundThreadExit.Set();

		        // Wait for the worker (background) thread to stop.
		        backgroundThread.Join();
		        // Closed only after Join, so the worker never waits on a disposed handle.
		        backgroundThreadExit.Close();
		        backgroundThread = null;
	        }
        }
        
	    /// <summary>
	    /// Stops the definition thread, switches the game to its ended state and, for the first
	    /// player, saves word totals unless they were already saved.
	    /// </summary>
	    public virtual void EndGame()
	    {
		    StopBackgroundThread();
		    Game1.Instance.GameState = Puzzwords.GameState.GameEnded;

            if (player == Players.Instance[0].input.playerIndex && !savedStats)
		    {
			    SaveWordsMade();
			    savedStats = true;
		    }
	    }

	    /// <summary>
	    /// Adds this game's word count to the all-time, monthly and weekly totals and writes the
	    /// stats; does nothing in trial mode.
	    /// </summary>
	    public void SaveWordsMade()
	    {

            System.Console.WriteLine("Saving wordsmade!");
		    if (Guide.IsTrialMode) return;
		    Game1.PlayerStats.AllTime.totalWords = new myHighScore(wordCount + Game1.PlayerStats.AllTime.totalWords.score, DateTime.Now);
		    Game1.PlayerStats.ThisMonth.totalWords = new myHighScore(wordCount + Game1.PlayerStats.ThisMonth.totalWords.score, DateTime.Now);
		    Game1.PlayerStats.ThisWeek.totalWords = new myHighScore(wordCount + Game1.PlayerStats.ThisWeek.totalWords.score, DateTime.Now);
		    SavePlayerStats();
	    }
	    
        /// <summary>
        /// Returns the board to the state a new game starts in and replays the ReadyGo countdown.
        /// Word totals are saved first for the first player unless they were already saved or the
        /// game reached GameOver, since Update handles that case.
        /// </summary>
        public virtual void RestartGame()
        {
            if (player == Players.Instance[0].input.playerIndex && !savedStats && gameState != Puzzle.GameStates.GameOver)
            {
	            SaveWordsMade();
            }

            repeatDelay = INIT_REPEATDELAY;
            currDelay = 0;
            fallDelay = 0;
    	    
            rumbleTimer = 0;
            frame = 0;
            gamePaused = false;
            comboScore = 0;

            FALLSPEED = 18;
            scoreMultiplier = 1f;
            comboCount = 1;
            wordCount = 0;
            score = 0;
            savedStats = false;

            gameState = GameStates.Normal;
            SpawnBomb = "";

            delBlocks = new List<Block>();
            highlightTimer = 0;
            gameOverTimer = 13;
            startPosition = Vector2.Zero;
            iceCounter = 0;
            iceInterval = 0;

            currLevel = 1;
            levelWords = 0;
            wordsNeeded = 10;
            SetLevel(1);

            scoreText = "";

            wordsMade = new int[] { 0, 0, 0 };
            bestWord = "";
            lastWord = "";
            lookupDef = false;
            colorTransform = new ColorTransform(Vector4.One, Vector4.Zero);
    		
            if (nextPiece != null)
            {
                removeChild(nextPiece);
            }

            currPiece = null;
            nextPiece = null;
            visible = true;

            if (textBox != null)
            {
                textBox.gotoAndStop(1);
            }

	        menus = new MovieClip();
	        delBlocks = new List<Block>();
	        // A fresh array discards every block of the old game from the grid.
	        blocks = new Block[144];

	        startPosition = Position;

	        // Only VersusBattle keeps its music and gets no new definition thread here.
	        if (!(this is VersusBattle))
	        {
		        if (Game1.Settings.musicSetting != MusicSetting.OFF)
		        {
			        Sound.PlayMusic(true);
		        }
    		
		        // Any existing definition thread is stopped before a new one is created, so the
		        // static fields point to the new thread.
		        StopBackgroundThread();
		        backgroundThread = new Thread(BackgroundWorkerThread);
		        backgroundThreadExit = new ManualResetEvent(false);
		        backgroundThread.Start(); 
	        }

	        definition.SetText("");
	        recentWords.SetText("");

	        SetLevel(1);

	        ReadyGo rgo = new ReadyGo();
	        rgo.x = 160;
	        rgo.y = 330;
	        addChild(rgo);

	        gameState = GameStates.GetReady;
        }

        /// <summary>
        /// Reads input and moves the falling piece during Normal: cycling letters, shifting left or
        /// right, spinning, and falling. When the piece's bottom passes the stack top under it, it
        /// is snapped onto the stack and laid.
        /// </summary>
        protected virtual void GameProcess()
        {
            Input k = keys;

            // While the repeat delay runs, no buttons are read, but falling below still proceeds.
            if (currDelay > 0) currDelay--;
            else
            {
                if (k.buttons[Input.START])
                {
                    AddMenu(MenuType.Pause);
                    repeatDelay = INIT_REPEATDELAY;
                }

                // The delay is taken before it is lowered, so a held button repeats after 5, 4, 3,
                // 2, 1, 0 frames and then, with the value below zero, on every frame until all
                // buttons are released.
                currDelay = repeatDelay--;

                if (k.buttons[Input.B])
                {

                    currPiece.CyclePieces2(this);
                }
                else if (k.buttons[Input.A] || k.buttons[Input.UP])
                {
                    currPiece.CyclePieces(this);
                }

                // A shift is allowed only while the piece's bottom is at or above the stack top of
                // the column it moves into.
                if (k.buttons[Input.LEFT])
                {
                    if (currPiece.leftPX > 0)
                    {
                        if (currPiece.bottomY <= CheckMaxPY(currPiece.leftPX - 1) * Puzzle.BLOCKSIZE)
                        {
                            currPiece.MoveLeft();
                        }
                    }
                }
                if (k.buttons[Input.RIGHT])
                {
                    if (currPiece.rightPX < Puzzle.MAX_PX - 1)
                    {
                        if (currPiece.bottomY <= CheckMaxPY(currPiece.rightPX + 1) * Puzzle.BLOCKSIZE)
                        {
                            currPiece.MoveRight();
                        }
                    }
                }

                if (k.buttons[Input.LTRIGGER] || k.buttons[Input.RTRIGGER])
                {
                    float cX = currPiece.x;

                    if (k.buttons[Input.LTRIGGER]) currPiece.SpinPiece(this);
                    else if (k.buttons[Input.RTRIGGER]) currPiece.SpinPiece2(this);
                    Sound.Play(Sounds.PieceRotate);

                    bool canSpin = true;

                    // A horizontal piece covers columns px - 1 to px + 1, and the spin is refused
                    // if any of them has its stack top above the piece's bottom.
                    if (!currPiece.Vertical)
                        for (int i = -1; i < 2; i++)
                        {
                            int maxPY = CheckMaxPY(i + currPiece.px);
                            if (currPiece.bottomY > maxPY * Puzzle.BLOCKSIZE)
                            {

                                canSpin = false;
                            }
                        }

                    // If the spun piece would overlap a column, it is spun back the other way and
                    // its old x is restored.
                    if (!canSpin)
                    {
                        if (k.buttons[Input.LTRIGGER]) currPiece.SpinPiece2(this);
                        else currPiece.SpinPiece(this);
                        currPiece.x = cX;
                    }
                }
            }

            // Releasing every button resets repeating, so the next press acts at once.
            if (k.InputPresses == 0)
            {
                currDelay = 0;
                repeatDelay = INIT_REPEATDELAY;
            }

            // The landing row is the highest stack top among the columns the piece covers: one
            // column for a vertical piece, three for a horizontal one.
            int maxYY = CheckMaxPY(currPiece.px); //manage the pieces falling

            if (!currPiece.Vertical)
            {
                for (int t = -1; t < 2; t++)
                {
                    int maxY = CheckMaxPY(currPiece.px + t);
                    if (maxY < maxYY) maxYY = maxY;
                }
            }

            // Falls one step when the delay runs out. With a delay of 20, it steps once every 21
            // frames, 18 px at a time. Holding DOWN drops it 36 px on every frame.
            if (fallDelay == 0 || k.buttons[Input.DOWN])
            {
                fallDelay = INIT_FALLDELAY;
                if (k.buttons[Input.DOWN])
                {
                    currPiece.y += (FALLSPEED * 2);
                }
                else
                {
                    currPiece.y += FALLSPEED;
                }

                // Over an empty column (landing row 14) a horizontal piece is placed at y 468 and
                // a vertical piece at y 432 before being laid.
                if (currPiece.bottomY > maxYY * Puzzle.BLOCKSIZE)
                {
                    if (!currPiece.Vertical)
                        currPiece.y = maxYY * Puzzle.BLOCKSIZE - Puzzle.BLOCKSIZE;
                    else
                        currPiece.y = maxYY * Puzzle.BLOCKSIZE - (Puzzle.BLOCKSIZE * 2);
                    LayPiece();
                }
            }
            else
            {
                fallDelay--;
            }
	

        }

        /// <summary>
        /// Opens a menu on the board, replacing any open one. Update forwards frames only to the
        /// menu while it is open, so play halts until the menu's back action clears it.
        /// </summary>
        public virtual void AddMenu(MenuType mType)
        {
            switch (mType)
            {
                case MenuType.Tutorial:
                    PauseGame(true);
                    Menu m1 = new TutorialMenu(player);
                    m1.font = Game1.ArialFont;
                    m1.bigFont = Game1.BigArialFont;
                    // Closing the tutorial unpauses and clears the menu, which lets ReadyGo run.
                    m1.back_Func = () => { PauseGame(false); menus.Clear(); return; };
                    menus.Clear();
                    menus.Add(m1);
                    break;
                case MenuType.Pause:
                    PauseGame(true);

                    Menu m2 = new Menu(player);
                    m2.font = Game1.ArialFont;
                    m2.bigFont = Game1.BigArialFont;

                    m2.x = 175;
                    m2.y = 200;

                    m2.text1 = "PAUSED";
                    m2.back_Func = () => { PauseGame(false); menus.Clear(); return; };
                    m2.start_Func = m2.back_Func;

                    m2.Add(new MenuItem("- R e s u m e -", m2.back_Func, m2));
                    m2.Add(new MenuItem("- R e s t a r t -", () => { RestartGame(); }, m2));
                    m2.Add(new MenuItem("- Q u i t -", () => { EndGame(); }, m2));

                    menus.Clear();
                    menus.Add(m2);
                    break;
                // The game-over menu does not pause the board; it dims the whole board to 35
                // percent brightness with full alpha.
                case MenuType.Gameover:
                    Menu m3 = new GameOverMenu(this);

                    m3.x = 165;
                    m3.y = 75;

                    m3.text1 = "GAME";
                    m3.text2 = "OVER";

                    m3.Add(new MenuItem("- R e t r y -", () => { RestartGame(); }, m3));
                    m3.Add(new MenuItem("- Q u i t -", () => { EndGame(); }, m3));

                    menus.Clear();
                    menus.Add(m3);

                    ColorTransform c = new ColorTransform(new Vector4(0.35f, 0.35f, 0.35f, 1.0f), Vector4.Zero);
                    colorTransform = c;
                    break;
            }
        }

        /// <summary>
        /// Steps every non-Normal state once per frame. The word cycle runs WordsFound, then
        /// Highlighting for 35 frames, then Highlighted, then BlocksRemoved, and loops back to
        /// WordsFound while each settle finds new words. Leveling, LevelReady, GameOver and
        /// Explosion wait here for other code to change the state.
        /// </summary>
        protected virtual void StateProcess()
        {

            switch (gameState)
            {
                case GameStates.LevelReady:
                case GameStates.Leveling:
                    break;
                // Counts down the spawn delay, then returns to Normal and spawns the next piece.
                case GameStates.AddPieceDelay:
                    if (addPieceDelay > 0)
                    {
                        addPieceDelay--;
                        return;
                    }

                    gameState = Puzzle.GameStates.Normal;
                    AddPiece();
                    break;
                // Greys the falling piece and one grid row per frame, from row 13 up to row -2 (16
                // frames), then opens the game-over menu and moves to GameOver.
                case GameStates.GameOvering:
                    Sound.PlayMusic(false);
                    ColorTransform c = new ColorTransform(new Vector4(0.35f, 0.35f, 0.35f, 1.0f), Vector4.Zero);
                    if (gameOverTimer == 13) Sound.Play(Sounds.GameOver);

                    foreach (MovieClip mc in currPiece) mc.colorTransform = c;

                    if (gameOverTimer >= -2)
                    {
                        for (int i = 0; i < MAX_PX; i++)
                        {
                            Block b = GetBlock(i, gameOverTimer);
                            if (b != null) b.colorTransform = c;
                        }

                        gameOverTimer--;
                    }
                    else
                    {
                        AddMenu(MenuType.Gameover);
                        gameState = GameStates.GameOver;
                    }
                    break;
                case GameStates.GameOver:
                case GameStates.Explosion:
                    break;
                // Starts the highlight animation and a sound that rises with the chain length
                // (only chains of 1 to 4 get one), and shows the chain score in the text box.
                case GameStates.WordsFound:
                    if (blocksToDelete)
                    {
                        HighlightWords();
                        switch (comboCount)
                        {
                            case 1:
                                Sound.Play(Sounds.WordHighlight1);
                                break;
                            case 2:
                                Sound.Play(Sounds.WordHighlight2);
                                break;
                            case 3:
                                Sound.Play(Sounds.WordHighlight3);
                                break;
                            case 4:
                                Sound.Play(Sounds.WordHighlight4);
                                break;
                        }
                    }

                    textBox.Init(comboScore, comboCount);

                    gameState = GameStates.Highlighting;
                    break;
                case GameStates.Highlighting:
                    if (highlightTimer < 35)
                    {
                        highlightTimer++;

                        // The shrink sound plays 22 frames into the 35-frame highlight.
                        if (highlightTimer == 22 && blocksToDelete)
                        {
                            Sound.Play(Sounds.WordShrink);
                        }
                    }
                    else
                    {
                        highlightTimer = 0;
                        gameState = GameStates.Highlighted;
                    }
                    break;
                case GameStates.Highlighted:
                    RemoveBlocks();
                    gameState = GameStates.BlocksRemoved;
                    break;
                // Lets remaining blocks fall until BlockGravity reports nothing moving, then scans
                // for words made by the new layout.
                case GameStates.BlocksRemoved:
                    if (BlockGravity())
                    {
                        float points = CheckForWords();

                        // A chained pass scales its points by the raised multiplier. The second
                        // pass uses 1.25, so 40 points become ceil(40 * 1.25) = 50 in comboScore.
                        if (points > 0)
                        {
                            comboCount += 1;
                            scoreMultiplier += 0.25f;

                            // CheckForWords has already added the unscaled points, so they are
                            // taken back out before the scaled amount is added.
                            comboScore -= (int)points;
                            points *= scoreMultiplier;
                            comboScore += (int)Math.Ceiling(points);

                            gameState = GameStates.WordsFound;
                        }
                        else
                        {
                            PostComboCheck();
                            textBox.play();
                            comboCount = 1;
                            if (gameState == GameStates.Normal)
                            {
                                AddPieceDelay();

                            }

                            scoreMultiplier = 1f;
                        }
                    }
                    break;
                // A bomb piece starts its detonation. A horizontal piece goes through gravity
                // first, since cells under its side blocks may be empty. A vertical piece lands as
                // one column and is checked for words at once.
                case GameStates.PieceLaid:
                    if (currPiece.isBomb)
                    {
                        UpdateBombs();
                    }
                    else
                    {
                        if (!currPiece.Vertical)
                        {
                            gameState = GameStates.BlocksRemoved;
                        }
                        else
                        {
                            if (CheckForWords() > 0)
                            {
                                gameState = GameStates.WordsFound;
                            }
                            else
                            {
                                AddPieceDelay();
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Updates the first player's statistics at game end: adds the word count to all three
        /// totals, applies month and week expiry, flags the high-score component, and for non-race
        /// modes stores the score with bestWord as a new arcade, timed or marathon record when it
        /// beats the stored one. Does nothing in trial mode or for other players.
        /// </summary>
        public virtual void UpdatePlayerStats()
        {
            if (player != Players.Instance[0].input.playerIndex) return;
            if (Guide.IsTrialMode) return;

            Game1.PlayerStats.AllTime.totalWords = new myHighScore(wordCount + Game1.PlayerStats.AllTime.totalWords.score, DateTime.Now);
            Game1.PlayerStats.ThisMonth.totalWords = new myHighScore(wordCount + Game1.PlayerStats.ThisMonth.totalWords.score, DateTime.Now);
            Game1.PlayerStats.ThisWeek.totalWords = new myHighScore(wordCount + Game1.PlayerStats.ThisWeek.totalWords.score, DateTime.Now);

            System.Console.WriteLine("updating stats!");

            Game1.PlayerStats.ThisMonth.CheckForMonthExpiry();
            Game1.PlayerStats.ThisWeek.CheckForWeekExpiry();

            HighscoreComponent.Global.userWantsToLoad_ = true;
            HighscoreComponent.Global.previousHosts_.Clear();

            // Race modes record only word totals, not scores.
            if (this is VersusRace || this is NetworkRace || this is BigNetworkRace)
            {
                return;
            }

            if (this is ArcadePuzzle)
            {
                if (score > Game1.PlayerStats.AllTime.arcade.score)
                    Game1.PlayerStats.AllTime.arcade = new myHighScore(score, DateTime.Now, bestWord);

                if (score > Game1.PlayerStats.ThisMonth.arcade.score)
                    Game1.PlayerStats.ThisMonth.arcade = new myHighScore(score, DateTime.Now, bestWord);

                if (score > Game1.PlayerStats.ThisWeek.arcade.score)
                    Game1.PlayerStats.ThisWeek.arcade = new myHighScore(score, DateTime.Now, bestWord);

            }
            else if (this is TimedMode)
            {
                if (score > Game1.PlayerStats.AllTime.timed.score)
                    Game1.PlayerStats.AllTime.timed = new myHighScore(score, DateTime.Now, bestWord);

                if (score > Game1.PlayerStats.ThisMonth.timed.score)
                    Game1.PlayerStats.ThisMonth.timed = new myHighScore(score, DateTime.Now, bestWord);

                if (score > Game1.PlayerStats.ThisWeek.timed.score)
                    Game1.PlayerStats.ThisWeek.timed = new myHighScore(score, DateTime.Now, bestWord);
            }
            else
            {
                if (score > Game1.PlayerStats.AllTime.marathon.score)
                    Game1.PlayerStats.AllTime.marathon = new myHighScore(score, DateTime.Now, bestWord);

                if (score > Game1.PlayerStats.ThisMonth.marathon.score)
                    Game1.PlayerStats.ThisMonth.marathon = new myHighScore(score, DateTime.Now, bestWord);

                if (score > Game1.PlayerStats.ThisWeek.marathon.score)
                    Game1.PlayerStats.ThisWeek.marathon = new myHighScore(score, DateTime.Now, bestWord);
            }
        }

        /// <summary>
        /// Writes stats only for the first player with a signed-in gamer and a connected storage
        /// device.
        /// </summary>
        public void SavePlayerStats()
        {
            if (player != Players.FirstPlayer.input.playerIndex || Players.FirstPlayer.gamer == null) return;

            if (Game1.StorageDevice != null && Game1.StorageDevice.IsConnected
            && Players.Instance[0].gamer != null)
            {
                SavePlayerStatsCallback(null);
            }
        }

        /// <summary>
        /// Serializes Game1.PlayerStats as XML into stats.xml in the game's storage container,
        /// replacing any existing file. When given a completed selector result, it first stores the
        /// chosen device.
        /// </summary>
        public static void SavePlayerStatsCallback(IAsyncResult result)
        {
            if (result != null && result.IsCompleted)
            {
                //get the storage device
                Game1.StorageDevice = Guide.EndShowStorageDeviceSelector(result);
            }

            if (Game1.StorageDevice != null && Game1.StorageDevice.IsConnected)
            {
                using (StorageContainer container = Game1.StorageDevice.OpenContainer("Puzzwords"))
                {
                    string filename = Path.Combine(container.Path, "stats.xml");
                    using (FileStream stream = File.Open(filename, FileMode.Create))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(PlayerStats));
                        serializer.Serialize(stream, Game1.PlayerStats);
                        stream.Flush();
                    }
                }
            }
        }
	
        /// <summary>
        /// Starts a new definition thread with a fresh unsignalled exit event.
        /// </summary>
        public void StartDefinitionThread()
        {
	        backgroundThread = new Thread(BackgroundWorkerThread);
	        backgroundThreadExit = new ManualResetEvent(false);
	        backgroundThread.Start();
        }

        /// <summary>
        /// Per-frame entry point: saves stats once after game over, lets an open menu take the
        /// frame, pauses when the system guide appears, applies board shake, advances clips, then
        /// runs input or the state machine.
        /// </summary>
        public override void Update()
        {
            if (player == Players.Instance[0].input.playerIndex && gameState == GameStates.GameOver && !savedStats)
            {
                UpdatePlayerStats();
                SavePlayerStats();
                savedStats = true;
            }

            // While any menu is open, nothing below runs, including clips and the state machine.
            if (menus.Count > 0)
            {
                menus.Update();
                return;
            }

            if (Guide.IsVisible && !gamePaused && !NoController)
            {
                AddMenu(MenuType.Pause);
            }

            // The shared gold animation counter advances even while the board is paused.
            BlockGold.goldFrame++;

            if (gamePaused) return;

            frame++;

            // Shake amplitude is lerped from 0 to 15 by timer / 35 and may exceed 15. A timer of
            // 20 gives 8, so x moves by -8..7. A timer of 40 gives 17. At a timer of 1 the
            // amplitude is 0 and Random.Next(0) returns 0, so the last shake frame leaves the
            // board exactly at startPosition.
            if (rumbleTimer > 0)
            {
                Position = startPosition;

                int maxRumble = 15;
                int minRumble = 0;
                int rumble;

                rumble = (int)MathHelper.Lerp(minRumble, maxRumble, rumbleTimer / 35f);
                x += Game1.Random.Next(rumble * 2) - rumble;

                rumble = (int)MathHelper.Clamp(MathHelper.Lerp(minRumble, maxRumble, rumbleTimer / 35f), 0, 999);
                y += Game1.Random.Next(rumble * 2) - rumble;


                rumbleTimer--;
            }

            ProcessMovieClips();

            if (gameState == GameStates.Normal)
            {
                GameProcess();
            }
            else
            {
                StateProcess();
            }

        }

        /// <summary>
        /// Frame tint for the current level; levels from 10 up get grey.
        /// </summary>
        protected Color GetFrameClr()
        {
            Color clr = Color.White;

            switch (currLevel)
            {
                case 1:
                    clr = new Color(222, 0, 0);
                    break;
                case 2:
                    clr = new Color(248, 149, 0);
                    break;
                case 3:
                    clr = new Color(198, 198, 0);
                    break;
                case 4:
                    clr = new Color(98, 193, 211);
                    break;
                case 5:
                    clr = new Color(198, 0, 149);
                    break;
                case 6:
                    clr = new Color(89, 216, 49);
                    break;
                case 7:
                    clr = new Color(222, 111, 193);
                    break;
                case 8:
                    clr = new Color(171, 48, 220);
                    break;
                case 9:
                    clr = new Color(180, 171, 88);
                    break;
                default:
                    clr = new Color(124, 124, 124);
                    break;
            }

            return clr;
        }

        /// <summary>
        /// Draws the level-tinted frame and its overlay, the UI art, recent words, score,
        /// definition and last word, then the rest through DrawUI2.
        /// </summary>
        public virtual void DrawUI(Vector2 offs)
        {
            Color clr = GetFrameClr();
            Vector2 pos = Position - new Vector2(476, 111);
            SpriteBatch.Draw(frame_bmp,
                offs + pos,
                new Rectangle(0, 0, frame_bmp.Width, frame_bmp.Height),
                clr, 0f, Vector2.Zero, 1f, 0, 0.1f);

            SpriteBatch.Draw(frame_bmp_ovl,
                offs + pos,
                new Rectangle(0, 0, frame_bmp.Width, frame_bmp.Height),
                Color.White, 0f, Vector2.Zero, 1f, 0, 0.1f);

            SpriteBatch.Draw(UI_bmp,
                offs,
                new Rectangle(0, 0, UI_bmp.Width, UI_bmp.Height),
                Color.White, 0f, Vector2.Zero, 1f, 0, 0.1f);

            recentWords.Render();

            MyDrawString(ScoreFont, score.ToString(),
                new Vector2(1050, 264),
                FontAlignment.Right, Color.Yellow, Vector2.One, Vector2.One * 3f);

            // Locked because the definition thread may be rewriting this text.
            lock (definition) definition.Render();
            MyDrawString(Font, lastWord,
                new Vector2(115, 217),
                FontAlignment.Left, Color.Yellow, Vector2.One, Vector2.One * 2f);

            DrawUI2(offs);
        }

        /// <summary>
        /// Draws the best word and level, and shows the word count only while the text box is
        /// stopped on a frame other than 35.
        /// </summary>
        public virtual void DrawUI2(Vector2 offs)
        {
            MyDrawString(ScoreFont, bestWord,
                new Vector2(1050, 210),
                FontAlignment.Right, Color.Yellow, Vector2.One, Vector2.One * 3f);

            MyDrawString(ScoreFont, currLevel.ToString(),
                new Vector2(1035, 128),
                FontAlignment.Right, Color.Yellow, Vector2.One, Vector2.One * 3f);

            // Frame 35 of the text box is excluded from showing the count.
            if (textBox.stopped && textBox.currentFrame != 35)
                MyDrawString(Font, wordCount + " Words",
                    new Vector2(852, 605) + offs,
                    FontAlignment.Left, Color.Yellow, new Vector2(0.8f, 1f), Vector2.One * 2f);

        }
        
	    /// <summary>
	    /// Draws the UI, then the grid column by column including the two hidden rows, then child
	    /// clips and menus on top.
	    /// </summary>
	    public override void Render(Vector2 offs)
	    {
		    DrawUI(offs);

		    if (visible) //draw bounds
		    {
			    for (int i = 0; i < MAX_PX; i++)
			    {
				    for (int j = -2; j < MAX_PY; j++)
				    {
					    Block block = GetBlock(i, j);
					    if (block != null) block.Render(Position);

					    // The falling piece is drawn when the scan reaches its anchor cell, right
					    // after any block there, so it is not drawn while its anchor lies outside
					    // the grid.
					    if (currPiece != null && i == currPiece.px && j == currPiece.py)
					    {
						    currPiece.Render(Position);
					    }
				    }
			    }
		    }

		    foreach (MovieClip mc in this)
		    {
			    mc.Render(Position + offs);
		    }

		    menus.Render(Position + offs);
	    }

    }
}
