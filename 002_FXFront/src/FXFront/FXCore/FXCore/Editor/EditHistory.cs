/*
 * Keeps a bounded undo stack for the editor. Each EditRecord stores the cursor position before and
 * after one edit, plus what is needed to reverse that edit. Its undo applies the inverse change to
 * a run or to the line container, then puts the cursor back at the earlier position. Each record
 * method in EditHistory reads the editor's old and current cursor positions, so it has to be
 * called after the edit has moved the cursor. addRecord keeps at most 64 records and ignores new
 * records while an undo is running, so edits made by undo itself are never stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSExtension;

namespace FXCore {
	public class EditRecord {
		public readonly EditHistory history;

		// Editor state before this edit.
		public readonly Cursor.Position cursorPosition;
		// Editor state after this edit.
		public readonly Cursor.Position newCursorPosition;

		public EditorWindow editor => history.editor;

		public EditRecord(EditHistory history, Cursor.Position cursorPosition,
		                  Cursor.Position newCursorPosition)
		{
			this.history = history;

			this.cursorPosition = cursorPosition;
			this.newCursorPosition = newCursorPosition;
		}

		/// <summary>
		/// Subclasses override this to reverse their edit and return true on success. The base
		/// version asserts and returns false.
		/// </summary>
		public virtual bool undo() {
			Assert.AbstractMethod();
			return false;
		}

		public virtual bool redo() {
			Assert.TBD(false);
			return false;
		}

		// Edit records.
		public class AddTerm : EditRecord {
			public readonly EditTerm term;

			public AddTerm(EditHistory history, Cursor.Position cursorPosition,
			               Cursor.Position newCursorPosition, EditTerm term)
				: base(history, cursorPosition, newCursorPosition)
			{
				this.term = term;
			}

			public override bool undo() {
				// The check applies only when the term was added within one run; there the cursor
				// must have advanced by exactly one slot, for example from 2 to 3.
				if(cursorPosition.run == newCursorPosition.run) {
					Assert.Debug(cursorPosition.position + 1 == newCursorPosition.position &&
						cursorPosition.run == newCursorPosition.run);
				}
				// The term is removed from the run of the before-position, and then the cursor
				// returns to that position.
				cursorPosition.run.removeTerm(term);
				history.editor.cursor.setPosition(cursorPosition);

				return true;
			}
		}

		public class RemoveTerm : EditRecord {
			public readonly EditTerm term;

			public RemoveTerm(EditHistory history, Cursor.Position cursorPosition,
			                  Cursor.Position newCursorPosition, EditTerm term)
				: base(history, cursorPosition, newCursorPosition)
			{
				this.term = term;
			}

			public override bool undo() {
				// Expects the cursor to have moved back one slot in the same run, for example from
				// 4 to 3. The term is inserted again at index 3, and the cursor is then set back
				// to 4.
				Assert.Debug(cursorPosition.position - 1 == newCursorPosition.position &&
					cursorPosition.run == newCursorPosition.run);
				newCursorPosition.run.insertTerm(term, newCursorPosition.position);
				history.editor.cursor.setPosition(cursorPosition);

				return true;
			}
		}

		// really removeTerms
		public class ClearTerms : EditRecord {
			public readonly List<EditTerm> terms;

			public ClearTerms(EditHistory history, Cursor.Position cursorPosition,
			                  Cursor.Position newCursorPosition, List<EditTerm> terms)
				: base(history, cursorPosition, newCursorPosition)
			{
				this.terms = terms;
			}

			public override bool undo() {
				// After a clear the cursor sits at index 0, so the stored terms are inserted again
				// from index 0 in their original order.
				Assert.Debug(newCursorPosition.position == 0);
				newCursorPosition.run.insertTerms(terms, 0);
				history.editor.cursor.setPosition(cursorPosition);

				return true;
			}
		}

		public class Replace : EditRecord {
			public Replace(EditHistory history, Cursor.Position cursorPosition,
			               Cursor.Position newCursorPosition)
				: base(history, cursorPosition, newCursorPosition)
			{
			}

			public override bool undo() {
				Assert.TBD(false);
				return false;
			}
		}

		public class MoveCursor : EditRecord {
			public MoveCursor(EditHistory history, Cursor.Position cursorPosition,
			                  Cursor.Position newCursorPosition)
				: base(history, cursorPosition, newCursorPosition)
			{}

			public override bool undo() {
				// Only the cursor is restored; the document itself is not changed.
				history.editor.cursor.setPosition(cursorPosition);
				return true;
			}
		}

		public class DeleteLine : EditRecord {
			public readonly EditLine dline;
			public readonly Boolean onTail;

			public DeleteLine(EditHistory history, Cursor.Position cursorPosition,
			                  Cursor.Position newCursorPosition, EditLine dline, Boolean onTail)
				: base(history, cursorPosition, newCursorPosition)
			{ this.dline = dline; this.onTail = onTail; }

			public override bool undo() {
				// The anchor is the line that the cursor moved into after the deletion. onTail is
				// passed straight through to addNewLine.
				EditLine prevLine = newCursorPosition.run.line;
				if(prevLine != null) {
					if(onTail) {
						editor.lineContainer.addNewLine(dline, prevLine, true);
					} else {
						editor.lineContainer.addNewLine(dline, prevLine, false);
					}
					editor.cursor.setPosition(cursorPosition);

					return true;
				} else {
					// A run with no line cannot be restored. Because EditHistory.undo has already
					// removed this record, the edit is lost from history.
					Assert.DebugFalse();
					return false;
				}
			}
		}

		public class AddNewLine : EditRecord {
			public readonly EditLine nline;

			public AddNewLine(EditHistory history, Cursor.Position cursorPosition,
			                  Cursor.Position newCursorPosition, EditLine nline)
				: base(history, cursorPosition, newCursorPosition)
			{ this.nline = nline; }

			public override bool undo() {
				// The cursor is restored only if the container actually removed the line;
				// otherwise the method returns false and the cursor stays where it is.
				if(editor.lineContainer.deleteLine(nline)) {
					editor.cursor.setPosition(cursorPosition);

					return true;
				} else {
					Assert.DebugFalse();
					return false;
				}
			}
		}

		// Apply Calc template to the cursor position.
		public class ApplyTemplate : EditRecord {
			// lines
			public readonly List<EditLine> lines;
			// keep first line
			//
			// 'keepFirstLine == true' means all lines were applied to the current cursor line.
			public readonly Boolean keepFirstLine;

			public ApplyTemplate(EditHistory history, Cursor.Position cursorPosition,
			               Cursor.Position newCursorPosition,
			               List<EditLine> lines,
					       Boolean keepFirstLine)
				: base(history, cursorPosition, newCursorPosition)
			{ this.lines = lines; this.keepFirstLine = keepFirstLine; }

			public override bool undo() {
				// An empty line list is rejected. When keepFirstLine is true, the first line is
				// kept and only its terms are cleared; otherwise it is deleted together with the
				// remaining lines.
				if(lines.Count >= 1) {
					EditLine firstLine = lines.Head();
					List<EditLine> linesExceptFirst = lines.Tail();
					EditLineContainer lineContainer = editor.lineContainer;
					if(keepFirstLine) {
						firstLine.lineRun.clearTerms();
					} else {
						lineContainer.deleteLine(firstLine);
					}
					foreach(EditLine line in linesExceptFirst) {
						lineContainer.deleteLine(line);
					}
					editor.cursor.setPosition(cursorPosition);
					return true;
				} else {
					Assert.DebugFalse();
					return false;
				}
			}
		}
	}


	/* EditHistory */

	public class EditHistory {
		public readonly EditorWindow editor;

		/* records */
		public const Int32 maxRecordCount = 64;
		
		/// <summary>
		/// Oldest record at index 0, newest at the end; undo takes records from the end.
		/// </summary>
		private List<EditRecord> __records = new List<EditRecord>();

		public EditHistory(EditorWindow editor) {
			this.editor = editor;
		}

		/* undo state */
		/* Why __undoing? It is because any EditAction must be combined with at
		 * least two EditRecords so final state does not change without any record.
		 *
		 * undo() directly or indirectly results in several EditActions.
		 * To avoid adding such EditActions again, applying some EditAction
		 * during undo should not add an EditRecord. That's why __undoing
		 * is needed.
		 */
		private Boolean __undoing = false;
		private Boolean undoing => __undoing;

		private Boolean undoable => __records.NonEmpty();

		/// <summary>
		/// When the list is full, index 0 is removed before the new record is added, so the count
		/// never goes above maxRecordCount. For example, 64 records become 63 and then 64 again.
		/// </summary>
		private void addRecord(EditRecord record) {
			if(!undoing) {
				// remove the earliest record if there is full
				if(__records.Count >= maxRecordCount) {
					__records.RemoveAt(0);
				}
				__records.Add(record);
			}
		}

		/// <summary>
		/// Called by Cursor.setPosition when useInterval is true, after the new position has been
		/// stored. If the old and current positions are equal, nothing is recorded and the method
		/// returns false.
		/// </summary>
		public Boolean recordCursorMove() {
			Cursor.Position? oldPos = editor.oldCursorPosition,
			                 curPos = editor.cursorPosition;
			if(oldPos != null && curPos != null) {
				if(curPos != oldPos) {
					addRecord(new EditRecord.MoveCursor(this, oldPos.Value,
						curPos.Value));
					return true;
				} else {
					return false;
				}
			} else {
				Assert.DebugFalse();
				return false;
			}
		}

		/// <summary>
		/// Unlike recordCursorMove, an add in which the cursor did not move counts as a debug
		/// failure. The same pattern is used for removing terms and for adding or deleting lines.
		/// </summary>
		public Boolean recordAddTerm(EditTerm term) {
			Cursor.Position? oldPos = editor.oldCursorPosition,
			                 curPos = editor.cursorPosition;
			if(oldPos != null && curPos != null) {
				if (curPos != oldPos) {
					addRecord(new EditRecord.AddTerm(this, oldPos.Value, curPos.Value,
						term));
					return true;
				}
			}
			Assert.DebugFalse();
			return false;
		}

		public Boolean recordRemoveTerm(EditTerm term) {
			Cursor.Position? oldPos = editor.oldCursorPosition,
			                 curPos = editor.cursorPosition;
			if(oldPos != null && curPos != null) {
				if (curPos != oldPos) {
					addRecord(new EditRecord.RemoveTerm(this, oldPos.Value, curPos.Value,
						term));
					return true;
				}
			} 
			Assert.DebugFalse();
			return false;
		}

		/// <summary>
		/// Unlike the term and line recorders, this method does not check that the cursor moved; it
		/// only needs both positions to be present.
		/// </summary>
		public Boolean recordClearTerms(List<EditTerm> terms) {
			Cursor.Position? oldPos = editor.oldCursorPosition,
			                 curPos = editor.cursorPosition;
			if(oldPos != null && curPos != null) {
				addRecord(new EditRecord.ClearTerms(this, oldPos.Value, curPos.Value,
					terms));
				return true;
			} 
			Assert.DebugFalse();
			return false;
		}

		public Boolean recordAddLine(EditLine nline) {
			Cursor.Position? oldPos = editor.oldCursorPosition,
			                 curPos = editor.cursorPosition;
			if(oldPos != null && curPos != null) {
				if (curPos != oldPos) {
					addRecord(new EditRecord.AddNewLine(this, oldPos.Value, curPos.Value,
						nline));
					return true;
				}
			} 
			Assert.DebugFalse();
			return false;
		}

		// onTail : delete on tail side
		public Boolean recordDeleteLine(EditLine dline, Boolean onTail) {
			Cursor.Position? oldPos = editor.oldCursorPosition,
			                 curPos = editor.cursorPosition;
			if(oldPos != null && curPos != null) {
				if (curPos != oldPos) {
					addRecord(new EditRecord.DeleteLine(this, oldPos.Value, curPos.Value,
						dline, onTail));
					return true;
				}
			}
			Assert.DebugFalse();
			return false;
		}

		public Boolean recordApplyTemplate(List<EditLine> lines, Boolean keepFirstLine) {
			// record should be placed before applying template.
			Cursor.Position? oldPos = editor.oldCursorPosition,
			                 curPos = editor.cursorPosition;
			// As with clearing, the record is added whether or not the cursor has moved.
			if(oldPos != null && curPos != null) {
				addRecord(new EditRecord.ApplyTemplate(this,
					oldPos.Value, curPos.Value, lines, keepFirstLine));
				return true;
			}
			Assert.DebugFalse();
			return false;
		}

		public Boolean undo() {
			if(undoable) {
				// The newest record is taken off the stack before its undo runs. A record whose
				// undo returns false is therefore dropped rather than kept for another try.
				EditRecord record = __records.Last();
				__records.RemoveAt(__records.Count - 1);

				// Assured by CursorPane
				Assert.Debug(!__undoing);

				// Cursor moves and edits made inside record.undo still call the record methods.
				// This flag makes addRecord ignore them until the undo finishes.
				__undoing = true;
				Boolean result = record.undo();
				__undoing = false;

				return result;
			} else {
				return false;
			}
		}

		public Boolean redo() {
			Assert.TBD(false);
			return false;
		}
	}
}
