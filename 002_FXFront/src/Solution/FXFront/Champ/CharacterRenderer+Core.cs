/*
 * Builds and indexes the ordered command list for the play-scope character. buildPlayList scans
 * commands once under the main character's content table, merges runs of consecutive pause
 * commands, and then computes the primitive characters, the leaves of the child tree. During the
 * scan, addPlayListFor records each character's own commands and direct child characters.
 * playListFor, subCharactersFor and playHeadSpanFor later read those records.
 */
namespace FXCore {
	using System.Collections.Generic;
	using CSExtension;

	public partial class CharacterRenderer {
		public readonly Context context;

		public CharacterRenderer(Context context) {
			this.context = context;
		}

		public Character mainCharacter => context.mainCharacter;
		public Character playScopeCharacter => context.playScopeCharacter;
		/// <summary>
		/// The play is partial when the play-scope character differs from the main character.
		/// </summary>
		public bool isPartialPlay => mainCharacter != playScopeCharacter;
		public bool isInactiveCharacter(Character c) {
			return context.inactiveCharacterIds.Contains(c.id);
		}

		private List<Character> __primitiveCharacters = null;
		/// <summary>
		/// Only valid after buildPlayList has computed it.
		/// </summary>
		public List<Character> primitiveCharacters {
			get { Assert.Debug(__primitiveCharacters != null);
				return __primitiveCharacters;}
		}

		private List<CharacterCommand> __playList = null;

		public List<CharacterCommand> playList {
			get {
				if (__playList == null) {
					buildPlayList();
				}
				Assert.Debug(__playList != null);
				return __playList;
			}
		}
		public bool playListReady {
			get { return __playList != null; }
		}
		public int playListCount {
			get { return playList.Count; }
		}

		private Dictionary<Character, (List<Character> children, List<CharacterCommand> playList)>
		__characterPlaylist = new Dictionary<
			Character, (List<Character> children, List<CharacterCommand> playList)>();

		/// <summary>
		/// Children are the distinct context characters of plist other than _char, in order of
		/// first appearance; a second call for the same character replaces the entry.
		/// </summary>
		public void addPlayListFor(Character _char, List<CharacterCommand> plist) {
			var children = new List<Character>();
			foreach (var cmd in plist) {
				var cchar = cmd.contextCharacter;
				// invariant .. parent comes before children
				Assert.DebugOnly(_char.isAncestorOf(cchar));
				if (cchar !=  _char && !children.Contains(cchar)) {
					children.Add(cchar);
				}
			}

			__characterPlaylist[_char] = (children, plist);
		}

		public List<CharacterCommand> playListFor(Character _char) {
			if (__playList == null) {
				buildPlayList();
			}
			if (__characterPlaylist.ContainsKey(_char)) {
				return __characterPlaylist[_char].playList;
			}
			else {
				// if playList is built before addPlayList was called.
				return new List<CharacterCommand>();
			}
		}

		/// <summary>
		/// Gives the index of this character's first command in the full playList, and that index
		/// plus the count of plist.Tail(). An empty list gives (0, -1).
		/// </summary>
		public (int start, int end) playHeadSpanFor(Character _char) {
			var plist = playListFor(_char);
			if (plist.IsEmpty()) {
				return (0, -1);
			}

			var head = plist.Head();
			var tail = plist.Tail();

			// let's obtain the end point from playList
			var start = playList.IndexOf(head);
			Assert.Debug(start >= 0);
			return (start, start + tail.Count);
		}
		public List<Character> subCharactersFor(Character _char) {
			if (__playList == null) {
				buildPlayList();
			}
			if (__characterPlaylist.ContainsKey(_char)) {
				return __characterPlaylist[_char].children;
			}
			else {
				Assert.DebugFalse();
				return null;
			}
		}

		public bool isPrimitive(Character _char) {
			// Before the primitives are computed, a character counts as primitive when it has no
			// sub-characters.
			return	__primitiveCharacters != null
				?	__primitiveCharacters.Contains(_char)
				: subCharactersFor(_char).IsEmpty();
		}
		/// <summary>
		/// Recursive: a leaf returns itself, otherwise the children's primitives are joined without
		/// duplicates. If A has children B and C and B has child D, the result is [D, C].
		/// </summary>
		public List<Character> primitiveCharactersFor(Character _char) {
			var children = subCharactersFor(_char);
			if (children.IsEmpty()) {
				return new List<Character>() {_char};
			}
			else {
				return children.Map(c => primitiveCharactersFor(c)).Flatten().FilterUnique();
			}
		}

		public Content.Table contentTable {
			get { return mainCharacter.contentTable; }
		}

		public void buildPlayList() {
			// When two pauses are adjacent the first is dropped, so each run keeps only its last
			// pause: [P, P, P, X] becomes [P, X].
			List<CharacterCommand> __trimConsecutivePauseCommands(List<CharacterCommand> cmds) {
				var tmpCmds = new List<CharacterCommand>();
				var cl = new List<CharacterCommand>(cmds);
				while (cl.NonEmpty()) {
					if (cl.Count >= 2 && cl[0] is PauseCommand && cl[1] is PauseCommand) {
						cl = cl.Drop(1);
					}
					else{
						if (cl.Count >= 1) {
							tmpCmds.Add(cl[0]);
							cl = cl.Drop(1);
						}
					}
				}
				return tmpCmds;
			}

			if (__playList == null) {
				Assert.DebugOnly(mainCharacter.contentTable != null);

				if (contentTable != null) {
					var content = contentTable;
					// The content table stays pushed while commands are scanned and
					// post-processed, and is popped afterwards.
					Content.pushContentTable(content);
					__playList = __trimConsecutivePauseCommands(
						playScopeCharacter.scanCommands(this));

					postProcessPlayList();

					Assert.DebugOnly(__playList != null);

					Content.popContentTable(content);
				}
				else {
					Assert.DebugFalse();
				}
			}
		}
		private void postProcessPlayList() {
			// Runs once per renderer; the primitives must not be computed yet.
			Assert.DebugOnly(__primitiveCharacters == null);
			__primitiveCharacters = primitiveCharactersFor(playScopeCharacter);
			Assert.DebugOnly(__primitiveCharacters != null);
		}
	}
}
