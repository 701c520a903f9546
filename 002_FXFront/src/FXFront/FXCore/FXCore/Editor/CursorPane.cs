/*
 * Lazily creates and caches the cursor, its view, the delete-line button and the root container,
 * each built on first access. updateView attaches the cursor view and the button to the root only
 * if they are not already there, then measures and lays out the tree. Pausing and resuming are
 * passed on to the cursor view's timer.
 */
using CSExtension;


namespace FXCore {
	/* CursorPane */
	public class CursorPane : ViewPane {
		public readonly EditorWindow editor;

		private ViewPane.RootView __rootView = null;
		public override ViewPane.RootView rootView => (__rootView != null) ?
			__rootView : (__rootView = new CursorView.Container(this));

		private Cursor __cursor = null;
		/// <summary>
		/// The cursor view and the delete-line button both read this property, so all of them share
		/// one Cursor instance.
		/// </summary>
		public Cursor cursor => (__cursor != null) ? __cursor : (__cursor = new Cursor(this));

		private CursorView __cursorView = null;
		public CursorView cursorView => (__cursorView != null) ? __cursorView :
			(__cursorView = new CursorView(this, cursor));

		private DeleteLineButtonView __deleteLineButton = null;
		public DeleteLineButtonView deleteLineButton =>
			__deleteLineButton ??
			(__deleteLineButton = new DeleteLineButtonView(this, cursor));

		public Cursor.Position? cursorPosition { get { return cursor.position; } }


		public CursorPane(EditorWindow editor) : base(editor) {
			this.editor = editor;

			// Created once here; updateView resets and reuses it instead of allocating a new
			// context each time.
			__lcontext = new Layout.Context(this);
		}

		private Layout.Context __lcontext = null;

		public override void updateView() {
			if(!(rootView.hasChild(cursorView))) {
				rootView.addChild(cursorView);
			}

			if(!(rootView.hasChild(deleteLineButton))) {
				rootView.addChild(deleteLineButton);
			}

			// Measuring must come before layout, because layout uses the sizes that measuring
			// produced.
			__lcontext.reset(this);
			rootView.layoutable.measure(__lcontext);
			rootView.layoutable.layout(__lcontext);
		}

		public override void updateDisplay(Display.Context context) {
			base.updateDisplay(context);
		}

		public void pauseCursorUpdate() {
			cursorView.pauseUpdate();
		}

		public void resumeCursorUpdate() {
			cursorView.resumeUpdate();
		}
	}
}
