using CSExtension;
using System;

namespace FXCore {
  // GenericFunctor는 tabular, sum, pi 등의 functor가 구현되기 전까지 Functor를 임시로 대체하기 위해서 제공되며, 
  // 궁극적으로는 사용되지 않아야 한다.
  class GenericFunctor : Functor {

    /// <summary>
    /// Lazy creates the single instance on first use. Its default mode lets only one thread run the
    /// factory.
    /// </summary>
    private static readonly Lazy<GenericFunctor> __instance = new Lazy<GenericFunctor>(() => new GenericFunctor());
    public static GenericFunctor Instance => __instance.Value;

    /// <summary>
    /// The view builder adds no overrides, so every view call gets the plain ViewBuilder behaviour.
    /// </summary>
    private GenericFunctor() : base(__ViewBuilder.Instance) {}

    private class __ViewBuilder : ViewBuilder {
      private static readonly Lazy<__ViewBuilder> __viewBuilder = new Lazy<__ViewBuilder>(() => new __ViewBuilder());
      public static __ViewBuilder Instance => __viewBuilder.Value;
    }
  }
}
