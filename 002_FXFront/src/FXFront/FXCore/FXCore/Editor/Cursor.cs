using System;
using CSExtension;

namespace FXCore {
	public class Cursor {
		public readonly CursorPane cursorPane;

		public Cursor(CursorPane cursorPane) {
			this.cursorPane = cursorPane;
		}

		/* position: (run!, position) */
		private Position? __position = null; /* run had better be an uninserted EditTerm */
		public Position? position => __position;

		// Set cursor position.
		// Returns true if the position has changed.
		public bool setPosition(Position pos, bool useInterval = false) {
			Boolean updated = false;
			
			// A null current position always counts as a change, so the first call always stores
			// the position and returns true.
			if (__position == null || __position != pos) {
				__position = pos;
				// The record is taken after the new position is stored, so the history sees it as
				// the current position. Nothing is recorded when the position is unchanged.
				if(useInterval) cursorPane.editor.history.recordCursorMove();
				updated = true;
			}

			// The views are refreshed even when the position did not change.
			cursorPane.cursorView.update();
			cursorPane.deleteLineButton.update();

			return updated;
		}

		// cursor position.
		// part is the part of the field where it is place around.
		// prevTail is only meaningul when the part is .inBetween.
		//   It specifies the cursor is on the prev term tail or
		//   on the next head.
		public struct Position {
			public enum Part {
				inBetween, whole
			}

			public readonly EditTermRun run;
			public readonly int position;
			public readonly Part part;
			public readonly bool prevTail;

			public Position(EditTermRun run,
			                int position,
			                Part part = Part.inBetween,
			                bool prevTail = false)
			{
				this.run = run;
				this.position = position;
				this.part = part;
				this.prevTail = prevTail;
			}

			// when prevTail = false, position == 0
			// when prevTail = true, position == run.numberOfTerms
			public static Position whole(EditTermRun run, int position, bool prevTail = false) {
				return new Position(run, position, Part.whole, prevTail);
			}

			public override bool Equals(object o) {
				if(o is Position) {
					Position other = (Position)o;
					return (this == other);
				} else {
					return false;
				}
			}

			public override int GetHashCode() {
				return run.GetHashCode() ^
				       position.GetHashCode() ^
				       part.GetHashCode() ^
				       prevTail.GetHashCode();
			}

			public static bool operator==(Position left, Position right) {
				// run is compared by reference. Equal-looking runs that are different objects give
				// different positions.
				return ((object)left.run == (object)right.run &&
				        left.position == right.position &&
				        left.part == right.part &&
				        left.prevTail == right.prevTail);
			}

			public static bool operator!=(Position left, Position right) {
				return (!(left == right));
			}
		}
	}
}
