/*
 * Shows an inverse as a power layout whose exponent is a minus-one view. It reuses
 * PowerViewBuilder's frame. getArgContainers first makes sure the power holder holds a
 * MinusOneView and then places the single argument in the base holder.
 */
using System.Collections.Generic;
using CSExtension;

namespace FXCore

{

    internal class InverseViewBuilder : PowerViewBuilder
    {
        /// <summary>
        /// If a power view is already present, it is returned instead of adding a second minus-one.
        /// This lets getArgContainers run again on the same view without stacking exponents.
        /// </summary>
        View addPowerMinusOne(ViewModel vmodel)
        {
            if (vmodel.view is PowerView pview)
            {
                if (pview.power == null)
                {
                    var minusOne = new MinusOneView(vmodel);
                    var placeHolder = pview.powerHolder;
                    if (placeHolder != null)
                    {
                        placeHolder.addContent(minusOne);
                        return minusOne;
                    }
                    else
                    {
                        Assert.DebugFalse();
                        return null;
                    }
                }
                else
                {
                    return pview.power;
                }
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args)
        {
            var res = ViewBuilder.emptyContainer();
            if (viewModel.view is PowerView pview)
            {
                // With no arguments nothing is added, not even the minus-one, and the list comes
                // back empty.
                if (!(args.IsEmpty()))
                {
                    if (args.Count == 1)
                    {
                        // Called for its side effect of filling the exponent, and the returned
                        // view is not used.
                        var p = addPowerMinusOne(viewModel);
                        var baseHolder = pview.baseHolder;
                        if (baseHolder != null)
                        {
                            res.Add((baseHolder, null, new List<ViewModel>() { args[0] }));
                        }
                        else
                        {
                            Assert.DebugFalse();
                        }
                    }
                    else
                    {
                        // More than one argument trips the assertion and returns an empty list.
                        Assert.DebugFalse();
                    }
                }
            }
            else
            {
                Assert.DebugFalse();
            }
            return res;
        }

    }

}
