/*
 * Leaf expression for a real number, kept as a sign flag, a base string and a power of ten. It
 * renders the base, with a leading minus when basePositive is false. When power is non-zero it
 * adds a trailing x and 10 with the power as superscript.
 */
using CSExtension;
using System;
using System.Collections.Generic;

namespace FXCore {

  public class RealExpression : LeafExpression {
    public string _base { get; private set; }
    public readonly bool basePositive;
    public readonly int power;

    public RealExpression(bool basePositive, string _base, int power)
      : base(Type.typeReal, ValueType.typeNumberValue) {
      this.basePositive = basePositive;
      this._base        = _base;
      this.power        = power;
    }

    override protected View createView(ViewModel viewModel) {
      var horz = ExpressionView.horzBox(viewModel);
      horz.measureSpec.fontStyle = new Font.Style(Font.TypeFace.expressionNonSerif);
      if(!basePositive)
        horz.addChild(new TextView(viewModel, "-", ExpressionView.EMargin.leftRight(0.15)));
      horz.addChild(new TextView(viewModel, _base));
      if(power != 0) { // base 뒤에 x10^n 을 표시한다
        horz.addChild(new TextView(viewModel, "x", ExpressionView.EMargin.leftRight(0.15)));
        // A negative power is shown as "-" followed by its absolute value. For power = -3 the
        // superscript reads -3. When power is 0, the whole x10 part is left out.
        var power = 
          this.power > 0 ? new TextView(viewModel, this.power.ToString()) 
        : new TextView(viewModel, "-" + Math.Abs(this.power).ToString());
        var sup = new SuperScriptView(viewModel);
        sup.addBody(new TextView(viewModel, "10"));
        sup.addSuperScript(power);
        horz.addChild(sup);
      }
      return horz;
    }
    #region EditTerm
    override protected List<EditTerm> buildEditTerms() {
      Assert.DebugFalse();
      return null;
    }
    #endregion
    /// <summary>
    /// Bases are compared as strings, so differently written forms of the same number count as
    /// different nodes.
    /// </summary>
    override public bool sameNode(Model other) {
      var rhs = other as RealExpression;
      return rhs != null && basePositive == rhs.basePositive && _base == rhs._base && power == rhs.power;
    }
  }

}
