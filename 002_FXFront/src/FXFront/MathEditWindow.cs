/*
 * Connects the generic EditorWindow to the problem-editing screen: it takes its text, width bound
 * and redraw from the owning ProblemEditView, turns key presses and taps into editor events, and
 * relays solver callbacks to the page so it can show or hide its busy indicator or open the
 * result. Each solver override calls the base implementation before notifying the page.
 */
using System.IO;
using Xamarin.Forms;
using FXCore;

namespace FXFront
{
    public class MathEditWindow : EditorWindow
    {
        public readonly ProblemEditView editorView;
        public MathEditWindow(ProblemEditView editorView) : base(editorView, editorView.problemText)
        {
            this.editorView = editorView;
            // Serif text at the device's editor font size, truncated to an int; built once and
            // returned by defaultFontStyle.
            __defaultFontStyle = new FXCore.Font.Style(FXCore.Font.TypeFace.textWithSerif, FXCore.Font.TypeStyle.normal, (int)Platform.device.editorFontSize);
        }

        public override void cancelSolver()
        {
            base.cancelSolver();
        }
        public override double widthBound { get { return editorView.widthBound; } }
        public override FXCore.Font.Style defaultFontStyle { get { return __defaultFontStyle; } }
        readonly FXCore.Font.Style __defaultFontStyle;
        public override StyleSpec.Color forgroundColor { get { return StyleSpec.Color.Black; } }

        public override void refreshDisplay()
        {
            editorView.redraw();
        }
        public void dispatchKeyEvent(Key key)
        {
            // Redraws only when the editor reports that the key changed something.
            if (dispatchEvent(new KeyAction(key, this)))
            {
                refreshDisplay();
            }
        }
        /// <summary>
        /// A tap is sent as a press followed by a release at the same point; only the release's
        /// result decides whether to redraw.
        /// </summary>
        public void dispatchTapEvent(Position pos)
        {
            dispatchEvent(new TouchPressEvent(pos));
            if (dispatchEvent(new TouchReleaseEvent(pos)))
            {
                refreshDisplay();
            }
        }
        public override void solverStarted(Solver.Agent agent)
        {
            base.solverStarted(agent);
            editorView.editPage.onSolverStart();
        }
        public override void solverSuccess(Solver.Agent agent)
        {
            base.solverSuccess(agent);
            
            if (agent.result != null)
            {
                // The result bytes are parsed into solution info; a null parse, like a missing
                // result, is reported to the page as a failure.
                var sinfo = Problem.SolutionInfo.apply(new BinaryStream(new BinaryReader(new MemoryStream(agent.result.data)), agent.result.data.Length), agent.result.returnCode);
                if (sinfo != null)
                {
                    editorView.editPage.onSolverSuccess(sinfo);
                }
                else
                {
                    editorView.editPage.onSolverFail();
                }
            }
            else
            {
                editorView.editPage.onSolverFail();
            }
        }
        public override void solverFailed(Solver.Agent agent)
        {
            base.solverFailed(agent);
            editorView.editPage.onSolverFail();
        }
        public override void solverCanceled(Solver.Agent agent)
        {
            base.solverCanceled(agent);
            editorView.editPage.onSolverCanceled();
        }
    }
}
