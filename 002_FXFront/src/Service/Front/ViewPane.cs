/*
 * Keeps the model-to-ViewModel registry for one pane of a ViewWindow and applies structural edits
 * to the tree: adding, removing, inserting before or after, moving and replacing children. Each
 * edit looks up the view models, changes the parent's child list, then invalidates the affected
 * children. The root is a RootModel created on first access, whose view model and RootView are
 * also created lazily; the RootView's displayer maps it to a DisplayPane.RootContainer. A list of
 * deleted root views lets callers ask whether a view or model still belongs to the live tree.
 * ContentViewPane gives the concrete root on the Content layer and implements updateView as
 * refresh, then measure, then layout.
 */
using System.Collections.Generic;
using System;
using System.Linq;

using CSExtension;
using Xamarin.Forms;

namespace FXCore {
	public class ViewPane {
		//
		public ViewPane(ViewWindow viewWindow) {
			// Reading nextViewPaneIndex advances the shared counter before returning it, so the
			// first pane gets 1 and every read uses up a number.
			viewPaneIndex = ViewPane.nextViewPaneIndex;
			this.viewWindow = viewWindow;
		}
		
		//
		public readonly ViewWindow viewWindow;
		public View.Context viewContext {get {return viewWindow.viewContext;}}
		
		//
		public readonly int  viewPaneIndex;
		private static int __nextViewPaneIndex = 0;
		public static int nextViewPaneIndex {get {__nextViewPaneIndex++; return __nextViewPaneIndex;}}
		
		//
		public double widthBound {get {return viewWindow.widthBound;}}
		public virtual Font.Style defaultFontStyle {get {return viewWindow.defaultFontStyle;}}
		public StyleSpec.Color forgroundColor {get {return viewWindow.forgroundColor;}}
		
		//
		public Size measuredSize {get {return rootView.size;}}
		
		//
		private Dictionary<Model, ViewModel> __viewModels = new Dictionary<Model, ViewModel>();
		private List<View> __deletedViews = new List<View>();
		public void addDeletedView(View view) {
			// Adding a view twice fails a debug assertion and leaves one entry.
			if (!__deletedViews.Contains(view)) {
				__deletedViews.Add(view);
			}
			else {
				Assert.DebugFalse();
			}
		}
		public void removeDeletedView(View view) {
			if (__deletedViews.Contains(view)) {
				__deletedViews.Remove(view);
			}
		}
		public bool isDeletedRootView(View view) {return __deletedViews.Contains(view);}
		/// <summary>
		/// A view counts as deleted when its root is in the list, so deleting a root marks its
		/// whole subtree.
		/// </summary>
		public bool isDeletedView(View view) {return isDeletedRootView(view.root);}
		public bool isDeletedModel(Model model) {
			View view = this.viewFor(model);
			// A model counts as deleted when it has no view, because it has no view model or its
			// view model's view is null, or when that view is deleted.
			return view == null || isDeletedView(view);
		}
		/// <summary>
		/// A view is active only if its root is the current rootView; this read creates the root
		/// model if needed.
		/// </summary>
		public bool isActiveView(View view) {return view.root == rootView;}
		public bool isInactiveView(View view) {return !isActiveView(view);}
		
		//
		public ViewModel viewModel(Model model) {
			ViewModel viewModel = null;
			// Unknown models and models whose entry was cleared to null both give null.
			if (__viewModels.TryGetValue(model, out viewModel)) {
				return viewModel;
			}
			return null;
		}
		
		//
		public void addViewModel(ViewModel vmodel) {
			// Each model may be registered once; a second registration fails the debug check and
			// then overwrites the entry.
			Assert.Debug(this.viewModel(vmodel.model) == null);
			__viewModels[vmodel.model] = vmodel;
		}
		
		//
		public View viewFor(Model model) {
			ViewModel vmodel = this.viewModel(model);
			if (vmodel != null) {
				return vmodel.view;
			}
			return null;
		}
		
		//
		public void clearInactiveViewModels() {
			ViewModel rvmodel = rootViewModel;
			List<Model> models = new List<Model>();
			// Keys are collected first and set to null in a second pass so the dictionary is not
			// changed while it is enumerated; keys stay in it with null values.
			foreach (var dmy in __viewModels) {
				Model model = dmy.Key;
				ViewModel vmodel = viewModel(model);
				if (vmodel == null || vmodel.root != rvmodel) {
					models.Add(model);
				}
			}
			foreach (var model in models) {
				__viewModels[model] = null;
			}
		}
		public void clearInactiveModel(Model model) {
			ViewModel vmodel = viewModel(model);
			if (vmodel != null) {
				clearInactiveViewModel(vmodel);
			}
		}
		public void clearInactiveViewModel(ViewModel vmodel) {
			// A view model belonging to the active root stops the walk; otherwise its entry is
			// nulled and each child is visited in turn.
			if (vmodel.root != rootViewModel) {
				__viewModels[vmodel.model] = null;
				foreach (var cvmodel in vmodel.childList) {
					clearInactiveViewModel(cvmodel);
				}
			}
		}
		
