/*
 * Lets a player set the rules of a versus race (time limit, objective, target needed to win, bomb
 * attacks and letter set) by editing the shared static VersusRace.matchRules directly. Make builds
 * the item rows. Update reads the first player's buttons and sends left and right to MenuDecrement
 * or MenuIncrement, and A to the selected item's own delegate. Render draws each current value
 * beside its label. The static defaults array keeps the last target chosen for each objective, so
 * switching objectives restores it. In trial mode most rows open an UnlockGameMenu instead, and
 * while buyMenu is set, Update and Render hand off to it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Puzzwords
{
	public class RaceOptionsMenu : Menu
	{
		/// <summary>
		/// These rows are found by reference comparison against SelectedItem in MenuDecrement and
		/// MenuIncrement, so each must be the same instance that Make added to the menu.
		/// </summary>
		protected MenuItem m_timeLimit, m_winCond, m_letters, m_bombAttack, m_needed;
		
		public MenuItem m_play;
		
		// Default values for each win condition (to preserve last user set value)
		static int[] defaults = new int[]{500, 75, 5, 3, 5}; 

		/// <summary>
		/// Built in Make and also called directly from MenuDecrement and MenuIncrement for locked
		/// rows; each call replaces buyMenu with a new unlock menu.
		/// </summary>
		protected EXEC_FUNC showBuy;
		private EXEC_FUNC start_func;
		protected Menu buyMenu;
		
		/// <summary>
		/// Callback for the keyboard prompt opened when the objective lands on SpecialWord; a null
		/// result leaves the current special word unchanged.
		/// </summary>
		private void GetSpecialWord(IAsyncResult result)
		{
			string invalidChars = "";
			string myString = Guide.EndShowKeyboardInput(result);
			if (myString != null)
			{
				string newString = myString.ToUpper();
				bool valid = true;
				// The text is upper-cased first, then every character must be a letter that
				// ArialFont can draw; each failing character is gathered so the popup can list all
				// of them, e.g. "ca7!" gives "CA7!" and reports "7!".
				foreach (char c in newString)
					if (!Char.IsLetter(c) || !Game1.ArialFont.Characters.Contains(c))
					{
						valid = false;
						invalidChars += c;
					}
				if (!valid)
				{
					Game1.Instance.errorPopup = "Invalid character(s):\n" + invalidChars;
					return;
				}
				// Only a 3 to 5 letter word is stored: "CAT" and "HOUSE" are kept, while "AB" or
				// "PUZZLE" leave the old word and show the length popup.
				if (newString.Length <= 5 && newString.Length >= 3)
					VersusRace.matchRules.specialWord = newString;
				else
					Game1.Instance.errorPopup = "Special word must be 3-5 characters in length.";
			}
		}

		/// <summary>
		/// start_func must be set before Make runs, because Make passes it to the Start item.
		/// </summary>
		public RaceOptionsMenu(EXEC_FUNC func)
		{
			start_func = func;
			Make();
		}
		protected virtual void Make()
		{
			// Clearing first lets Make run again, as the unlock menu's callback does, without
			// stacking duplicate rows.
			this.Clear();
			
			text1 = "RACE RULES";

			this.Position = new Vector2(640, 270);

			// Pressing A on this row steps the limit down one minute, wrapping from 1 back to 20,
			// the same as pressing left.
			m_timeLimit = new MenuItem(new Vector2(435, 335), "Time Limit :",
										delegate() {
											VersusRace.matchRules.timeLimit -= TimeSpan.FromMinutes(1);
											if (VersusRace.matchRules.timeLimit < TimeSpan.FromMinutes(1))
												VersusRace.matchRules.timeLimit = TimeSpan.FromMinutes(20);
										},
										this, FontAlignment.Left);
			Add(m_timeLimit);

			// The first callback rebuilds this menu through Make, e.g. after unlocking, and the
			// second only drops buyMenu so Update and Render return to this menu.
			showBuy = new EXEC_FUNC(delegate
			{ // Set up the BUY MENU for trial players
				buyMenu = new UnlockGameMenu(false, false,
					new EXEC_FUNC(delegate { Make(); }),
					new EXEC_FUNC(delegate { buyMenu = null; }));
			});

			// Only unlocked players can test these rules
			if(Guide.IsTrialMode)
			{
				Color orange = new Color(155, 99, 44);
				
				// NOTE: Instead of being editable, they are each static, and all you can do
				// is select and BUY
				// 
				this.m_winCond = new MenuItem(new Vector2(435, 370), "Objective :", showBuy, this, FontAlignment.Left);
				// Locked rows are tinted orange; their delegate is showBuy, so A opens the unlock
				// menu rather than changing a rule.
				m_winCond.color = orange;
				this.Add(m_winCond);	

				m_needed = new MenuItem(new Vector2(435, 405), "Needed To Win :",
											showBuy, this, FontAlignment.Left);
				m_needed.color = orange;
				Add(m_needed);
				
				// Attacks are still swappable
				m_bombAttack = new MenuItem(new Vector2(435, 440), "Bomb Attacks :",
											delegate { VersusRace.matchRules.bombAttacks = !VersusRace.matchRules.bombAttacks; },
											this, FontAlignment.Left);
				Add(m_bombAttack);

				m_letters = new MenuItem(new Vector2(435, 475), "Letter Set :", showBuy, this, FontAlignment.Left);
				m_letters.color = orange;
				Add(m_letters);

			}
			else
			{
				// A press here steps the objective forward through values 0 to 4, wrapping past 4
				// to TotalScore, then loads the remembered target for the new objective.
				m_winCond = new MenuItem(new Vector2(435, 370), "Objective :",
											delegate
												{
												
													VersusRace.matchRules.WinCondition = (VersusRace.WinCondition)((int)VersusRace.matchRules.WinCondition + 1);
													if ((int)VersusRace.matchRules.WinCondition > 4)
														VersusRace.matchRules.WinCondition = VersusRace.WinCondition.TotalScore;
													VersusRace.matchRules.winTarget = 0;
													 if(VersusRace.matchRules.WinCondition == VersusRace.WinCondition.SpecialWord)
													{
														// The keyboard prompt is asynchronous: winTarget is
														// set on the next line straight away, and the word
														// itself only arrives later in GetSpecialWord.
														Guide.BeginShowKeyboardInput(Players.FirstPlayer.input.playerIndex, "Define special word:", "Enter the word to spell: (must be 5 characters or less, containg only letters)", VersusRace.matchRules.specialWord, GetSpecialWord, null);
													}
													// defaults is indexed by the objective's integer
													// value, so it needs one entry for each of the five
													// values 0 to 4.
													VersusRace.matchRules.winTarget = RaceOptionsMenu.defaults[(int)VersusRace.matchRules.WinCondition];
												},
											this, FontAlignment.Left);
				Add(m_winCond);
				m_needed = new MenuItem(new Vector2(435, 405), "Needed To Win :",
											delegate
												{
													
													// Each objective steps down within its own range and
													// wraps at the bottom, e.g. TotalScore 500 minus 500
													// gives 0, which wraps to 2000, so it cycles 2000,
													// 1500, 1000, 500.
													if (VersusRace.matchRules.WinCondition == VersusRace.WinCondition.TotalScore)
													{
														VersusRace.matchRules.winTarget -= 500;
														if (VersusRace.matchRules.winTarget <= 0)
															VersusRace.matchRules.winTarget = 2000;
													}
											        else if(VersusRace.matchRules.WinCondition == VersusRace.WinCondition.TotalWords)
											        {
											            VersusRace.matchRules.winTarget -= 25;
														// TotalWords moves in steps of 25 between 25 and
														// 200; FourLetters, FiveLetters and SpecialWord move
														// by 1 between 1 and 20; any other objective moves
														// by 25 between 25 and 100.
														if (VersusRace.matchRules.winTarget <= 0)
															VersusRace.matchRules.winTarget = 200;
											        }
													else if(VersusRace.matchRules.WinCondition == VersusRace.WinCondition.FiveLetters || VersusRace.matchRules.WinCondition == VersusRace.WinCondition.FourLetters)
													{
														VersusRace.matchRules.winTarget -= 1;
														if (VersusRace.matchRules.winTarget < 1)
															VersusRace.matchRules.winTarget = 20;
													}
													else if(VersusRace.matchRules.WinCondition == VersusRace.WinCondition.SpecialWord)
													{
														VersusRace.matchRules.winTarget -= 1;
														if (VersusRace.matchRules.winTarget < 1)
															VersusRace.matchRules.winTarget = 20;
													}
													else
													{
														VersusRace.matchRules.winTarget -= 25;
														if (VersusRace.matchRules.winTarget <= 0)
															VersusRace.matchRules.winTarget = 100;
													}
													// Storing the new target under the current objective
													// is what lets a later switch back to it restore
													// this value.
													RaceOptionsMenu.defaults[(int)VersusRace.matchRules.WinCondition] = VersusRace.matchRules.winTarget;
												},
											this, FontAlignment.Left);
				Add(m_needed);

				m_bombAttack = new MenuItem(new Vector2(435, 440), "Bomb Attacks :",
											delegate { VersusRace.matchRules.bombAttacks = !VersusRace.matchRules.bombAttacks; },
											this, FontAlignment.Left);
				Add(m_bombAttack);
				
				m_letters = new MenuItem(new Vector2(435, 475), "Letter Set :",
											delegate
												{
													// Letter sets are values 0 to 3; stepping past 3
													// wraps to Easiest.
													VersusRace.matchRules.letters = (VersusRace.LetterSet)((int)VersusRace.matchRules.letters + 1);
													if ((int)VersusRace.matchRules.letters > 3)
														VersusRace.matchRules.letters = VersusRace.LetterSet.Easiest;
												},
											this, FontAlignment.Left);
				Add(m_letters);
			}
			
			// Start runs the function given to the constructor; Update skips the A handling for
			// this row, so starting is left to base.Update.
			m_play = new MenuItem(new Vector2(640, 555), "- Start Game -",
				start_func,
				this, FontAlignment.Center);
			Add(m_play);

			// Circular menu, nothing to set back_Func to except this circular menu nav
			back_Func = new EXEC_FUNC(delegate()
			{
				// Back discards the whole menu stack and opens a fresh main menu instead of
				// returning to a parent.
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.addChild(new MainMenu());
			});
		}

		/// <summary>
		/// Left-press handler that undoes, row by row, what MenuIncrement does, with wrap-around at
		/// both ends of every range.
		/// </summary>
		public virtual void MenuDecrement()
		{
			Sound.Play(Sounds.MenuSelect);
			// Each accepted press sets the wait before the next one and then shortens it by one,
			// so holding a direction repeats faster, down to a one-update delay.
			currDelay = repeatDelay--;
			if (repeatDelay < 1)
				repeatDelay = 1;
			
			// In trial mode, you can't change any of these settings. Anything you click on
			// will just show you the BUY menu
			if (Guide.IsTrialMode && SelectedItem != m_timeLimit && SelectedItem != m_bombAttack)
			{
				// Time limit and bomb attacks stay editable in trial mode; any other selected row
				// opens the unlock menu and changes nothing.
				showBuy();
				return;
			}
			
			if (SelectedItem == m_letters) {
				// Stepping below 0 wraps to Hard, the other end of the range MenuIncrement cycles
				// through.
				VersusRace.matchRules.letters = (VersusRace.LetterSet)((int)VersusRace.matchRules.letters - 1);
				if ((int)VersusRace.matchRules.letters < 0)
					VersusRace.matchRules.letters = VersusRace.LetterSet.Hard;
			}
			
			if (SelectedItem == m_timeLimit)
			{
				// Time limit stays between 1 and 20 minutes: 1 minus 1 wraps to 20.
				VersusRace.matchRules.timeLimit -= TimeSpan.FromMinutes(1);
				if (VersusRace.matchRules.timeLimit < TimeSpan.FromMinutes(1))
					VersusRace.matchRules.timeLimit = TimeSpan.FromMinutes(20);
			}

			if (SelectedItem == m_winCond)
			{
				// Stepping below 0 wraps to SpecialWord, which also opens the keyboard prompt for
				// the word.
				VersusRace.matchRules.WinCondition = (VersusRace.WinCondition)((int)VersusRace.matchRules.WinCondition - 1);
				if ((int)VersusRace.matchRules.WinCondition < 0)
					VersusRace.matchRules.WinCondition = VersusRace.WinCondition.SpecialWord;
				VersusRace.matchRules.winTarget = 0;
				if(VersusRace.matchRules.WinCondition == VersusRace.WinCondition.SpecialWord)
				{
					Guide.BeginShowKeyboardInput(Players.FirstPlayer.input.playerIndex, "Define special word:", "Enter the word to spell: (must be 5 characters or less)", VersusRace.matchRules.specialWord, GetSpecialWord, null);
				}
				VersusRace.matchRules.winTarget = RaceOptionsMenu.defaults[(int)VersusRace.matchRules.WinCondition];
			}

			if (SelectedItem == m_bombAttack)
			{
				VersusRace.matchRules.bombAttacks = !VersusRace.matchRules.bombAttacks;
			}
			if (SelectedItem == m_needed)
			{
				if (VersusRace.matchRules.WinCondition == VersusRace.WinCondition.TotalScore)
				{
					// Decrement wraps at the low end to the top of each range, e.g. TotalWords 25
					// minus 25 gives 0, which wraps to 200.
					VersusRace.matchRules.winTarget -= 500;
					if (VersusRace.matchRules.winTarget <= 0)
						VersusRace.matchRules.winTarget = 2000;
				}
				else if(VersusRace.matchRules.WinCondition == VersusRace.WinCondition.TotalWords)
				{
					VersusRace.matchRules.winTarget -= 25;
					if (VersusRace.matchRules.winTarget <= 0)
						VersusRace.matchRules.winTarget = 200;
				}
				else if(VersusRace.matchRules.WinCondition == VersusRace.WinCondition.FiveLetters || VersusRace.matchRules.WinCondition == VersusRace.WinCondition.FourLetters)
				{
					VersusRace.matchRules.winTarget -= 1;
					if (VersusRace.matchRules.winTarget < 1)
						VersusRace.matchRules.winTarget = 20;
				}
				else if(VersusRace.matchRules.WinCondition == VersusRace.WinCondition.SpecialWord)
				{
					VersusRace.matchRules.winTarget -= 1;
					if (VersusRace.matchRules.winTarget < 1)
						VersusRace.matchRules.winTarget = 20;
				}
				else
				{
					VersusRace.matchRules.winTarget -= 25;
					if (VersusRace.matchRules.winTarget <= 0)
						VersusRace.matchRules.winTarget = 100;
				}
				// Keeps the per-objective memory in step with the value just chosen, as in the A
				// handler built in Make.
				RaceOptionsMenu.defaults[(int)VersusRace.matchRules.WinCondition] = VersusRace.matchRules.winTarget;
			}
		}
		
		/// <summary>
		/// Right-press handler, mirroring MenuDecrement with the opposite step and wrap direction
		/// for every row.
		/// </summary>
		public virtual void MenuIncrement()
		{
			Sound.Play(Sounds.MenuSelect);
			currDelay = repeatDelay--;
			if (repeatDelay < 1)
				repeatDelay = 1;
			
			// In trial mode, you can't change any of these settings. Anything you click on
			// will just show you the BUY menu
			if (Guide.IsTrialMode && SelectedItem != m_timeLimit && SelectedItem != m_bombAttack)
			{
				showBuy();
				return;
			}
			
			if (SelectedItem == m_letters) {
				VersusRace.matchRules.letters = (VersusRace.LetterSet)((int)VersusRace.matchRules.letters + 1);
				if ((int)VersusRace.matchRules.letters > 3)
					VersusRace.matchRules.letters = VersusRace.LetterSet.Easiest;
			}
			
			if (SelectedItem == m_timeLimit)
			{
				// 20 plus 1 exceeds the 20-minute cap and wraps to 1.
				VersusRace.matchRules.timeLimit += TimeSpan.FromMinutes(1);
				if (VersusRace.matchRules.timeLimit > TimeSpan.FromMinutes(20))
					VersusRace.matchRules.timeLimit = TimeSpan.FromMinutes(1);
			}

			if (SelectedItem == m_winCond)
			{
				VersusRace.matchRules.WinCondition = (VersusRace.WinCondition)((int)VersusRace.matchRules.WinCondition + 1);
				if ((int)VersusRace.matchRules.WinCondition > 4)
					VersusRace.matchRules.WinCondition = VersusRace.WinCondition.TotalScore;
				VersusRace.matchRules.winTarget = 0;
				 if(VersusRace.matchRules.WinCondition == VersusRace.WinCondition.SpecialWord)
				{
					Guide.BeginShowKeyboardInput(Players.FirstPlayer.input.playerIndex, "Define special word:", "Enter the word to spell: (must be 5 characters or less)", VersusRace.matchRules.specialWord, GetSpecialWord, null);
				}
				VersusRace.matchRules.winTarget = RaceOptionsMenu.defaults[(int)VersusRace.matchRules.WinCondition];
			}
		
			if (SelectedItem == m_bombAttack)
			{
				VersusRace.matchRules.bombAttacks = !VersusRace.matchRules.bombAttacks;
			}
		
			if (SelectedItem == m_needed)
			{
				if (VersusRace.matchRules.WinCondition == VersusRace.WinCondition.TotalScore)
				{
					// Increment wraps at the high end to the bottom step, e.g. 2000 plus 500 gives
					// 2500, which wraps to 500.
					VersusRace.matchRules.winTarget += 500;
					if (VersusRace.matchRules.winTarget > 2000)
						VersusRace.matchRules.winTarget = 500;
				}
				else if(VersusRace.matchRules.WinCondition == VersusRace.WinCondition.TotalWords)
				{
					VersusRace.matchRules.winTarget += 25;
					if (VersusRace.matchRules.winTarget > 200)
						VersusRace.matchRules.winTarget = 25;
				}
		        else if(VersusRace.matchRules.WinCondition == VersusRace.WinCondition.FiveLetters || VersusRace.matchRules.WinCondition == VersusRace.WinCondition.FourLetters)
		        {
		            VersusRace.matchRules.winTarget += 1;
		            if (VersusRace.matchRules.winTarget > 20)
		                VersusRace.matchRules.winTarget = 1;
		        }
		        else if(VersusRace.matchRules.WinCondition == VersusRace.WinCondition.SpecialWord)
		        {
		            VersusRace.matchRules.winTarget += 1;
		            if (VersusRace.matchRules.winTarget > 20)
		                VersusRace.matchRules.winTarget = 1;
		        }
				else
				{
					VersusRace.matchRules.winTarget += 25;
					if (VersusRace.matchRules.winTarget > 100)
						VersusRace.matchRules.winTarget = 25;
				}
				RaceOptionsMenu.defaults[(int)VersusRace.matchRules.WinCondition] = VersusRace.matchRules.winTarget;
			}
		}

		/// <summary>
		/// While the system guide, such as the keyboard prompt, is showing, no input is read, so
		/// the rules cannot change under an open prompt.
		/// </summary>
		public override void Update()
		{
			if (Guide.IsVisible)
				return;
			// Pass any input to the buy menu while it is active
			if (buyMenu != null)
			{
				// The unlock menu gets input on its own; this menu neither reads buttons nor runs
				// base.Update until buyMenu is cleared.
				buyMenu.Update();
				return;
			}
			
			bool[] curInput = new bool[Input.END];
			// The first player's button array is used as is, so only that player can edit the
			// rules.
			curInput = Players.Instance[0].input.buttons;

			// Left, right and A are only acted on once currDelay has counted down to zero, which
			// paces held buttons.
			if (currDelay == 0)
			{
				if (curInput[Input.LEFT])
					MenuDecrement();
				else if (curInput[Input.RIGHT])
					MenuIncrement();

				// so A toggles it
				if (curInput[Input.A] && SelectedItem != m_play)
				{
					// A runs the row's own delegate, which for editable rows repeats the step
					// MenuIncrement or MenuDecrement would make, e.g. forward for the objective
					// but backward for the time limit.
					SelectedItem.execFunc();
					Sound.Play(Sounds.MenuSelect);
					currDelay = repeatDelay--;
					if (repeatDelay < 1)
						repeatDelay = 1;
				}
			}

			// base.Update runs after the rule changes, whether or not a button was acted on this
			// frame.
			base.Update();
		}

		public override void Render(Vector2 offs)
		{
			// The base menu draws the labels first; the values are then drawn at x 745 on the same
			// rows as their labels (335 time, 370 objective, 405 target, 440 bombs, 475 letters).
			base.Render(offs);

			
			switch (VersusRace.matchRules.WinCondition)
			{
				case VersusRace.WinCondition.TotalScore:
					MovieClip.MyDrawString(font, "- Total Score -", new Vector2(745, 370) + offs, FontAlignment.CenterWidth, Color.White,Vector2.One, Vector2.One * 2);
					break;
				case VersusRace.WinCondition.TotalWords:
					MovieClip.MyDrawString(font, "- Total Words -", new Vector2(745, 370) + offs, FontAlignment.CenterWidth, Color.White,Vector2.One, Vector2.One * 2);
					break;
		        case VersusRace.WinCondition.FourLetters:
					MovieClip.MyDrawString(font, "- 4+ Letter Words -", new Vector2(745, 370) + offs, FontAlignment.CenterWidth, Color.White,Vector2.One, Vector2.One * 2);
					break;
		        case VersusRace.WinCondition.FiveLetters:
					MovieClip.MyDrawString(font, "- 5 Letter Words -", new Vector2(745, 370) + offs, FontAlignment.CenterWidth, Color.White,Vector2.One, Vector2.One * 2);
					break;
		        case VersusRace.WinCondition.SpecialWord:
					// The special word is shown in quotes so the player can see the word the
					// keyboard prompt stored.
					MovieClip.MyDrawString(font, "- Word: \"" + VersusRace.matchRules.specialWord + "\" -", new Vector2(745, 370) + offs, FontAlignment.CenterWidth, Color.White,Vector2.One, Vector2.One * 2);
					break;
			}
			
			switch (VersusRace.matchRules.letters)
			{
				case VersusRace.LetterSet.Easiest:
					MovieClip.MyDrawString(font, "- Easiest -", new Vector2(745, 475) + offs, FontAlignment.CenterWidth, Color.White,Vector2.One, Vector2.One * 2);
					break;
				case VersusRace.LetterSet.Easy:
					MovieClip.MyDrawString(font, "- Easy -", new Vector2(745,475) + offs, FontAlignment.CenterWidth, Color.White,Vector2.One, Vector2.One * 2);
					break;
				case VersusRace.LetterSet.Medium:
					MovieClip.MyDrawString(font, "- Medium -", new Vector2(745,475) + offs, FontAlignment.CenterWidth, Color.White,Vector2.One, Vector2.One * 2);
					break;
				case VersusRace.LetterSet.Hard:
					MovieClip.MyDrawString(font, "- Hard -", new Vector2(745, 475) + offs, FontAlignment.CenterWidth, Color.White,Vector2.One, Vector2.One * 2);
					break;
			}
			
			// TotalMinutes is a double, so a whole limit prints plainly, e.g. "- 5 min -".
			MovieClip.MyDrawString(font, "- " + VersusRace.matchRules.timeLimit.TotalMinutes + " min -", new Vector2(745, 335) + offs, FontAlignment.CenterWidth, Color.White,Vector2.One, Vector2.One * 2);
			// The target is shown as a bare number, whatever objective it applies to.
			MovieClip.MyDrawString(font, "- " + VersusRace.matchRules.winTarget + " -", new Vector2(745, 405) + offs, FontAlignment.CenterWidth, Color.White,Vector2.One, Vector2.One * 2);
			
			if (VersusRace.matchRules.bombAttacks)
				MovieClip.MyDrawString(font, "- ON -", new Vector2(745, 440) + offs, FontAlignment.CenterWidth, Color.White,Vector2.One, Vector2.One * 2);
			else
				MovieClip.MyDrawString(font, "- OFF -", new Vector2(745, 440) + offs, FontAlignment.CenterWidth, Color.White,Vector2.One, Vector2.One * 2);
			
			// Don't RENDER the buyMenu for the AI versions, as the exec_func never changes.
			// Only for offline or online.
			if (buyMenu != null && !(this is RaceAIOptionsMenu) && !(this is NetRaceOptionsMenu))
				buyMenu.Render(Vector2.Zero);
		}
	}
}
