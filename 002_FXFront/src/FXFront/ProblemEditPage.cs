/*
 * Hosts the problem editor screen: a full-page stack with a scrollable ProblemEditView above a
 * KeyBoardView, plus a centred activity indicator overlaid on top. openProblemEditor decides
 * whether the page may open based on premium state, the child views are created on first
 * appearance and reused, and solver callbacks arriving through MathEditWindow toggle the indicator
 * or replace this page with the solution page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using FXCore;
using Size = FXCore.Size;
namespace FXFront
{
    public class ProblemEditPage : ContentPage
    {
        /// <summary>
        /// Static, so the free-tier notice appears at most once per process, however many pages are
        /// opened.
        /// </summary>
        static bool premiumDialogShown;
        public readonly ProblemText problemText;
        public static async System.Threading.Tasks.Task openProblemEditor(ContentPage currentPage, ProblemText problemText)
        {
            // A user with no solved problems and no paid service sees the notice once and then
            // gets the editor without the access check; later calls need allowSolverAccess,
            // otherwise a purchase prompt is shown instead of the editor.
            if (!premiumDialogShown &&
                (UserStorage.instance.solvedProblemCount == 0) && (!UserAccount.isPaidServiceEnabled))
            {
                premiumDialogShown = true;
                await currentPage.DisplayAlert(title: Product.data.info.titleForDialog, message: "You can solve upto 5 problems for free, then have to purchase preminum pack to continue solve your problems by " + Product.data.info.name + ".", cancel: "OK");
                var page = new ProblemEditPage(problemText);
                await currentPage.Navigation.PushAsync(page);
            }
            else 
            {
                if (UserAccount.allowSolverAccess)
                {
                    var page = new ProblemEditPage(problemText);
                    await currentPage.Navigation.PushAsync(page);
                }
                else
                {
                    Purchaser.promptPurchase(currentPage, "To continue solve your problem by the problem solving server, need " + Product.data.info.name + " premium pack.");
                }
            }
        }

        /// <summary>
        /// Private, so pages are created only through openProblemEditor. The stack fills the whole
        /// layout through proportional bounds, and the indicator, added second, sits above it at
        /// the centre at its natural size.
        /// </summary>
        ProblemEditPage(ProblemText problemText)
        {
            this.problemText = problemText;
            Title = Product.data.info.titleForDialog;
            var contentLayout = new AbsoluteLayout();
            Content = contentLayout;

            containerView = new StackLayout();
            AbsoluteLayout.SetLayoutFlags(containerView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(containerView, new Rectangle(0, 0, 1, 1));
            contentLayout.Children.Add(containerView);

            busyIndicator = new ActivityIndicator();
            busyIndicator.IsVisible = false;
            AbsoluteLayout.SetLayoutFlags(busyIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(busyIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            contentLayout.Children.Add(busyIndicator);

            Platform.setScreenOrientation(true);
        }
        public StackLayout containerView { get; private set; }
        public ActivityIndicator busyIndicator { get; private set; }
        public ScrollView scrollView { get; private set; }
        public ProblemEditView editorView { get; private set; }
        public KeyBoardView keyboardView { get; private set; }
        /// <summary>
        /// The iOS inset padding is reapplied on every appearance; the child views are built only
        /// the first time, and later appearances resume the editor's cursor instead.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            var insets = On<iOS>().SafeAreaInsets();
            Padding = insets;

            if (scrollView == null)
            {
                scrollView = new ScrollView();
                scrollView.VerticalOptions = LayoutOptions.FillAndExpand;
                scrollView.HorizontalOptions = LayoutOptions.FillAndExpand;
                var con = scrollView.Orientation;
                scrollView.Orientation = ScrollOrientation.Both;
                containerView.Children.Add(scrollView);
            }
            if (editorView == null)
            {
                editorView = new ProblemEditView(this);
                scrollView.Content = editorView;
            }
            else
            {
                editorView.resumeCursor();
            }

            // Added after the scroll view, so the keyboard stacks below the editor and is pinned
            // to the end.
            if (keyboardView == null)
            {
                keyboardView = new KeyBoardView(this);
                keyboardView.VerticalOptions = LayoutOptions.End;
                containerView.Children.Add(keyboardView);
            }

            var measureSize = editorView.measureSize;
        }
        /// <summary>
        /// Pauses the cursor updates started in OnAppearing while the page is off screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            Console.WriteLine("ProblemEditPage:: disappearing!!");
            if (editorView != null)
            {
                editorView.pauseCursor();
            }
            editorView.OnDisappearing();
        }
        public Size expectedKeyboardSize { get { return KeyBoardView.keyBoardSizeSpec; } }
        /// <summary>
        /// Height left for the editor after the expected keyboard height and a 12-point margin; for
        /// a 700-point page and a 260-point keyboard this is 428.
        /// </summary>
        public double minEditorViewPortHeight
        {
            get
            {
                return Content.Height
                    - expectedKeyboardSize.height
                    -12;
            }
        }
        void configLayout()
        {
            configEditorView();
            editorView.invalidateViewFrame();
            configBusyIndicator();
        }
        void configEditorView()
        {
        }
        public Size viewContainerSizeForKeyboardConfig { get { return expectedKeyboardSize; } }
        public void dispatchKey(Key key)
        {
            editorView.dispatchKey(key);
        }
        public void onSolverStart()
        {
            showBusyIndicator();
        }
        /// <summary>
        /// Removes this page before pushing the result, so going back from the solution skips the
        /// editor.
        /// </summary>
        public async void onSolverSuccess(Problem.SolutionInfo sinfo)
        {
            hideBusyIndicator();
            Navigation.RemovePage(this);
            await Navigation.PushAsync(new ProblemPage(null, sinfo), true);
        }
        public void onSolverFail()
        {
            hideBusyIndicator();
        }
        public void onSolverCanceled()
        {
            hideBusyIndicator();
        }
        /// <summary>
        /// Hides the indicator right away rather than waiting for the solverCanceled callback.
        /// </summary>
        public void cancelSolve()
        {
            editorView.cancelSolver();
            hideBusyIndicator();
        }
        public void cancelEdit()
        {
        }
        void configBusyIndicator()
        {
        }
        void showBusyIndicator()
        {
            busyIndicator.IsVisible = true;
            busyIndicator.IsRunning = true;
        }
        void hideBusyIndicator()
        { 
            busyIndicator.IsVisible = false;
            busyIndicator.IsRunning = false;
        }
    }
}
