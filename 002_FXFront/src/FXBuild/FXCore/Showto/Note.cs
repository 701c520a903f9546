/*
 * Holds an annotation tied to a target view model, plus the show and hide commands that drive the
 * context's note holder. Note commands are renderable and do not check forRender, so they run both
 * when rendering and when playing. Each expects exactly two parameter models: the note content,
 * then its target. A target without a view model is recorded as skipped on show, and later hide
 * and undo calls for that target do nothing.
 */
using CSExtension;

using static FXCore.Logger;

namespace FXCore {
	///<summary>注釈</summary>
	public class Note {
		/// <summary>
		/// The target is held through a pointer, and target reads it back through that pointer, so
		/// it may be null.
		/// </summary>
		public readonly ViewModel.Pointer pointer;
		public readonly Model model;
		public readonly Paragraph contentModel;

		public Note(ViewModel target, Model content) {
			pointer=new ViewModel.Pointer(target);
			model=content;
			// Content that is not a Paragraph is wrapped in a new Paragraph(0), so contentModel is
			// always a Paragraph while model keeps the original.
			if (content is Paragraph P) {
				contentModel=P;
			} else {
				P=new Paragraph(0);
				P.addChild(content);
				contentModel=P;
			}
		}

		public ViewModel? target {
			get {return pointer.viewModel;}
		}

		public (ViewModel,int)? derivationLine {get; set;}

		//[コマンド]

		public class NoteCommand : CharacterCommand {
			protected NoteCommand(Character character):base(character) {
			}

			public override bool renderable {
				get {return true;}
			}

		}

		///<summary>注釈表示コマンド</summary>
		public class ShowNoteCommand : NoteCommand {
			public ShowNoteCommand(Character character):base(character) {
			}

			public override bool execute(CharacterRenderer.Context context) {
				if (context.noteHolder is NoteHolder noteHolder) {
					var parameters=this.parameterModels(context);
					if (parameters.Count==2) {
						var note=parameters[0];
						var target=parameters[1];
						if (context.contentPane.viewModel(target) is ViewModel targetViewModel) {
							noteHolder.showNote(new Note(target:targetViewModel,content:note));
						} else {
							// skipNote records the target so that the matching hide and both undo
							// methods leave it alone.
							noteHolder.skipNote(target);
						}
					} else {
						Assert.DebugFalse();
						return false;
					}
				} else {
				    Logger.player("ShowNoteCommand:: noteHolder == null");
				    return false;
				}
				return true;
			}

			/// <summary>
			/// Undo does nothing when the parameter count is not 2, unlike execute, which reports
			/// false.
			/// </summary>
			public override void undo(CharacterRenderer.Context context) {
				if (context.noteHolder is NoteHolder noteHolder) {
					var parameters=this.parameterModels(context);
					if (parameters.Count==2) {
						var note=parameters[0];
						var target=parameters[1];
						if (!noteHolder.isSkipedNote(target)) {
							noteHolder.undoShowNote(note);
						}
					}
				} else {
				    Logger.player("ShowNoteCommand:: noteHolder == null");
				}
			}
		}

		///<summary>注釈非表示コマンド</summary>
		public class HideNoteCommand : NoteCommand {
			public HideNoteCommand(Character character):base(character) {
			}

			public override bool execute(CharacterRenderer.Context context) {
				if (context.noteHolder is NoteHolder noteHolder) {
					var parameters=this.parameterModels(context);
					if (parameters.Count==2) {
						var note=parameters[0];
						var target=parameters[1];
						if (!noteHolder.isSkipedNote(target)) {
							// The target was not skipped when the note was shown, so a missing
							// view model at this point is reported as a failure.
							if (context.contentPane.viewModel(target) is ViewModel targetViewModel) {
								noteHolder.hideNote(targetViewModel,note);
							} else {
								Assert.DebugFalse();
								return false;
							}
						}
					} else {
						Assert.DebugFalse();
						return false;
					}
				} else {
				    Logger.player("HideNoteCommand:: noteHolder == null");
				    return false;
				}
				return true;
			}

			public override void undo(CharacterRenderer.Context context) {
				if (context.noteHolder is NoteHolder noteHolder) {
					var parameters=this.parameterModels(context);
					if (parameters.Count==2) {
						var note=parameters[0];
						var target=parameters[1];
						if (!noteHolder.isSkipedNote(target)) {
							noteHolder.undoHideNote(note);
						}
					}
				} else {
				    Logger.player("HideNoteCommand:: noteHolder == null");
				}
			}
		}

	}
}
