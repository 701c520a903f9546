/*
 * Steps through a character's command play list with a play head, either playing one command at a
 * time with its on-screen effects or rendering a range of commands silently, and undoes commands
 * to move backwards. play advances by one command. stepForward and playAll render up to the next
 * primitive character boundary or to the end. stepBackward and rewind undo commands in reverse
 * order. Every pass over commands is bracketed by pushing and popping this renderer's content
 * table, and the forRender flag on PContext decides whether commands may touch the focus and
 * marker panes.
 */
using System;
using System.Collections.Generic;

using CSExtension;

using static FXCore.Logger;

namespace FXCore {
	///<summary address="Showto.Things.CharacterPlayer">キャラクタプレーヤ</summary>
	public class CharacterPlayer: CharacterRenderer {
		/// <summary>
		/// Kept with its player type so the step methods can reach the player window's focus,
		/// marker and content panes.
		/// </summary>
		public readonly PContext playerContext;

		public CharacterPlayer(PContext playerContext):base(playerContext) {
			this.playerContext=playerContext;
		}

		/* 再生 */
		public int playHead {get; private set;} = 0;
		/// <summary>
		/// Number of leading commands that play renders in one batch, with forRender set, before it
		/// plays the command at the play head.
		/// </summary>
		private int initialPlayListCount=0;
		public bool playbackError {get; private set;} = false;
		private int mainPlayListCount {get {return this.playListCount;}}
		public bool finished {get {return (playHead>=initialPlayListCount+mainPlayListCount);}}
		public bool finishedAll {get {return playHead>=playListCount;}}
		/// <summary>
		/// Example: playHead 3 of 8 commands gives 37, since 37.5 is truncated; finished forces 100
		/// and Math.Min caps the result.
		/// </summary>
		public int progress {get {return finished? 100:Math.Min(100,(int)(100.0*playHead/playListCount));}}

		/// <summary>
		/// Plays only the command at the play head and advances by one when that command returns
		/// true. A false return leaves the head in place, so the next call retries the same
		/// command; false is also returned once finished.
		/// </summary>
		public bool play(PContext context) {
			bool R=true;
			if (!this.finished && !this.playbackError) {
				Content.pushContentTable(this.contentTable);
				try {
					CharacterCommand command;
					if (playHead<initialPlayListCount) {
						context.setForRender(true);
						var commandsToRender=playList.DropRight(playListCount-initialPlayListCount);
						foreach (var c0 in commandsToRender) {
							c0.play(context);
							playHead+=1;
						}
						context.setForRender(false);
					}

					// Cleared again so the played command always sees forRender false, even when
					// no prefix was rendered, which lets focus and marker commands reach their
					// panes.
					context.setForRender(false);
					command=this.playList[playHead];
					// Published on the context so the command being played can see its own index
					// and itself.
					context.playHead=playHead;
					context.activeCommand=command;
					if (command.play(context)) {
						playHead+=1;
					} else {
						R=false;
					}
				} catch (Exception e) {
					// The exception is logged and swallowed; the play head is not advanced and the
					// content table is still popped below.
					Console.WriteLine($"CharacterPlayer::play execption: {e}");
				}
				Content.popContentTable(this.contentTable);
			} else {
				R=false;
			}
			return R;
		}

		/// <summary>
		/// Calls render instead of play on each command from the play head up to phead, clamped to
		/// the list length, with forRender set so focus and marker commands draw nothing; it
		/// advances the play head as it goes.
		/// </summary>
		private bool renderUntil(PContext context, int phead) {
			int until=Math.Min(playListCount,phead);
			bool R=true;
			Content.pushContentTable(this.contentTable);
			context.setForRender(true);
			try {
				while (playHead<until) {
					playList[playHead].render(context);
					playHead+=1;
				}
			} catch (Exception e) {
				Console.WriteLine($"CharacterPlayer::renderUntil execption: {e}");
			}
			context.setForRender(false);
			Content.popContentTable(this.contentTable);
			return R;
		}

		// 再生ヘッド
		public CharacterCommand? playHeadCommand {
			get {
				// Null once the play head has passed the last command.
				if (playHead>=playListCount) return null;
				return playList[playHead];
			}
		}
		public Character? playHeadCharacter {
			get {
				return playHeadCommand?.contextCharacter;
			}
		}

		/* シークバー */
		private int findForwardPlayHead() {
			// Returns one past the span end of the first primitive character whose span ends at or
			// after playHead+1. With spans (0,3) and (4,9): at playHead 2, 3<=3 gives 4; at
			// playHead 4 the first span is passed and the second gives 10. If no span qualifies,
			// it returns the list length.
			int toPlayHead=-1;
			foreach (var character in primitiveCharacters) {
				var until=playHeadSpanFor(character).Item2;
				if (playHead+1<=until) toPlayHead=until;
				if (toPlayHead>=0) break;
			}
			if (toPlayHead>=0) return toPlayHead+1;
			return playListCount;
		}

