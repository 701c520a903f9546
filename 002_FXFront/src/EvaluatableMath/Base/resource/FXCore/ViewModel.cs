/*
 * View-building contract that works from a view model. It lists the argument view models, creates
 * a frame view, groups arguments into container view tuples, and finds each argument's view and
 * update target.
 */
using System.Collections.Generic;

namespace FXCore
{
    public interface TViewBuilder
    {
        List<ViewModel> arguments(ViewModel viewModel);
        View createViewFrame(ViewModel viewModel, List<ViewModel> args);
        List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args);
        View getArgView(ViewModel viewModel, ViewModel arg);
        ViewModel argUpdateTarget(ViewModel viewModel, ViewModel arg);
    }
}
