/*
 * Shows a character's whole command list at once instead of animating it. A lazily created
 * CharacterShower renders every command into its SContext. render then rebuilds the view panes
 * through one RenderContext made in the constructor and draws the display pane. A lock flag
 * suppresses the shower call and starts unlocked.
 */
namespace FXCore {
	using CTX = CharacterShower.SContext;

	public class CharacterRendererWindow :
	CharacterWindow, TViewPortScrollable {

		/// <summary>
		/// Defaults to false, so the shower runs unless lockRender has been called.
		/// </summary>
		private bool __renderLoacked;
		public bool renderLoacked {
			get { return __renderLoacked; }
		}
		public void lockRender() {
			__renderLoacked = true;
		}
		public void unlockRender() {
			__renderLoacked = false;
		}

		//--- Context ---
		private CTX __scontext = null;
		private CTX scontext {
			get {
				if (__scontext == null) {
					__scontext = new CTX(this, characterRootViewModel);
				}
				return __scontext;
			}
		}
		/// <summary>
		/// Returning null makes the context fall back to the content pane's root view model.
		/// </summary>
		public virtual ViewModel characterRootViewModel => null;

		//--- Shower ---
		private CharacterShower __shower = null;
		private CharacterShower shower {
			get {
				if (__shower == null) {
					__shower = new CharacterShower(scontext);
				}
				return __shower;
			}
		}

		public override void updateView() {
			if (!__renderLoacked) {
				// The shower does its work only once; later calls return its remembered result.
				Assert.Debug(shower.render(scontext));
			}
			base.updateView();
		}

		public virtual Rect getViewPort  => new Rect(default(Position), default(Size));
		public virtual bool setViewPort(
		double left, double top, double right, double bottom, Margin margin) {
			return false;
		}

		private readonly Display.RenderContext renderContext;

		public CharacterRendererWindow(Character character) :
		base(character, null, Intent.browser) {
			renderContext = new Display.RenderContext(displayPane);
		}

		/// <summary>
		/// Both this call and updateView invoke the shower, but only the first does any work.
		/// </summary>
		public override bool render(DrawContext context) {
			if (!__renderLoacked) {
				shower.render(scontext);
			}

			updateView();
			renderContext.reset(displayPane);
			renderContext.beginRender();
			updateDisplay(renderContext);
			renderContext.endRender();
			displayPane.draw(context);

			return true;
		}
	}
}