		public new bool stepForward(PContext context) {
			if (!this.finished && !this.playbackError) {
				int to=findForwardPlayHead();
				Assert.DebugOnly(playHead<to && !(to>playListCount));
				// Rendering skips focus and marker commands, so focus and markers left by earlier
				// played commands are cleared rather than left stale.
				context.charPlayWindow.focusPane.removeAllFocus();
				context.charPlayWindow.markerPane.removeAllMarkers();
				return renderUntil(context,to);
			}
			return false;
		}

		/// <summary>
		/// Renders the whole remaining list silently, clearing focus and markers first for the same
		/// reason as stepForward.
		/// </summary>
		public new bool playAll(PContext context) {
			if (!this.finished && !this.playbackError) {
				context.charPlayWindow.focusPane.removeAllFocus();
				context.charPlayWindow.markerPane.removeAllMarkers();
				return renderUntil(context,playListCount);
			}
			return false;
		}

		public bool stepBackward(PContext context) {
			// The forStepBrack walk stops at the previous primitive character boundary; 0 only
			// bounds how far it may go.
			return rewindUntil(context,0,forStepBrack:true);
		}

		public bool rewind(PContext context) {
			// Already at the start counts as success here, whereas rewindUntil would return false.
			if (playHead<=0) return true;
			return rewindUntil(context,0);
		}

		/// <summary>
		/// Undoes commands backwards from playHead-1 down to until, then sets the play head just
		/// past the last command still applied. With forStepBrack, the walk stops on the last
		/// command of a primitive character once the first command of some span has been undone.
		/// Example with spans A(0,3), B(4,7) and playHead 8: commands 7 to 4 are undone, 4 sets
		/// beginCommand, and 3 ends A, which stops the walk, so playHead becomes 4.
		/// </summary>
		private bool rewindUntil(PContext context, int until, bool forStepBrack=false) {
			if (playHead>until && !playbackError) {
				bool R=true;
				bool inComplete=true;
				int phead=playHead-1;
				bool beginCommand=false;
				var pane=context.charPlayWindow.contentPane;
				Content.pushContentTable(this.contentTable);
				try {
					while (inComplete && phead>=until) {
						var command=playList[phead];
						var character=command.contextCharacter;
						var (from,to)=this.playHeadSpanFor(character);
						if (forStepBrack && to==phead && beginCommand && isPrimitive(character)) inComplete=false;

						if (inComplete && (from==phead)) beginCommand=true;

						if (inComplete) {
							command.undo(context);
							phead-=1;
						}
					}
				} catch (Exception e) {
					Console.WriteLine($"CharacterPlayer::rewindUntil execption: {e}");
				}
				Content.popContentTable(this.contentTable);

				if (R) {
					var fpane=context.charPlayWindow.focusPane;
					Assert.Debug(fpane!=null);
					if (fpane!=null) fpane.removeAllFocus();
					context.charPlayWindow.markerPane.removeAllMarkers();
					// A character's first command was undone, so the content pane drops its
					// inactive view models.
					if (beginCommand) pane.clearInactiveViewModels();
					Assert.DebugOnly(phead+1<playHead);
					playHead=phead+1;
				}
				return R;
			}
			return false;
		}

		///<summary>プレイヤ用 CharacterShower.SContext</summary>
		public new class PContext : CharacterShower.SContext {
			public readonly CharacterPlayerWindow charPlayWindow;

			public PContext(CharacterPlayerWindow charPlayWindow, ViewModel? characterRoot=null, List<Character>? inactiveCharacters=null):base(charPlayWindow,characterRoot,inactiveCharacters) { // charPlayWindowはCharacterShowerWindowでもある
				this.charPlayWindow=charPlayWindow;
				this.playHead=0;
				this.activeCommand=null;
			}

			private bool __forRender=false;
			/// <summary>
			/// play and renderUntil toggle this flag, and commands read it to tell silent rendering
			/// apart from playing.
			/// </summary>
			public override bool forRender {get {return this.__forRender;}}
			public void setForRender(bool forrender) {this.__forRender=forrender;}

			public int playHead {get; set;}
			public CharacterCommand? activeCommand {get; set;}

			/// <summary>
			/// Both panes read as null while rendering, which is how Focus.showFocus leaves focus
			/// untouched during renders.
			/// </summary>
			public FocusPane?	playerFocusPane {get {return forRender? null:charPlayWindow.playerFocusPane;}}
			public MarkerPane?	markerPane {get {return forRender? null:charPlayWindow.markerPane;}}
		}
	}
}
