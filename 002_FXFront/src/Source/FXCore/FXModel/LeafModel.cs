/*
 * Base for models with no children. Unless a builder is passed in, every leaf shares one
 * LeafViewBuilder. It supplies no arguments and hands view creation to the subclass's createView.
 * The builder calls that deal with arguments are not expected for leaves, so each fails a debug
 * assert.
 */
using System.Collections.Generic;
using CSExtension;
using Position = FXCore.Position;

namespace FXCore
{
    public abstract class LeafModel : Model
    {
        static readonly LeafViewBuilder leafViewBuilder = new LeafViewBuilder();

        public LeafModel(int modelId = 0, LeafViewBuilder viewBuilder = null)
            : base(modelId, viewBuilder != null ? viewBuilder : leafViewBuilder)
        {
        }

        public abstract View createView(ViewModel viewModel);

        public class LeafViewBuilder : ViewBuilder
        {
            public LeafViewBuilder() : base()
            {
            }

            public override List<ViewModel> arguments(ViewModel viewModel)
            {
                // A leaf's view model must have no children, so the argument list is always empty.
                Assert.Debug(viewModel.childEmpty);
                return new List<ViewModel>();
            }

            public override View createViewFrame(ViewModel viewModel, List<ViewModel> args)
            {
                Assert.Debug(args.IsEmpty());
                // Hands off to the concrete leaf; a model that is not a LeafModel fails the debug
                // assert and yields null.
                if (viewModel.model is LeafModel v)
                {
                    return v.createView(viewModel);
                }
                else
                {
                    Assert.DebugFalse();
                    return null;
                }
            }

            /// <summary>
            /// Leaves have no argument containers, so reaching this fails the debug assert and
            /// returns an empty list.
            /// </summary>
            public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
            {
                Assert.DebugFalse();
                return new List<(View container, View argView, List<ViewModel> vmodel)>();
            }

            public override View getArgView(ViewModel viewModel, ViewModel arg)
            {
                Assert.DebugFalse();
                return base.getArgView(viewModel, arg);
            }

            public  override ViewModel argUpdateTarget(ViewModel viewModel, ViewModel arg)
            {
                Assert.DebugFalse();
                return null;
            }
        }
    }
}
