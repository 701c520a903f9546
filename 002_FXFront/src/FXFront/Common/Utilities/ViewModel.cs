/*
 * Keeps one node of a tree that pairs a Model with the ViewPane showing it, and builds and
 * refreshes that node's View. A change is recorded with invalidate, which merges the reason into
 * the node's UpdateInfo through operator +. When the merge yields a new state, the parent is told
 * which child changed, so the flag climbs to the root. refreshView then walks the tree children
 * first, creating a View on first use or updating it, and resets the state to Clear. The view
 * builder is the model itself unless replaced, and it supplies the frame, the argument containers
 * and the argument views.
 */
using CSExtension;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FXCore
{
    public class ViewModel : Tree<ViewModel, int>
    {
        public readonly int viewPaneIndex;
        public readonly ViewPane viewPane;
        public readonly Model model;
        /// <summary>
        /// Null until createView assigns it through the view property, which allows only one
        /// assignment.
        /// </summary>
        View __view;
        /// <summary>
        /// Null means the model acts as the builder.
        /// </summary>
        TViewBuilder __viewBuilder;

        public ViewModel parentViewModel { get { return parent; } }

        //Updating
        public class UpdateInfo
        {
            /// <summary>
            /// Merges a new reason (right) into the current state (left). A null result means the
            /// state need not change, so invalidate neither stores it nor tells the parent.
            /// Combinations that are not expected raise a debug assertion and then keep one side or
            /// return null.
            /// </summary>
            public static UpdateInfo operator +(UpdateInfo left, UpdateInfo right)
            {
                if (left == Clear)
                {
                    // Clear plus Clear changes nothing. Any other right side becomes the new
                    // state.
                    if (right == Clear)
                        return null;
                    else if (right == Initial)
                    { Assert.DebugFalse(); return right; }
                    else return right;
                }
                else if (left == Initial)
                {
                    // A node still in Initial will build its view from scratch, so Clear or
                    // Initial is dropped here. A child or command reason replaces Initial.
                    if (right == Clear || right == Initial)
                        return null;
                    else return right;
                }
                else if (left is InvalidChild)
                {
                    var ic = left as InvalidChild;
                    if (right == Clear || right == Initial)
                    { Assert.DebugFalse(); return left; }
                    else
                    {
                        // For a plain InvalidChild reason, the new children are merged into left
                        // in place. Left is returned even when none were new, so the parent is
                        // told again. For a CommandApply reason, the gathered children move into
                        // right, which becomes the state. Example: state [A] plus reason [B] gives
                        // state [A, B].
                        var c = InvalidChild.unapply(right);
                        if (c != null && !(right is CommandApply))
                        {
                            ic.addInvalidChilds(c);
                            return left;
                        }
                        else if (right is CommandApply)
                        {
                            (right as CommandApply).addInvalidChilds(ic.invalidChilds);
                            return right;
                        }
                        else
                        {
                            Assert.DebugFalse();
                            return null;
                        }
                    }
                }
                else if (left is CommandApply)
                {
                    var ca = left as CommandApply;
                    if (right == Clear || right == Initial)
                    { Assert.DebugFalse(); return left; }
                    else
                    {
                        var c = InvalidChild.unapply(right);
                        if (c != null)
                            return ca.addInvalidChilds(c) ? left : null;
                        else if (right is CommandApply)
                        {
                            Assert.DebugFalse();
                            return right;
                        }
                        else
                        {
                            Assert.DebugFalse();
                            return null;
                        }
                    }
                }
                else
                {
                    Assert.DebugFalse();
                    return null;
                }
            }
        }
        /// <summary>
        /// Reason listing the child view models whose views changed.
        /// </summary>
        public class InvalidChild : UpdateInfo
        {
            List<ViewModel> __invalidChilds = new List<ViewModel>();
            /// <summary>
            /// The given list is copied, so later changes to the caller's list do not affect this
            /// one. Null gives an empty list.
            /// </summary>
            public InvalidChild(List<ViewModel> invaildChilds = null)
            { if (invaildChilds != null) __invalidChilds.AddRange(invaildChilds); }
            public List<ViewModel> invalidChilds { get { return __invalidChilds; } }
            /// <summary>
            /// Adds each child not already present, checked with List.Contains. Returns true only
            /// when at least one was added. A child repeated in the input is added once.
            /// </summary>
            public bool addInvalidChilds(List<ViewModel> ichilds)
            {
                var updated = false;
                foreach (var c in ichilds)
                    if (!__invalidChilds.Contains(c))
                    {
                        __invalidChilds.Add(c);
                        updated = true;
                    }
                return updated;
            }
            /// <summary>
            /// Returns the child list of any InvalidChild, CommandApply included, or null for the
            /// Clear and Initial markers.
            /// </summary>
            public static List<ViewModel> unapply(UpdateInfo updateInfo)
            {
                if (updateInfo is InvalidChild)
                    return (updateInfo as InvalidChild).invalidChilds;
                else
                    return null;
            }
        }
        /// <summary>
        /// Reason carrying a character command. It starts with no invalid children and gains them
        /// when merged with child reasons.
        /// </summary>
        public class CommandApply : InvalidChild
        {
            public readonly CharacterCommand command;
            public CommandApply(CharacterCommand command) : base(null)
            { this.command = command; }
        }
        /// <summary>
        /// Clear and Initial differ only by reference, so operator + and invalid compare against
        /// these two instances.
        /// </summary>
        public static readonly UpdateInfo Clear = new UpdateInfo();
        public static readonly UpdateInfo Initial = new UpdateInfo();
        /// <summary>
        /// Starting in Initial makes a new node count as invalid until its first refresh.
        /// </summary>
        UpdateInfo __updateInfo = Initial;

        public struct Pointer
        {
            public readonly ViewModel viewModel;
            public Pointer(ViewModel viewModel)
            { this.viewModel = viewModel; }
        }

        /// <summary>
        /// The debug assertion requires that the pane holds no view model for this model yet. The
        /// new node then registers itself with the pane and starts active.
        /// </summary>
        public ViewModel(ViewPane viewPane, Model model)
        {
            Assert.Debug(viewPane.viewModel(model) == null);

            viewPaneIndex = viewPane.viewPaneIndex;
            this.viewPane = viewPane;
            this.model = model;
            active = true;

            viewPane.addViewModel(this);
        }
        public ViewWindow viewWindow
        { get { return viewPane.viewWindow; } }
        public Functor functor { get { return model.getFunctor; } }
        /// <summary>
        /// The view may be set once, to a non-null value. Setting the same view again is allowed.
        /// </summary>
        public View view { get { return __view; } set { Assert.Debug(value != null && (__view == null || __view == value)); __view = value; } }
        public bool isMainView(View v) { return __view != null && v == __view; }

        public UpdateInfo getUpdateInfo { get { return __updateInfo; } }
        /// <summary>
        /// True for Initial and for any child or command reason.
        /// </summary>
        public bool invalid { get { return __updateInfo != Clear; } }
        /// <summary>
        /// Merges the reason into the state. When the merge gives a new state, the parent is
        /// invalidated with this node as the changed child, and this repeats up to the root.
        /// Example: parent P and grandparent G are Clear and child C invalidates, so P becomes [C]
        /// and G becomes [P].
        /// </summary>
        public void invalidate(UpdateInfo reason)
        {
            var nextUpdateInfo = __updateInfo + reason;
            if (nextUpdateInfo != null)
            {
                __updateInfo = nextUpdateInfo;
                if (parentViewModel != null)
                    parentViewModel.invalidateChilds(this);
            }
        }
        public void invalidateChilds(List<ViewModel> childs)
        { invalidate(new InvalidChild(childs)); }
        public void invalidateChilds(params ViewModel[] childs)
        { invalidateChilds(new List<ViewModel>(childs)); }
        /// <summary>
        /// Assigns Clear directly, because passing Clear to invalidate never replaces a state that
        /// is not Clear.
        /// </summary>
        public void clearInvalid() { __updateInfo = Clear; }
        /// <summary>
        /// A node counts as removed once its tree root is no longer the pane's root view model.
        /// </summary>
        public bool removed { get { return viewPane.rootViewModel != root; } }
        /// <summary>
        /// Children are refreshed first, so each argument has a view before getArgView asserts on
        /// it. A MinusOneView is updated on every call, even when the node is valid.
        /// </summary>
        public void refreshView()
        {
            if (view == null || invalid || view is MinusOneView)
            {
                foreach (var c in childList) c.refreshView();
                if (view == null)
                    view = createView();
                else
                    updateView();
                clearInvalid();
            }
        }
        /// <summary>
        /// Collects one view per argument through the builder, then builds this node's view from
        /// them. Every argument must already have a view.
        /// </summary>
        public View createView()
        {
            if (functor is FunctionApplyFunctor)
                Assert.Break();
            Assert.Debug(view == null);
            var argViews = new Dictionary<ViewModel, View>();
            foreach (var a in arguments)
                argViews[a] = getArgView(a);
            return createView(argViews);
        }
        /// <summary>
        /// Builds the frame, links it back to this node and styles it, then places argument views
        /// into each container the builder returns. Each tuple holds a container, the child after
        /// which to start, and the arguments to insert. Each inserted view becomes the anchor for
        /// the next, so arguments a and b after anchor X end up ordered X, a, b.
        /// </summary>
        public View createView(Dictionary<ViewModel, View> argViews)
        {
            Assert.Debug(view == null);
            var args = arguments;
            view = createViewFrame(args);
            Assert.Debug(view != null);
            view.viewModel = this;
            model.applyStyle(this);
            if (args.NonEmpty())
            {
                foreach (var argContainer in getArgContainers(args))
                {
                    var container = argContainer.Item1;
                    var containerFirst = argContainer.Item2;
                    var childArgs = argContainer.Item3;
                    var containerLast = containerFirst;
                    foreach (var ca in childArgs)
                        containerLast = container.addChildAfter(argViews[ca], containerLast);
                }
            }
            return view;
        }
        /// <summary>
        /// Works like createView, but existing children are moved into order with
        /// addOrMoveChildAfter. Anything after the last placed view is then removed, so arguments
        /// dropped since the last refresh disappear. Finally the view updates itself.
        /// </summary>
        public void updateView()
        {
            Assert.Debug(view != null);
            var argViews = new Dictionary<ViewModel, View>();
            foreach (var a in arguments)
                argViews[a] = getArgView(a);
            foreach (var argContainer in getArgContainers(arguments))
            {
                var container = argContainer.Item1;
                var containerFirst = argContainer.Item2;
                var childArgs = argContainer.Item3;
                var containerLast = containerFirst;
                foreach (var ca in childArgs)
                    containerLast = container.addOrMoveChildAfter(argViews[ca], containerLast);
                container.removeChildrenAfter(containerLast);
            }
            view.updateView(this);
        }

        /// <summary>
        /// Recomputed by the model on every read.
        /// </summary>
        public List<ViewModel> arguments { get { return model.arguments(this); } }
        /// <summary>
        /// Setting null restores the model as builder.
        /// </summary>
        public TViewBuilder viewBuilder { get { return __viewBuilder == null ? model : __viewBuilder; } set { __viewBuilder = value; } }
        public virtual View createViewFrame(List<ViewModel> args)
        {
            Assert.Debug(view == null);
            return viewBuilder.createViewFrame(this, args);
        }
        public List<(View, View, List<ViewModel>)> getArgContainers(List<ViewModel> args)
        {
            Assert.Debug(view != null);
            return viewBuilder.getArgContainers(this, args);
        }

        View __argWrapper;
        /// <summary>
        /// Holds the view only when it reports isWrapper. Any other value, null included, clears
        /// it.
        /// </summary>
        public View argWrapper
        {
            get { return __argWrapper; }
            set
            {
                if (value != null && value.isWrapper)
                    __argWrapper = value;
                else
                    __argWrapper = null;
            }
        }
        /// <summary>
        /// Asks the builder for the view to insert for an argument and records it on that argument
        /// as its wrapper.
        /// </summary>
        public View getArgView(ViewModel arg)
        {
            Assert.Debug(arg.view != null);
            var aview = viewBuilder.getArgView(this, arg);
            arg.argWrapper = aview;
            return aview;
        }
        /// <summary>
        /// Returns the argument's own wrapper first. Otherwise it returns the wrapper of the
        /// argument the builder names as update target, else null.
        /// </summary>
        public View argUpdateWrapper(ViewModel arg)
        {
            var awrap = arg.argWrapper;
            if (awrap != null)
                return awrap;
            var uarg = viewBuilder.argUpdateTarget(this, arg);
            if (uarg != null)
                return uarg.argWrapper;
            return null;
        }


        //activation
        public bool active { get; set; }
        /// <summary>
        /// Lists the models of the topmost inactive nodes. An inactive node yields its own model
        /// without looking at its children. An active node yields the combined lists of its
        /// children, so an active leaf yields an empty list.
        /// </summary>
        public List<Model> inactiveModels
        {
            get
            {
                if (!active)
                    return new List<Model>(new[] { model });
                return Util.Flatten(childList.Map(c => c.inactiveModels));
            }
        }
        /// <summary>
        /// Same walk as inactiveModels, but yields characters and skips inactive nodes whose model
        /// has no character.
        /// </summary>
        public List<Character> inactiveCharacters
        {
            get
            {
                if (!active)
                {
                    var chr = model.character;
                    if (chr != null)
                        return new List<Character>(new[] { chr });
                    else
                        return new List<Character>();
                }
                return Util.Flatten(childList.Map(c => c.inactiveCharacters));
            }
        }

        /// <summary>
        /// Compares the two trees node by node: same model node, same child count, and each pair of
        /// children alike, checked recursively.
        /// </summary>
        public bool sameModel(ViewModel other)
        {
            //Not exactly same,
            if (model.sameNode(other.model) && childCount == other.childCount)
                return childList.Zip(other.childList).ForAll(cc => cc.Item1.sameModel(cc.Item2));
            return false;
        }

        public static bool isViewHorzStartWithMinus(ViewModel vmodel)
        {
            // False when no view has been built yet.
            return vmodel.view != null ? vmodel.view.horzStartWithMinus : false;
        }
        /// <summary>
        /// True only when the model unpacks as a function expression whose functor has the given
        /// signature.
        /// </summary>
        public static bool isFunctionSignature(Model model, Functor.Signature signature)
        {
            var pp = FunctionExpression.unapply(model);
            return pp != null && pp.Value.Item1.signature == signature;
        }
        public static bool isAlgebraicOperation(Model model) { return isFunctionSignature(model, Functor.Signature.algebraOperation); }
        public static bool isSignatureProduct(Model model) { return isFunctionSignature(model, Functor.Signature.product); }
        public static bool isSignaturePower(Model model) { return isFunctionSignature(model, Functor.Signature.power); }
        public static bool isPrefixedFunction(Model model) { return isFunctionSignature(model, Functor.Signature.prefixFunction); }

        public static bool isFunctionSignature(ViewModel vmodel, Functor.Signature signature)
        {
            var pp = FunctionExpression.unapply(vmodel);
            return pp != null && pp.Value.Item1.signature == signature;
        }
        public static bool isAlgebraicOperation(ViewModel vmodel) { return isFunctionSignature(vmodel, Functor.Signature.algebraOperation); }
        public static bool isSignatureProduct(ViewModel vmodel) { return isFunctionSignature(vmodel, Functor.Signature.product); }
        public static bool isSignaturePower(ViewModel vmodel) { return isFunctionSignature(vmodel, Functor.Signature.power); }
        public static bool isPrefixedFunction(ViewModel vmodel) { return isFunctionSignature(vmodel, Functor.Signature.prefixFunction); }
        /// <summary>
        /// Treats as algebraic either an algebra operation or a node whose view begins horizontally
        /// with a minus.
        /// </summary>
        public static bool isSignatureAlgebraic(ViewModel vmodel) { return isAlgebraicOperation(vmodel) || isViewHorzStartWithMinus(vmodel); }
    }
}
