/*
 * Plays a problem's solution full-screen in landscape. A MathSolutionView sits inside a scroll
 * view under an overlay with a playback toolbar, a back button, a settings button with a speed
 * dialog, and a progress bar. The constructor only stores its inputs and picks a presentation
 * size. OnAppearing clears and rebuilds the whole view tree and then starts playback;
 * OnDisappearing stops playback and restores portrait with the status bar. onTap, onProgress,
 * onPlayDone and onPlayError are the page's public callbacks. One timer hides the overlay when it
 * fires; button presses restart it while playing, and pausing, finishing or an error stop it so
 * the controls stay up.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

using CSExtension;
using FXCore;
using Size = FXCore.Size;
using View = Xamarin.Forms.View;

namespace FXFront
{
  public class SolutionPage : ContentPage, TTimerHandler
  {

    public Problem problem { get; }
    public Problem.SolutionInfo solutionInfo { get; }
    /// <summary>
    /// Chosen once in the constructor and reused by every MathSolutionView that OnAppearing builds.
    /// </summary>
    private SolutionWindow.PresentationSize presentationSize;
    private bool isPartialPlay { get; }
    public ScrollView scrollView { get; private set; }
    public MathSolutionView solutionView { get; private set; }
    private AbsoluteLayout container;
    public Character mainCharacter { get; }
    public List<Character> inactiveCharacters { get; }

    public SolutionPage(Problem problem, Problem.SolutionInfo solutionInfo, Character mainCharacter, List<Character> inactiveCharacters, Size solutionSize, bool isPartialPlay)
    {
      this.problem = problem;
      this.solutionInfo = solutionInfo;
      this.mainCharacter = mainCharacter;
      this.inactiveCharacters = inactiveCharacters;
      presentationSize = presentationSizeFor(solutionSize);
      this.isPartialPlay = isPartialPlay;
      BackgroundColor = MathSolutionView.backgroundColor;

      container = new AbsoluteLayout();
      Content = container;

      // OnDisappearing switches back to portrait, which is why OnAppearing requests landscape
      // again.
      Platform.setScreenOrientation(portrait: false);
      Platform.hideStatusBar();
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      // Every appearance builds fresh views. The fields below are reassigned, and the old children
      // are dropped here.
      container.Children.Clear();
      Platform.setScreenOrientation(portrait: false);
      Platform.hideStatusBar();

      // The safe-area insets become the page padding and are subtracted from the screen size
      // below, so the overlay stays inside them.
      Thickness padding = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<iOS>());
      Padding = padding;
      scrollView = new ScrollView();
      AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);
      AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
      container.Children.Add(scrollView);

      solutionView = new MathSolutionView(this, problem, solutionInfo, mainCharacter, inactiveCharacters, presentationSize, isPartialPlay);
      Size size = solutionView.measureSize;
      scrollView.Content = solutionView;
      // The measurement taken after the view is placed in the scroll view sets the size requests.
      // These fixed requests are what the ScrollView scrolls over.
      size = solutionView.measureSize;
      solutionView.WidthRequest = size.width;
      solutionView.HeightRequest = size.height;

      // The form factor's height is used as the width and its width as the height, consistent with
      // the landscape orientation requested above.
      double screenWidth = Platform.formFactor.height - padding.HorizontalThickness;
      double screenHeight = Platform.formFactor.width - padding.VerticalThickness;
      double btnWidth = 46;
      double btnHeight = 46;
      double btnSpacing = 12;
      double deltaBottom = 10;
      double deltaY = -2;
      // Each button gets a 70-wide slot: 46 plus 12 on each side. Five slots give a 350-wide
      // toolbar, and 46 plus 10 gives a 56-high toolbar. Button x positions are 12, 82, 152, 222
      // and 292.
      double deltaX = btnWidth + 2*btnSpacing;
      double containerHeight = btnHeight + deltaBottom;
      double containerWidth = 5*deltaX;
      buttonConainer = new AbsoluteLayout();
      // The toolbar is centred horizontally. Its top is screenHeight − 46, so its bottom
      // deltaBottom units lie past screenHeight, the same amount as the paper's corner radius.
      Rectangle buttonContainerBound = new Rectangle(0.5*(screenWidth-containerWidth), screenHeight - containerHeight + deltaBottom, containerWidth, containerHeight);
      AbsoluteLayout.SetLayoutBounds(buttonConainer, buttonContainerBound);
      container.Children.Add(buttonConainer);
      BoxView paperView = new BoxView();
      paperView.BackgroundColor = new Color(0,0,0,0.3);
      paperView.CornerRadius = deltaBottom;
      AbsoluteLayout.SetLayoutFlags(paperView, AbsoluteLayoutFlags.All);
      AbsoluteLayout.SetLayoutBounds(paperView, new Rectangle(0, 0, 1, 1));
      buttonConainer.Children.Add(paperView);
      rewindButton = addButton(buttonConainer, "\ue045",
                        new Rectangle(btnSpacing, deltaY, btnWidth, btnHeight));
      rewindButton.Clicked += (sender, arg) => { resetToolBarTimer(); onRewind(); };
      stepBackButton = addButton(buttonConainer, "\ue5dc",
                        new Rectangle(btnSpacing + deltaX, deltaY, btnWidth, btnHeight));
      stepBackButton.Clicked += (sender, arg) => { resetToolBarTimer(); onStepBack(); };
      // Starts with the pause glyph because playback starts at the end of OnAppearing.
      playButton = addButton(buttonConainer, pauseButtonChar.ToString(),
                        new Rectangle(btnSpacing + 2*deltaX, deltaY, btnWidth, btnHeight));
      playButton.Clicked += (sender, arg) => {
                                     resetToolBarTimer();
                                     // The glyph shown is the play state. The play glyph means
                                     // paused, so the tap resumes; otherwise it pauses.
                                     if (playButton.Text.ToCharArray()[0] == playButtonChar) {
                                       playButton.Text = pauseButtonChar.ToString();
                                       onResume();
                                     } else {
                                       Assert.Debug(playButton.Text.ToCharArray()[0] == pauseButtonChar);
                                       playButton.Text = playButtonChar.ToString();
                                       onPause();
                                     }
                                   };
      stepForwardButton = addButton(buttonConainer, "\ue5dd",
                        new Rectangle(btnSpacing + 3*deltaX, deltaY, btnWidth, btnHeight));
      stepForwardButton.Clicked += (sender, arg) => { resetToolBarTimer(); onStepForward(); };
      playAllButton = addButton(buttonConainer, "\ue044",
                        new Rectangle(btnSpacing + 4*deltaX, deltaY, btnWidth, btnHeight));
      playAllButton.Clicked += (sender, arg) => { resetToolBarTimer(); onPlayAll(); };

      // The back and settings buttons sit 4 units from the right edge of the usable width.
      double exitButtonX = screenWidth - btnWidth - 4;
      Color normalForeground = new Color(1, 1, 1, 1);
      backButton = addButton(container, "\ue5c9", new Rectangle(exitButtonX, 10, btnWidth, btnHeight), normalForeground);
      backButton.Clicked += async (sender, args) => { 
                                     stopToolBarTimer(); await Navigation.PopModalAsync();
                                   };

                                  // setting
      settingButton = addButton(container, "\ue8b8", new Rectangle(exitButtonX, buttonContainerBound.Top - 0.1*btnWidth, btnWidth, btnHeight), normalForeground);
      settingButton.Clicked += (sender, arg) => {
                                     playButton.Text = playButtonChar.ToString();
                                     onPause();
                                    settingDialog.IsVisible = true;
                                   // Pauses first, then loads the slider from the current delay
                                   // through the inverse of the mapping the OK button applies.
                                   speedSlider.Value = 20.0/solutionView.frameDelay;
                                   };
      settingDialog = addSettingDialog(screenWidth, screenHeight);
      progressBar = new ProgressBar();
      progressBar.ProgressColor = Xamarin.Forms.Color.Yellow;
      // Scale 10 around the default centre anchor widens the 0.1·screenWidth bar, centred at
      // 0.5·screenWidth, to the full width.
      AbsoluteLayout.SetLayoutBounds(progressBar, new Rectangle(screenWidth * 0.45, 2.45, 0.1*screenWidth, 1));
      progressBar.Scale = 10;
      container.Children.Add(progressBar);

      // The frame rect is refreshed before playback starts, and the hide timer starts last once
      // the toolbar exists.
      solutionView.refreshFrameRect();
      solutionView.startPlay();
      startToolBarTimer();
    }


    private Button addButton(AbsoluteLayout containerView, String unicode, Rectangle bound, Color? color = null)
    {
      // Char.Parse needs a string of exactly one UTF-16 character. Text defaults to white, and the
      // font is 70% of the bound height. On platforms other than iOS, the glyph gets a top padding
      // of 7% of the height.
      Button btn = new Button { Text = (Char.Parse(unicode)).ToString(), TextColor = color ?? Color.White, BackgroundColor = Color.Transparent, FontSize = bound.Height*0.7, Padding = new Thickness(0, Platform.isIOS?0:bound.Height*0.07, 0, 0), FontFamily = Font.FamilyName(FontFile.materialIcons)};
      AbsoluteLayout.SetLayoutBounds(btn, bound);
      containerView.Children.Add(btn);
      return btn;
    }

    private Button addButton(AbsoluteLayout container, String unicode, Rectangle bound, Double? fontSize, Color? forground, Color? background = null, double cornerRadius = 0)
    {
      // Draws a filled BoxView with the given corner radius behind the glyph. The font size
      // defaults to the full bound height, and the text colour defaults to the theme colour.
      BoxView btnView = new BoxView{CornerRadius = cornerRadius, Color = background ?? Color.White};
      AbsoluteLayout.SetLayoutBounds(btnView, bound);
      buttonConainer.Children.Add(btnView);
      Button btn = new Button { Text = (Char.Parse(unicode)).ToString(), FontSize = fontSize ?? bound.Height, TextColor = forground ?? Utility.xfColor(StyleSpec.Color.themeColor), FontFamily = Font.FamilyName(FontFile.materialIcons)};
      AbsoluteLayout.SetLayoutBounds(btn, bound);
      buttonConainer.Children.Add(btn);
      return btn;
    }

    private View addSettingDialog(double screenWidth, double screenHeight)
    {
      // The dialog is at most 280×200 and keeps a margin of at least 20 per side. For example, a
      // usable width of 300 gives 260.
      double dialogWidth = Math.Min(screenWidth-40, 280);
      double dialogHeight = Math.Min(screenHeight-40, 200);

      Slider _slider;
      // The slider value is a speed factor. Its range of 0.5 to 3 bounds the frame delay set from
      // it to between 6 and 40.
      speedSlider = _slider = new Slider
      {
        WidthRequest = dialogWidth-40,
          HorizontalOptions = LayoutOptions.Center,
          VerticalOptions = LayoutOptions.FillAndExpand,
          Minimum = 0.5, Maximum = 3
      };
      var okButton = new Button
      {
        Text = "OK",
          Padding = new Thickness(20,0),
          FontSize = 18,
          FontAttributes = FontAttributes.Bold,
          TextColor = Utility.xfColor(StyleSpec.Color.themeColor),
          BackgroundColor = Color.Transparent,
          HorizontalOptions = LayoutOptions.Center,
          VerticalOptions = LayoutOptions.Center
      };
      // The frame delay is 20 divided by the slider value, truncated. A value of 1 gives 20, 2
      // gives 10, and 3 gives 6 (from 6.67).
      okButton.Clicked += (sender, e) => { solutionView.setFrameDelay((int)(20.0/_slider.Value)); settingDialog.IsVisible = false; };

      ContentView dialog;
      ContentView dialogContainer = dialog = new ContentView{
        Content = new Frame
          {
            CornerRadius = 10,
            BackgroundColor = Utility.xfColor(StyleSpec.Color.PaperWhite),
            BorderColor = Xamarin.Forms.Color.Gray,
            Padding = 0,
            WidthRequest = dialogWidth,
            HeightRequest = dialogHeight,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Content = new StackLayout
            {
              Spacing = 6,
              Orientation = StackOrientation.Vertical,
              Children = {
                new Label { Text = "Settings", TextColor = Utility.xfColor(StyleSpec.Color.themeColor), FontSize = 18, FontAttributes = FontAttributes.Bold, Margin = new Thickness(0,8), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center},
                new BoxView{Color = Color.LightGray, HeightRequest=1, HorizontalOptions = LayoutOptions.FillAndExpand},
                new Label {Text = "Animation speed", FontSize = 14, TextColor = Utility.xfColor(StyleSpec.Color.themeColor), Margin= new Thickness(20,0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center},
                speedSlider,
                new BoxView{Color = Color.LightGray, HeightRequest=1, HorizontalOptions = LayoutOptions.FillAndExpand},
                okButton
              }
            }
          }
      };
      var tapGestureRecognizer = new TapGestureRecognizer();
      // Tapping the dimmed area outside the dialog hides it without applying the slider, and
      // playback stays paused.
      tapGestureRecognizer.Tapped += (s,e) => { dialogContainer.IsVisible = false; 
      };
      dialogContainer.GestureRecognizers.Add (tapGestureRecognizer);
      var tapGestureRecognizerDialog = new TapGestureRecognizer();
      // The frame has its own tap handler that leaves the dialog open.
      tapGestureRecognizerDialog.Tapped += (s,e) => { 
        //nop
      };
      dialog.Content.GestureRecognizers.Add (tapGestureRecognizerDialog);
      AbsoluteLayout.SetLayoutFlags(dialogContainer, AbsoluteLayoutFlags.All);
      AbsoluteLayout.SetLayoutBounds(dialogContainer, new Rectangle(0, 0, 1, 1));
      dialogContainer.IsVisible = false;
      container.Children.Add(dialogContainer);
      return dialogContainer;
    }

    protected override void OnDisappearing()
    {
      // Stops playback whenever the page is covered or popped; the next OnAppearing rebuilds the
      // view and starts over.
      solutionView.stopPlay();

      Platform.setScreenOrientation(portrait: true);
      Platform.showStatusBar();
    }

    private void onRewind()
    {
      Console.WriteLine("SolutionPage::onRewind");
      solutionView.rewind();
    }
    private void onStepBack()
    {
      Console.WriteLine("SolutionPage::onStepBack");
      solutionView.stepBackward();
    }
    private void onPause()
    { 
      Console.WriteLine("SolutionPage::onPause");
      // The hide timer is stopped, so the toolbar stays visible while paused. The navigation
      // buttons become usable again.
      stopToolBarTimer();
      solutionView.pausePlay();

      rewindButton.IsEnabled = true;
      stepBackButton.IsEnabled = true;
      stepForwardButton.IsEnabled = true;
      playAllButton.IsEnabled = true;
    }
    private void onResume()
    {
      Console.WriteLine("SolutionPage::onResume");
      // Navigation buttons are disabled during playback. They are re-enabled by onPause, or from
      // progress when the controls are shown.
      rewindButton.IsEnabled = false;
      stepBackButton.IsEnabled = false;
      stepForwardButton.IsEnabled = false;
      playAllButton.IsEnabled = false;

      solutionView.resumePlay();
      startToolBarTimer();
    }
    private void onStepForward()
    {
      Console.WriteLine("SolutionPage::onStepForward");
      solutionView.stepForward();
    }
    private void onPlayAll()
    {
      Console.WriteLine("SolutionPage::onPlayAll");
      solutionView.playAll();
    }

    private bool isControlsVisible()
    { 
      return buttonConainer.IsVisible;
    }

    private void updateButtonStates(int progress)
    {
      // At progress 0 only rewind and step back are off. At 100, play, step forward and play all
      // are off. At 50, all five are on.
      rewindButton.IsEnabled = progress > 0;
      stepBackButton.IsEnabled = progress > 0;
      playButton.IsEnabled = progress < 100;
      stepForwardButton.IsEnabled = progress < 100;
      playAllButton.IsEnabled = progress < 100;
    }
    private void hideControls()
    {
      // Guarded, so repeated calls neither stop the timer twice nor act on an overlay that is
      // already hidden.
      if (isControlsVisible())
      {
        buttonConainer.IsVisible = false;
        backButton.IsVisible = false;
        settingButton.IsVisible = false;
        stopToolBarTimer();
      }
    }

    private void showControls()
    {
      if (!isControlsVisible())
      {
        buttonConainer.IsVisible = true;
        backButton.IsVisible = true;
        settingButton.IsVisible = true;
        settingButton.IsEnabled = true;
        // onProgress skips button updates while the overlay is hidden, so states are rebuilt from
        // the view's progress on reveal.
        updateButtonStates(solutionView.progress);

        startToolBarTimer();
      }
    }

    public void onTap()
    {
      if (isControlsVisible())
      {
        hideControls();
      }
      else
      {
        showControls();
      }
    }

    public void onProgress(int progress)
    {
      // Progress comes in percent. ProgressTo takes a fraction, so 40 becomes 0.4, animated over
      // 150 ms.
      progressBar.ProgressTo(progress * 0.01, 150, Easing.Linear);
      if (isControlsVisible())
      {
        updateButtonStates(progress);
      }
      if (progress == 100)
      {
        Console.WriteLine("");
      }
    }
    public void onPlayDone()
    { 
      // The timer is stopped even if the controls were already visible, so the finished toolbar
      // never auto-hides. Replaying is left to rewind and step back.
      showControls();
      stopToolBarTimer();

      rewindButton.IsEnabled = true;
      stepBackButton.IsEnabled = true;
      playButton.IsEnabled = false;
      playButton.Text = playButtonChar.ToString();
    }
    public void onPlayError()
    { 
      showControls();
      stopToolBarTimer();
    }


    /// <summary>
    /// Created on first use with this page as handler and 10000 as its interval. The same instance
    /// is reused across appearances.
    /// </summary>
    private Timer? __toolBarTimer = null;
    private Timer toolBarTimer
    { 
      get {
        if (__toolBarTimer == null) {
          __toolBarTimer = new Timer(this, 10000);
        }
        return __toolBarTimer;
      }
    }
    public void onTimer(FXCore.Timer timer)
    {
      Assert.Debug(toolBarTimer == timer);
      // The firing timer is stopped before hiding. It runs again only when the controls are shown
      // or playback resumes.
      timer.stop();
      hideControls();
    }

    private void startToolBarTimer()
    {
      toolBarTimer.run();
    }
    private void stopToolBarTimer()
    {
      toolBarTimer.stop();
    }
    private void resetToolBarTimer()
    {
      // Restarts only while playing. When paused or done, the timer stays stopped and the toolbar
      // stays up.
      if (solutionView.isPlaying) {
        stopToolBarTimer();
        startToolBarTimer();
      }
    }

    private static Char playButtonChar = Char.Parse("\ue037");
    private static Char pauseButtonChar = Char.Parse("\ue034");

    private AbsoluteLayout buttonConainer;
    private Button backButton;
    private Button playButton;
    private Button rewindButton;
    private Button stepBackButton;
    private Button stepForwardButton;
    private Button playAllButton;
    private Button settingButton;
    private View settingDialog;
    private Slider speedSlider;
    private ProgressBar progressBar;

    private bool isToolbarShown {
      get{ return buttonConainer.IsVisible; }
    }
    private SolutionWindow.PresentationSize presentationSizeFor(Size solutionSize)
    {
      // xLarge is chosen when the solution, scaled from the normal font to the XLarge font, still
      // fits inside fitWidth × fitHeight; large is tested the same way. For example, with normal
      // 20, XLarge 30 and fitWidth 600, xLarge needs a width below 400. A zero or negative size
      // falls back to normal.
      if (solutionSize.width > 0 && solutionSize.height > 0) {
        double fitWidth = solutionFitWidth;
        double fitHeight = Platform.formFactor.landscapeSize.height;
        var dev = Platform.device;
        double solutionPlayNormalSize = dev.solutionPlayFontSize;
        double solutionPlayLargeSize = dev.solutionPlayLargeFontSize;
        double solutionPlayXLargeSize = dev.solutionPlayXLargeFontSize;
        if (solutionSize.width < solutionPlayNormalSize*fitWidth/solutionPlayXLargeSize && solutionSize.height < solutionPlayNormalSize*fitHeight/solutionPlayXLargeSize) {
          return SolutionWindow.PresentationSize.xLarge;
        } else if (solutionSize.width < solutionPlayNormalSize*fitWidth/solutionPlayLargeSize && solutionSize.height < solutionPlayNormalSize*fitHeight/solutionPlayLargeSize) {
          return SolutionWindow.PresentationSize.large;
        } else {
          return SolutionWindow.PresentationSize.normal;
        }
      } else {
        return SolutionWindow.PresentationSize.normal;
      }
    }

    public CharacterPlayerWindow.Mode mode { get { return CharacterPlayerWindow.Mode.fitAll; }}
    /// <summary>
    /// The solution width and the note width are 75% and 25% of the landscape width, and together
    /// they span it.
    /// </summary>
    public double solutionFitWidth { get { return 0.75 * Platform.formFactor.landscapeSize.width;} }
    public double noteFitWidth { get {return 0.25 * Platform.formFactor.landscapeSize.width; } }
    public void applyContentSizeChange(Size csize)
    {}
  }
}
