/*
 * Holds per-run state shared by a renderer and the commands it plays: the window being drawn into,
 * the root view model, inactive characters, and one update record per character. Commands can
 * replace a character's context model, with earlier models kept in replacedModels. They can also
 * claim a loader command and record a child prefix that decides where later child models are
 * inserted.
 */
namespace FXCore {
	using System.Collections.Generic;
	using CSExtension;

	public partial class CharacterRenderer {
		public class Context {
			public readonly CharacterWindow characterWindow;
			public readonly ViewModel characterRoot;
			public readonly List<Character> inactiveCharacters;

			public Character mainCharacter => characterWindow.mainCharacter;
			public Character playScopeCharacter => characterWindow.playScopeCharacter;
			public ContentViewPane contentPane => characterWindow.contentPane;
			public NoteHolder noteHolder => characterWindow.noteHolder;

			public Context(CharacterWindow characterWindow, ViewModel characterRoot,
			List<Character> inactiveCharacters) {
				this.characterWindow = characterWindow;
				this.characterRoot = characterRoot;
				this.inactiveCharacters = inactiveCharacters;
			}

			public virtual bool forRender => false;

			public virtual ViewModel characterRootViewModel {
				get {
					// A null characterRoot falls back to the content pane's root view model.
					return characterRoot ?? this.contentPane.rootViewModel;
				}
			}

			public List<int> inactiveCharacterIds {
				// Builds a new id list on every read, so each isInactiveCharacter check maps the
				// whole list again.
				get { return inactiveCharacters.Map(c => c.id); }
			}

			private Dictionary<Character, CharacterUpdateInfo>
			__characterContexts = new Dictionary<Character, CharacterUpdateInfo>();

			/// <summary>
			/// Creates and stores a record on first use for a character.
			/// </summary>
			private CharacterUpdateInfo getUpdateInfo(Character character) {
				if (__characterContexts.ContainsKey(character)) {
					return __characterContexts[character];
				}
				else {
					var info = new CharacterUpdateInfo(character);
					__characterContexts[character] = info;
					return info;
				}
			}

			/// <summary>
			/// Without a record this returns the character's own model and does not create one.
			/// </summary>
			public Model contextModel(Character character) {
				if (__characterContexts.ContainsKey(character)) {
					return __characterContexts[character].contextModel;
				}
				else {
					return character.getModel();
				}
			}

			public void setContextModel(Character character, Model cmodel) {
				getUpdateInfo(character).contextModel = cmodel;
			}
			/// <summary>
			/// Removes the whole record, including its loader command and replaced-model history.
			/// </summary>
			public void clearContextModel(Character character) {
				if (__characterContexts.ContainsKey(character)) {
					__characterContexts.Remove(character);
				}
			}

			/// <summary>
			/// First writer wins: while a loader command is set, later calls are ignored.
			/// </summary>
			public void setLoaderCommand(Character character, CharacterCommand cmd) {
				if (loaderCommandFor(character) == null) {
					getUpdateInfo(character).loaderCommand = cmd;
				}
			}
			public CharacterCommand loaderCommandFor(Character character) {
				if (__characterContexts.ContainsKey(character)) {
					return __characterContexts[character].loaderCommand;
				}
				else {
					return null;
				}
			}
			/// <summary>
			/// Clears only when cmd is the loader currently held, so one command cannot reset
			/// another's.
			/// </summary>
			public void resetLoaderCommand(Character character, CharacterCommand cmd) {
				__characterContexts.TryGetValue(character, out var info);

				if (info != null && cmd == info.loaderCommand) {
					info.loaderCommand = null;
				}
			}

			//--- CHILDREND (a kind of dirty hack)  ---
			private Dictionary<CharacterCommand, Model>
			__commadChildPrefix = new Dictionary<CharacterCommand, Model>();

			public Model commandChildPrefix(CharacterCommand command) {
				return __commadChildPrefix.ContainsKey(command) ?
					__commadChildPrefix[command] : null;
			}
			/// <summary>
			/// Only the first prefix recorded for a command is kept.
			/// </summary>
			public void setCommandChildPrefix(
			CharacterCommand command, Model model) {
				if (!__commadChildPrefix.ContainsKey(command)) {
					__commadChildPrefix[command] = model;
				}
			}
			/// <summary>
			/// On a command's first call, records the parent's current last child, or null if it
			/// has none, as the prefix and appends the child. Later calls pass that prefix to
			/// addChildModelAfter instead. A null prefix is never stored in a way that changes
			/// this, so those calls append again. Returns false, adding nothing, when the parent
			/// has no view model.
			/// </summary>
			public bool addChildModelFor(
			CharacterCommand command, Model pmodel, Model cmodel) {
				var pvmodel = contentPane.viewModel(pmodel);
				if (pvmodel != null) {
					var prefix = commandChildPrefix(command);
					if (prefix != null) {
						var pvprefix = contentPane.viewModel(prefix);
						if (pvprefix != null && pvmodel.hasChild(pvprefix)) {
							contentPane.addChildModelAfter(pmodel, cmodel, prefix);
						}
						else {
							Assert.DebugFalse();
						}
					}
					else {
						var last = pvmodel.lastChild;
						setCommandChildPrefix(command, model: last != null ? last.model : null);
						contentPane.addChildModel(pvmodel, cmodel);
					}
					return true;
				}
				else {
					return false;
				}
			}
		}

		/// <summary>
		/// Per-character record: the effective context model, the models it replaced, and the
		/// claimed loader command.
		/// </summary>
		public class CharacterUpdateInfo {
			public readonly Character character;
			private Model __contextModel = null;
			public Model contextModel {
				get {
					return __contextModel != null ? __contextModel : character.getModel();
				}
				set {
					// Stores the current effective model before overwriting it, which is the
					// character's own model on the first set.
					__replacedModels.Add(contextModel);
					__contextModel = value;
				}
			}

			private List<Model> __replacedModels = new List<Model>();
			public List<Model> replacedModels {
				get { return __replacedModels; }
			}

			public CharacterCommand loaderCommand { get; set; } = null;

			public CharacterUpdateInfo(Character character) {
				this.character = character;
			}
		}
	}
}
