/*
 * Defines the sine functor as one shared instance. Its view builder prints the name sin, and its
 * edit terms are built by a TrigonometricFunctorTermBuilder given Key.sin.
 */
using CSExtension;

namespace FXCore {
  // ===========================================================
  //
  public class SinFunctor : TrigonometricFunctor {
    private SinFunctor() : 
      base(new TrigonometricFunctor.ViewBuilder(fname: "sin"), new TrigonometricFunctorTermBuilder(Key.sin)) { }

    public static readonly SinFunctor instance = new SinFunctor();
  }
}
