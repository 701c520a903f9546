/*
 * Turns focus show and hide commands into changes on the player's focus pane. While the context is
 * rendering, each command does nothing. Otherwise it evaluates its parameter expressions as models
 * and passes them to showFocus or hideFocus, which wrap each model in a new Focus. A command
 * reports false when the context is not a player context or it has no parameters.
 */
using System.Collections.Generic;
using CSExtension;

using static FXCore.Logger;

namespace FXCore {
	///<summary address="Showto.Things.Focus">フォーカス: ドキュメントペインでアクティブになっているオブジェクト</summary>
	public class Focus {
		public readonly Model model;

		public Focus(Model model) {
			this.model=model;
		}

		///<summary address="Showto.Protocols.CanFocus.showFocus">コマンドフォーカス表示: targets で指定したモデルにフォーカスする</summary>
		public static void showFocus(CharacterPlayer.PContext context, List<Model> targets) {
			// An empty target list changes nothing, and so does a null pane while rendering.
			if (targets.Count>=1) {
				var model=targets[0];
				var fpane=context.playerFocusPane;
				if (fpane!=null) {
					// With one target and exactly one existing focus view, the focus is moved with
					// setFocusTarget instead of being rebuilt, and only if the model has a view
					// model in the content pane. Any other case clears all focus and adds one
					// Focus per target.
					if (targets.Count==1 && fpane.focusViews.Count==1) {
						if (context.contentPane.viewModel(model)!=null) fpane.setFocusTarget(new Focus(model));
					} else {
						fpane.removeAllFocus();
						fpane.addFocus(targets.Map(m => (new Focus(m))));
					}
				}
			}
		}

		///<summary address="Showto.Protocols.CanFocus.hideFocus">コマンドフォーカス解除
		///<list type="bullet">
		///<item/>targetsで指定したモデルのフォーカスを解除する.
		///<item/>targetsが空の場合にはフォーカスをもつ全てのモデルのフォーカスを解除する.
		///</list></summary>
		public static void hideFocus(CharacterPlayer.PContext context, List<Model> targets) {
			var fpane=context.playerFocusPane;
			if (fpane!=null) {
				// HideCommand never reaches the empty-list branch, because it returns false on
				// empty parameters first.
				if (targets.NonEmpty()) {
					fpane.removeFocus(targets.Map(m => (new Focus(m))));
				} else {
					fpane.removeAllFocus();
				}
			}
		}

		//[実装クラス]

		public class FocusCommand : CharacterCommand {
			protected FocusCommand(Character character):base(character,false) {}
		}

		///<summary address="Showto.Protocols.CanFocus.showFocus">フォーカス表示コマンド</summary>
		public class ShowCommand : FocusCommand {
			public ShowCommand(Character character):base(character) {}

			public override bool execute(CharacterRenderer.Context context) {
				// While rendering, it returns true without touching the focus, so the command
				// still counts as done.
				if (!context.forRender) {
					if (context is CharacterPlayer.PContext pcontext) {
						var targets=this.parameterExpressions(context);
						if (targets.NonEmpty()) {
							Focus.showFocus(pcontext,targets.Map(e => (Model)e));
						} else {
							Assert.DebugFalse();
							return false;
						}
					} else {
						Assert.DebugFalse();
						return false;
					}
				}
				return true;
			}
		}
		///<summary address="Showto.Protocols.CanFocus.hideFocus">フォーカス非表示コマンド</summary>
		public class HideCommand : FocusCommand {
			public HideCommand(Character character):base(character) {}

			public override bool execute(CharacterRenderer.Context context) {
				if (!context.forRender) {
					if (context is CharacterPlayer.PContext pcontext) {
						var targets=this.parameterExpressions(context);
						if (targets.NonEmpty()) {
							Focus.hideFocus(pcontext,targets.Map(e => (Model)e));
						} else {
							Assert.DebugFalse();
							return false;
						}
					} else {
						Assert.DebugFalse();
						return false;
					}
				}
				return true;
			}
		}
	}
}
