/*
 * Leaf expression for a variable, shown as a font symbol, a text label or a single character, in
 * that order of priority. The same priority chooses its edit term: a symbol key, an alphabet key
 * for the character, or a phrase term for the text.
 */
using System.Collections.Generic;

namespace FXCore {

  public class VariableExpression: LeafExpression {

    public readonly Font.Symbol fontSymbol;
    public readonly string vtext;
    public char _char { get; private set; }

    public static VariableExpression unapply(ViewModel viewModel) {
      return viewModel.model as VariableExpression;
    }

    public VariableExpression(ValueType valueType, char character, Font.Symbol fontSymbol, string vtext)
      : base(Type.typeVariable, valueType) {
      this._char      = character;
      this.fontSymbol = fontSymbol;
      this.vtext      = vtext;
    }
    public VariableExpression(char _char, Font.Symbol fontSymbol = Font.Symbol.symbolUndefined, string symbolText = "", ValueType valueType = ValueType.typeNumberValue) 
      : this(valueType, _char, fontSymbol, symbolText) { }

    override protected View createView(ViewModel viewModel) {
      if(fontSymbol != Font.Symbol.symbolUndefined)
        return ExpressionView.symbolVar(viewModel, fontSymbol);
      else if(vtext != "") {
        // Two text values are special: "empty" draws a single space, and "cdots" draws spaced
        // dots. Any other text is drawn as given.
        if(vtext == "empty")
          return ExpressionView.textVar(viewModel, " ");
        else if(vtext == "cdots")
          return ExpressionView.textVar(viewModel, "  ...  ");
        else 
          return ExpressionView.textVar(viewModel, vtext);
      }
      else
        return ExpressionView.charVar(viewModel, _char);
    }

    override protected List<EditTerm> buildEditTerms() {
      // A symbol with no editor key fires a debug assertion and yields null.
      if(fontSymbol != Font.Symbol.symbolUndefined) {
        var k = Font.key(fontSymbol);
        if(k != null)
          return new List<EditTerm>{EditKeyTerm.apply(k)};
        else  {
          Assert.DebugFalse();
          return null;
        }
      }
      else if(vtext == "")
        return new List<EditTerm>{EditKeyTerm.apply(AlphabetKey.make(_char))};
      else
        return new List<EditTerm>{new EditPhraseTerm(PhraseKey.apply(vtext))};
    }

    /// <summary>
    /// Identity uses the text when this variable has one, otherwise the character. fontSymbol and
    /// valueType are not compared.
    /// </summary>
    override public bool sameNode(Model other) {
      return (other is VariableExpression rhs) ? 
          (vtext != "" ? vtext == rhs.vtext : _char == rhs._char) 
        : false;
    }
  }
}
