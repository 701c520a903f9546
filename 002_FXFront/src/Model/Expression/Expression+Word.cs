/*
 * Variable expression for a whole word. The raw name stays in vtext, where the base class uses it
 * for edit terms and comparison. The displayed name is the localized form, with "determinant"
 * shortened to "det", drawn with 0.3 em margins on each side.
 */
using CSExtension;
using System.Collections.Generic;

namespace FXCore {

  public class WordExpression: VariableExpression {
    public readonly string name;

    public WordExpression(string _name)
      : base(valueType: ValueType.typeNumberValue, character: ' ', fontSymbol: Font.Symbol.symbolUndefined, vtext: _name) {
      string str = Localization.str(_name);

      if(str == "determinant")
        str = "det";
      this.name = str;
    }

    override protected View createView(ViewModel viewModel) {
      return ExpressionView.textVar(viewModel, name, new Margin.Spec(
        left: new Measure.Unit.Em(0.3), right: new Measure.Unit.Em(0.3)));
    }

    override protected List<EditTerm> buildEditTerms() {
      return base.buildEditTerms();
    }
  }

}
