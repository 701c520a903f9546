
/*
 * A superscript view whose body and superscript are placeholders, exposing the base and power as
 * the placeholders' contents.
 */
namespace FXCore {

	public class PowerView: SuperScriptView {

		public PowerView(ViewModel vmodel) : base(vmodel.viewPane, vmodel) {
			addBaseHolder(new PlaceholderView(vmodel.viewPane));
			// The power slot uses a nested placeholder, unlike the base.
			addPowerHolder(PlaceholderView.nested(vmodel.viewPane));
		}

		public PlaceholderView baseHolder {
			get {
				return body as PlaceholderView;
			}
		}

		public View base_ {
			get {
				// Null when the base placeholder is missing or holds no content.
				return baseHolder?.content;
			}
		}

		public PlaceholderView powerHolder {
			get {
				return superscript as PlaceholderView;
			}
		}

		public View power {
			get {
				return powerHolder?.content;
			}
		}

		public PowerView addBaseHolder(PlaceholderView holder) {
			Assert.Debug(baseHolder == null);
			addBody(holder);
			return this;
		}

		public PowerView addPowerHolder(PlaceholderView holder) {
			Assert.Debug(powerHolder == null);
			addSuperScript(holder);
			return this;
		}
	}
}
