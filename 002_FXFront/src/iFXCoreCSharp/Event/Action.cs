/*
 * Pairs a Key with an EditorWindow as an action in the target event phase.
 */
using System;


namespace FXCore {
    public class KeyAction : Action {

        public readonly Key key;
        public readonly EditorWindow editor;

        public KeyAction(Key key, EditorWindow editor) : base(Event.Phase.target) { this.key = key; this.editor = editor; }

    }

}