		//
		public abstract class RootModel : Model {
			//
			public abstract ViewPane.RootView view {get;}
			public ViewPane viewPane {get;}
			protected RootModel(ViewPane viewPane) : base(0) {this.viewPane = viewPane;}
			public ViewModel viewModel {
				get {
					// Created on first read through the pane and cached for later reads.
					if (__viewModel == null) {
						__viewModel = viewPane.createViewModel(this);
					}
					return __viewModel;
				}
			}
			private ViewModel __viewModel = null;
		}
		
		//
		public class RootView : View {
			/// <summary>
			/// A root view has no parent, uses the vertical composer unless one is given, and
			/// shares the one __displayer.
			/// </summary>
			public RootView(ViewPane viewPane, Composer composer = null)
				: base(viewPane, null, composer != null ?  composer : Composer.verticalComposer,
					null, __displayer, null) {
			}
			
			//
			public DisplayPane.RootContainer rootDisplayContainer(DisplayPane dispPane) {
				// The container is made on the first call and returned afterwards, even if a later
				// call passes another DisplayPane.
				if (__rootDisplayContainer == null) {
					__rootDisplayContainer = createRootDisplayContainer(dispPane);
				}
				return __rootDisplayContainer;
			}
			/// <summary>
			/// Subclasses must override this; the base version fails an assertion and returns the
			/// still-null field.
			/// </summary>
			protected virtual DisplayPane.RootContainer createRootDisplayContainer(DisplayPane dispPane) {
				Assert.AbstractMethod();
				return __rootDisplayContainer;
			}
			
			
			//
			private DisplayPane.RootContainer __rootDisplayContainer = null;
			private static readonly Displayer __displayer = new __Displayer();
			public class __Displayer : Displayer {
				public override Display createDisplay(Display.Context dcontext, Displayable target) {
					// The displayer serves only RootView targets; anything else fails a debug
					// assertion and gets null.
					if (target is ViewPane.RootView) {
						return (target as ViewPane.RootView).rootDisplayContainer(dcontext.displayPane);
					}
					else {
						Assert.DebugFalse();
						return null;
					}
				}
			}
		}
		
		//
		private ViewPane.RootModel __rootModel = null;
		protected virtual RootModel createRootModel() {
			Assert.AbstractMethod();
			return null;
		}
		public RootModel rootModel {
			get {
				// Built once by createRootModel, which subclasses must override; the base returns
				// null and the assertion below fails.
				if (__rootModel == null) {
					__rootModel = createRootModel();
				}
				Assert.Debug(__rootModel != null);
				return __rootModel;
			}
		}
		/// <summary>
		/// Reading rootViewModel or rootView creates the root model and its view model or view as
		/// needed.
		/// </summary>
		public ViewModel rootViewModel {get {return rootModel.viewModel;}}
		public virtual RootView rootView { get {return rootModel.view;} }

		//
		public ViewModel createViewModel(Model model) {
			return model.createViewModel(this);
		}
		
		//
		public ViewModel getViewModel(Model model) {
			// Returns the registered view model or builds a new one; this method does not register
			// what it builds.
			ViewModel vmodel = this.viewModel(model);
			if (vmodel != null) {
				return vmodel;
			}
			return this.createViewModel(model);
		}
		
		//
		public void addChildModel(ViewModel pvmodel, Model cmodel) {
			ViewModel cvmodel = this.getViewModel(cmodel);
			// A model already a child fails a debug assertion and changes nothing; otherwise the
			// child is added and then invalidated.
			if (!pvmodel.hasChild(cvmodel)) {
				pvmodel.addChild(cvmodel);
				pvmodel.invalidateChilds(cvmodel);
			}
			else {
				Assert.DebugFalse();
			}
		}
		public void addChildModel(Model pmodel, Model cmodel) {
			ViewModel pvmodel = this.viewModel(pmodel);
			if (pvmodel != null) {
				addChildModel(pvmodel, cmodel);
			}
			else {
				Assert.DebugFalse();
			}
		}
		public void addChildModels(Model pmodel, List<Model> cmodels) {
			// One child goes through the model-based overload; several children look up the parent
			// once. An empty list still looks up the parent and asserts if it is missing.
			if (cmodels.Count == 1) {
				var cmodel = cmodels[0];
				addChildModel(pmodel, cmodel);
			}
			else {
				ViewModel pvmodel = this.viewModel(pmodel);
				if (pvmodel != null) {
					foreach (var cmodel in cmodels) {
						addChildModel(pvmodel, cmodel);
					}
				}
				else {
					Assert.DebugFalse();
				}
			}
		}
		
