/*
 * Leaf expression for a literal number, stored as a long value plus a fractionDigits count. It
 * draws itself through ExpressionView.number. Its edit terms are rebuilt as the key presses that
 * would type the text Number.makeString produces.
 */
using CSExtension;
using System.Collections.Generic;

namespace FXCore {

  public class NumberExpression: LeafExpression {
    public readonly long value; 
    public readonly int fractionDigits;

    public static NumberExpression unapply(ViewModel viewModel) {
      return viewModel.model as NumberExpression;
    }

    public NumberExpression(long value, int fractionDigits = 0)
      : base(Type.typeNumber, ValueType.typeNumberValue) {
      this.value = value;
      this.fractionDigits = fractionDigits;
    }

    override protected View createView(ViewModel viewModel) {
      return ExpressionView.number(viewModel, value, fractionDigits);
    }

    /// <summary>
    /// The sign tests look only at value, so zero is neither positive nor negative.
    /// </summary>
    public bool isPositive => value > 0;
    public bool isNegative => value < 0;
    public bool isMunsOne  => value == -1 && fractionDigits == 0;

    #region EditTerm
    override protected List<EditTerm> buildEditTerms() {
      var terms = new List<EditTerm>();
      // Number.makeString decides the text, and each accepted character becomes exactly one key
      // term.
      foreach(char c in Number.makeString(value, fractionDigits).ToCharArray()) {
        switch(c) {
          case '-': terms.Add(EditKeyTerm.apply(MathKey.MinusKey));        break;
          case '.': terms.Add(EditKeyTerm.apply(PunctuatioKey.DotKey));    break;
          case '0': terms.Add(EditKeyTerm.apply(Key.zero));                break;
          case '1': terms.Add(EditKeyTerm.apply(Key.one));                 break;
          case '2': terms.Add(EditKeyTerm.apply(Key.two));                 break;
          case '3': terms.Add(EditKeyTerm.apply(Key.three));               break;
          case '4': terms.Add(EditKeyTerm.apply(Key.four));                break;
          case '5': terms.Add(EditKeyTerm.apply(Key.five));                break;
          case '6': terms.Add(EditKeyTerm.apply(Key.six));                 break;
          case '7': terms.Add(EditKeyTerm.apply(Key.seven));               break;
          case '8': terms.Add(EditKeyTerm.apply(Key.eight));               break;
          case '9': terms.Add(EditKeyTerm.apply(Key.nine));                break;
          // Any character other than minus, dot or a digit fires a debug assertion and adds no
          // term.
          default:
            Assert.DebugFalse();
            break;
        }
      }
      return terms;
    }
    #endregion
    /// <summary>
    /// Both value and fractionDigits must match, so the same long with different fraction digits is
    /// a different node.
    /// </summary>
    override public bool sameNode(Model other) {
      var rhs = other as NumberExpression;
      return rhs != null && value == rhs.value && fractionDigits == rhs.fractionDigits; 
    }
  }
}
