/*
 * Renders every command in the play list in one pass under the content table, and remembers that
 * it did, so later render calls return true without rendering again. SContext reports forRender as
 * true and replaces a null inactive-character list with an empty one.
 */
namespace FXCore {
	using System.Collections.Generic;
	using CTX = CharacterShower.SContext;

	public class CharacterShower : CharacterRenderer {
		public readonly CTX showerContext;

		public CharacterShower(CTX showerContext) : base(showerContext) {
			this.showerContext =showerContext;
		}

		private bool __rendered = false;
		public bool render(CTX context) {
			if (!__rendered) {
				var stat = true;

				Content.pushContentTable(contentTable);

				var plist = playList;
				// The context argument is passed to each command; it is not the showerContext
				// given to the constructor.
				for (int i = 0, count = plist.Count; i < count;i++) {
					plist[i].render(context);
				}

				Content.popContentTable(contentTable);

				__rendered = stat;
			}

			return __rendered;
		}

		public class SContext : CharacterRenderer.Context {
			public SContext(CharacterWindow charWindow, ViewModel characterRoot = null,
			List<Character> inactiveCharacters = null) :
			base(charWindow, characterRoot,
				inactiveCharacters != null ? inactiveCharacters : new List<Character>()) {
			}

			public override bool forRender => true;
		}
	}
}