		//
		public void removeChildModel(ViewModel pvmodel, Model cmodel) {
			// Since getViewModel is used, a child model with no view model gets a new one, which
			// is not a child, so the debug assertion fires.
			ViewModel cvmodel = getViewModel(cmodel);
			if (pvmodel.hasChild(cvmodel)) {
				pvmodel.removeChild(cvmodel);
				pvmodel.invalidateChilds(cvmodel);
			}
			else {
				Assert.DebugFalse();
			}
		}
		public void removeChildModel(Model pmodel, Model cmodel) {
			ViewModel pvmodel = this.viewModel(pmodel);
			if (pvmodel != null) {
				removeChildModel(pvmodel, cmodel);
			}
			else {
				Assert.DebugFalse();
			}
		}
		
		//
		public void addChildModelAfter(Model pmodel, Model cmodel, Model after) {
			this.addChildModelsAfter(pmodel, new List<Model>{cmodel}, after);
		}
		public void addChildModelsAfter(Model pmodel, List<Model> cmodels, Model after) {
			__addChildModels(pmodel, cmodels, after, true);
		}
		public void addChildModelBefore(Model pmodel, Model cmodel, Model before) {
			this.addChildModelsBefore(pmodel, new List<Model>{cmodel}, before);
		}
		public void addChildModelsBefore(Model pmodel, List<Model> cmodels, Model before) {
			__addChildModels(pmodel, cmodels, before, false);
		}
		private void __addChildModels(Model pmodel, List<Model> cmodels, Model reference, bool addAfter) {
			// Add-before and add-after share this path; an empty list is a no-op.
			if (cmodels.NonEmpty()) {
				ViewModel pvmodel = this.viewModel(pmodel);
				if (pvmodel != null) {
					var cvmodels = cmodels.Map<Model, ViewModel>((m) => getViewModel(m));
					Assert.Debug(cvmodels.ForAll((m) => !pvmodel.hasChild(m)));
					// A null reference, or one with no registered view model, passes a null
					// reference view model on to addChildsAfter or addChildsBefore.
					ViewModel rvmodel = reference != null ? this.viewModel(reference) : null;
					Assert.Debug(rvmodel == null || pvmodel.hasChild(rvmodel));
					if (addAfter) {
						pvmodel.addChildsAfter(cvmodels, rvmodel);
					}
					else {
						pvmodel.addChildsBefore(cvmodels, rvmodel);
					}
					// All inserted children are invalidated together once placed.
					pvmodel.invalidateChilds(cvmodels);
				}
				else {
					Assert.DebugFalse();
				}
			}
		}
		
		//
		public void moveChildModelAfter(Model pmodel, Model cmodel, Model after) {
			this.moveChildModelsAfter(pmodel, new List<Model>{cmodel}, after);
		}
		public void moveChildModelsAfter(Model pmodel, List<Model> cmodels, Model after) {
			__moveChildModels(pmodel, cmodels, after, true);
		}
		public void moveChildModelBefore(Model pmodel, Model cmodel, Model before) {
			this.moveChildModelsBefore(pmodel, new List<Model>{cmodel}, before);
		}
		public void moveChildModelsBefore(Model pmodel, List<Model> cmodels, Model before) {
			__moveChildModels(pmodel, cmodels, before, false);
		}
		private void __moveChildModels(Model pmodel, List<Model> cmodels, Model reference, bool moveAfter) {
			if (cmodels.NonEmpty()) {
				ViewModel pvmodel = this.viewModel(pmodel);
				if (pvmodel != null) {
					var cvmodels = cmodels.Map<Model, ViewModel>((m) => getViewModel(m));
					// Unlike adding, every moved model must already be a child of the parent.
					Assert.Debug(cvmodels.ForAll((vm) => pvmodel.hasChild(vm)));
					ViewModel rvmodel = reference != null ? this.viewModel(reference) : null;
					Assert.Debug(rvmodel == null || pvmodel.hasChild(rvmodel));
					if (moveAfter) {
						pvmodel.moveChildsAfter(cvmodels, rvmodel);
					}
					else {
						pvmodel.moveChildsBefore(cvmodels, rvmodel);
					}
					pvmodel.invalidateChilds(cvmodels);
				}
				else {
					Assert.DebugFalse();
				}
			}
		}
		
