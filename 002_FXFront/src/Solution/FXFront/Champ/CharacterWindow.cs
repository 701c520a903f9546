/*
 * Base window tied to one main character and a settable play-scope character, which defaults to
 * the main character when none is given. Its single content pane forms both the pane list and the
 * update list. updateDisplay passes one display context through each pane in update-list order,
 * and subclasses extend that list.
 */
namespace FXCore {
	using System.Collections.Generic;

	public class CharacterWindow : ViewWindow {
		public readonly Character mainCharacter;

		private Character __playScopeCharacter = null;
		public Character playScopeCharacter {
			get {
				return __playScopeCharacter; } set { __playScopeCharacter = value;
			}
		}

		public CharacterWindow(Character mainCharacter, Character initialPlayScope,
		Intent intent) : base(intent) {
			this.mainCharacter = mainCharacter;

			if (initialPlayScope != null) {
				__playScopeCharacter = initialPlayScope;
			}
			else {
				__playScopeCharacter = mainCharacter;
			}
		}

		public override List<ViewPane> viewPanes {
			get { return new List<ViewPane>() { contentPane }; }
		}

		public override List<ViewPane> viewPaneUpdateList {
			get { return new List<ViewPane>() { contentPane }; }
		}

		/// <summary>
		/// Subclasses must override this; the base getter asserts and returns null.
		/// </summary>
		public virtual NoteHolder noteHolder { get {
			Assert.AbstractMethod(); return null; }}

		public void updateDisplay(Display.Context context) {
			foreach (var p in viewPaneUpdateList) {
				p.updateDisplay(context);
			}
		}
	}
}
