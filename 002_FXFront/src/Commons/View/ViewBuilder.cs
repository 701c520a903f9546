/*
 * Supplies the default steps for turning a ViewModel into a view: which child view models count as
 * its arguments, the frame view built for it, the containers its argument views are placed in, and
 * the view used for each argument. ViewBuilder's methods are virtual, so a subclass can replace
 * any single step. The static argContainer helpers package (container, insert-after view, argument
 * list) tuples in the shape getArgContainers returns. ArgBracketViewBuilder changes only the
 * per-argument step, wrapping an argument's view in a bracket when needBracket says so.
 */
using System.Collections.Generic;

using CSExtension;
using Xamarin.Forms;

namespace FXCore {
	//
	public class ViewBuilder : TViewBuilder {
		protected ViewBuilder() {}
		/// <summary>
		/// The constructor is protected, so outside subclasses this shared instance is the only
		/// plain ViewBuilder available.
		/// </summary>
		public static readonly ViewBuilder defaultBuilder = new ViewBuilder();
		
		// define if this viewModel has some argument(s) to make view on the fly for
		public virtual List<ViewModel> arguments(ViewModel viewModel) {return viewModel.childList;}
		
		//
		public virtual View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
			// createViewFrame must run before the view model has a view; it is the step that
			// supplies one.
			Assert.Debug(viewModel.view == null);
			// Both branches build the same horizontal frame on the view model's pane; an empty
			// argument list only adds a log entry.
			if (arguments(viewModel).NonEmpty()) {
				return new View(viewModel.viewPane, null, Composer.horizontalComposer, null, null, null);
			}
			else {
				Logger.solver("TViewBuilder:: empty arguments(viewModel", false);
				return new View(viewModel.viewPane, null, Composer.horizontalComposer, null, null, null);
			}
		}
	
		//
		public static List<(View cont, View after, List<ViewModel> args)> emptyContainer() { return new List<(View cont, View after, List<ViewModel> args)>();}
		/// <summary>
		/// Wraps the single argument in a one-element list so callers get the same tuple shape as
		/// the list overload.
		/// </summary>
		public static List<(View cont, View after, List<ViewModel> args)> argContainer(View cont, View after, ViewModel arg) { return new List<(View cont, View after, List<ViewModel> args)>{(cont, after, new List<ViewModel>{arg})};}
		public static List<(View cont, View after, List<ViewModel> args)> argContainer(View cont, View after, List<ViewModel> args) { return new List<(View cont, View after, List<ViewModel> args)>{(cont, after, args)};}
		/// <summary>
		/// Each argument gets its own container and insert-after view, giving one tuple per triple
		/// in parameter order.
		/// </summary>
		public static List<(View cont, View after, List<ViewModel> args)> argContainers(
			View cont1, View after1, ViewModel arg1,
			View cont2, View after2, ViewModel arg2) {
			 return new List<(View cont, View after, List<ViewModel> args)>{
				(cont1, after1, new List<ViewModel>{arg1}),
				(cont2, after2, new List<ViewModel>{arg2}),
			};
		 }
		public static List<(View cont, View after, List<ViewModel> args)> argContainers(
			View cont1, View after1, ViewModel arg1,
			View cont2, View after2, ViewModel arg2,
			View cont3, View after3, ViewModel arg3) {
			 return new List<(View cont, View after, List<ViewModel> args)>{
				(cont1, after1, new List<ViewModel>{arg1}),
				(cont2, after2, new List<ViewModel>{arg2}),
				(cont3, after3, new List<ViewModel>{arg3}),
			};
		 }
		public static List<(View cont, View after, List<ViewModel> args)> argContainers(
			View cont1, View after1, ViewModel arg1,
			View cont2, View after2, ViewModel arg2,
			View cont3, View after3, ViewModel arg3,
			View cont4, View after4, ViewModel arg4) {
			 return new List<(View cont, View after, List<ViewModel> args)>{
				(cont1, after1, new List<ViewModel>{arg1}),
				(cont2, after2, new List<ViewModel>{arg2}),
				(cont3, after3, new List<ViewModel>{arg3}),
				(cont4, after4, new List<ViewModel>{arg4}),
			};
		 }
		//
		public virtual List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args) {
			// By default every argument goes into the view model's own view with no insert-after
			// view, so createViewFrame must already have set viewModel.view.
			Assert.Debug(viewModel.view != null);
			return new List<(View cont, View after, List<ViewModel> args)>{(viewModel.view, null, args)};
		}
		//
		public virtual View getArgView(ViewModel viewModel, ViewModel arg) {
			// By default the argument's own view is used unchanged, so the argument must be built
			// before its parent asks for it.
			Assert.Debug(arg.view != null);
			return arg.view;
		}

		//
		public virtual ViewModel argUpdateTarget(ViewModel viewModel, ViewModel arg) {return null;}
	}
	
	//
	public class ArgBracketViewBuilder : ViewBuilder {
		public override View getArgView(ViewModel viewModel, ViewModel arg) {
			Assert.Debug(arg.view != null);
			Assert.Debug(viewModel.hasChild(arg));
			// The update wrapper is fetched before the bracket decision and is only used when a
			// bracket is drawn.
			var wrapper = viewModel.argUpdateWrapper(arg);
			if (needBracket(viewModel, arg)) {
				var ref_view = View.wrapBracket(arg.view, wrapper, null, null);
				return ref_view;
			}
			else {
				var ref_view = arg.view;
				return ref_view;
			}
		}
		/// <summary>
		/// Returning false makes getArgView behave like the base version unless a subclass
		/// overrides this test.
		/// </summary>
		protected virtual bool needBracket(ViewModel viewModel, ViewModel arg) {
			return false;
		}
	}
}