		//
		public void replaceModel(Model target, Model replacer) {
			ViewModel tvmodel = this.viewModel(target);
			// The target must be registered, not removed, and have a parent; the parent's model is
			// then used for the replacement.
			if (tvmodel != null && !tvmodel.removed && tvmodel.parentViewModel != null) {
				ViewModel pvmodel = tvmodel.parentViewModel;
				replaceChildModel(pvmodel.model, target, replacer);
			}
			else {
				Assert.DebugFalse();
			}
		}
		public void replaceChildModel(Model pmodel, Model replaced, Model replacer) {
			this.replaceChildModels(pmodel, new List<Model>{replaced}, replacer);
		}
		public void replaceChildModels(Model pmodel, List<Model> replaced, Model replacer) {
			if (replaced.NonEmpty()) {
				ViewModel pvmodel = this.viewModel(pmodel);
				if (pvmodel != null) {
					var rpvmodels = new List<ViewModel>();
					foreach (var item in replaced) {
						ViewModel rpvmodel = this.viewModel(item);
						// Replaced models that are not registered children fail a debug assertion
						// and are skipped; the rest are still replaced.
						if (rpvmodel != null && pvmodel.hasChild(rpvmodel)) {
							rpvmodels.Add(rpvmodel);
						}
						else {
							Assert.DebugFalse();
						}
					}
					ViewModel rvmodel = this.viewModel(replacer);
					// The replacer must be new or its earlier view model removed; getViewModel
					// then reuses that removed view model or builds a new one.
					Assert.Debug(rvmodel == null || rvmodel.removed);
					ViewModel cvmodel = this.getViewModel(replacer);
					Assert.Debug(!pvmodel.hasChild(cvmodel));
					// Every collected child is replaced by the single replacer view model, which
					// is then invalidated.
					pvmodel.replaceChild(cvmodel, rpvmodels);
					pvmodel.invalidateChilds(cvmodel);
				}
				else {
					Assert.DebugFalse();
				}
			}
			else {
				Assert.DebugFalse();
			}
		}
		
		//
		public virtual void updateView() {
			Assert.AbstractMethod();
		}
		
		//
		public virtual void updateDisplay(Display.Context context) {
			// The display tree is built before it is updated.
			this.rootView.buildDisplay(context);
			this.rootView.updateDisplay(context);
		}
		
	}
	
	//
	public class ContentViewPane : ViewPane {
		public ContentViewPane(ViewWindow viewWindow) : base(viewWindow) {}
		
		
		//
		public class ContentRootModel : RootModel {
			public readonly ContentViewPane contentPane;
			public ContentRootModel(ContentViewPane contentPane) : base(contentPane) {
				this.contentPane = contentPane;
			}
			public override View createViewFrame(ViewModel vmodel, List<ViewModel> args) {
				// The root model returns its existing RootView as the frame instead of building
				// one, and only for its own view model before a view is set.
				Assert.Debug(viewModel == vmodel && viewModel.view == null);
				//
				return view;
			}
			
			//
			public override RootView view {get
				{
					if (__view == null) {
						// Created on first read and kept for this root model.
						__view = new ContentRootView(contentPane);
					}
					return __view;
				}
			}
			private ContentRootView __view = null;
		}
		protected override RootModel createRootModel() {
			return new ContentRootModel(this);
		}
		
		//
		public class ContentRootView : RootView {
			public readonly ContentViewPane contentViewPane;
			public ContentRootView(ContentViewPane contentViewPane)
			 : base(contentViewPane, Composer.verticalComposer) {
				this.contentViewPane = contentViewPane;
			}
			protected override DisplayPane.RootContainer createRootDisplayContainer(DisplayPane dispPane) {
				// Content panes place their root container on the Content layer.
				return new DisplayPane.RootContainer(dispPane, DisplayPane.Layer.Content);
			}
		}
		
		//
		private Layout.Context __lcontext = null;
		public Layout.Context lcontext {get
			{
				// One layout context is created per pane and reused, being reset on each update.
				if (__lcontext == null) {
					__lcontext = new Layout.Context(this);
				}
				return __lcontext;
			}
		}
		public override void updateView() {
			// The view tree is refreshed first so measuring sees current views; then the layout
			// context is reset and measure runs before layout on that same context.
			this.rootViewModel.refreshView();
			
			//
			lcontext.reset(this);
			this.rootView.layoutable.measure(lcontext);
			this.rootView.layoutable.layout(lcontext);
		}
	}
}
