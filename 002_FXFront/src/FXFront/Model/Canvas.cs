/*
 * Model for a canvas whose view is a CanvasView. It defines two character commands for showing and
 * hiding a pen tip. Showing parses a point from the stream into a Position and registers itself
 * with the character.
 */
using System.Collections.Generic;

namespace FXCore
{
	public class Canvas: Model
	{
    public Canvas(int modelId = 0): base(modelId) {
    }

    /// <summary>
    /// The new modifier hides an inherited member of the same name.
    /// </summary>
    public new class CanvasCommand: CharacterCommand {
      protected CanvasCommand(Character character): base(character, false) { }
    }
    public class ShowPenTip: CanvasCommand {
			Position __position = default(Position);
			public ShowPenTip(Character character): base(character) { }
			public Position position { get { return this.__position; } }
      public override bool? parseCommand(Character character, Stream stream) {
        // When no point can be read, null is returned and the command is neither filled in nor
        // added.
        if(Reader.readPoint(stream) is var pos && pos != null) {
          (var x, var y) = pos.Value;
          this.__position = new Position(x, y);
          (character as Character).addCommand(this);
          return true;
        } else {
          return null;
        }
      }
      /// <summary>
      /// Reports success without drawing anything itself.
      /// </summary>
      public override bool execute(CharacterRenderer.Context context) {
        return true;
      }
    }
    public class HidePenTip: CanvasCommand {
			public HidePenTip(Character character): base(character) { }
      public override bool execute(CharacterRenderer.Context context) {
        return true;
      }
    }

    public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
    {
      return new CanvasView(viewModel, this);
    }
	}
}
