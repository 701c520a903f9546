/*
 * Shows a section's problems in a scrolling page and turns a tap on a problem into navigation or a
 * purchase prompt. SectionPage builds a SectionContentView, loads every problem of the section
 * into it and sizes it from its measurement. When the view sees a focused click, it asks the page
 * to open the problem, unless the problem is premium content and the paid service is off.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using FXCore;
using CSExtension;
using Size = FXCore.Size;
using View = FXCore.View;
using Rect = FXCore.Rect;

namespace FXFront
{
  public class SectionPage : ContentPage
  {
    public Section section { get; }
    public ScrollView scrollView { get; }
    public SectionContentView sectionView { get; }

    public SectionPage(Section section)
    {
      this.section = section;
      Assert.Debug(section.docSection != null);
      Title = section.docSection?.title ?? "";
      scrollView = new ScrollView();
      Content = scrollView;
      sectionView = new SectionContentView(this);
      Size size = sectionView.measureSize;
      scrollView.Content = sectionView;
      // Loading is reset before loadAllProblems, and the view is measured again afterwards. The
      // size requests then match the loaded content and give the ScrollView its scroll extent.
      section.resetLoading();
      section.loadAllProblems(sectionView.contentWindow.contentPane);
      size = sectionView.measureSize;
      sectionView.WidthRequest = size.width;
      sectionView.HeightRequest = size.height;
      Platform.setScreenOrientation(portrait: true);
    }

    public double? sectionViewerBound {
      get { return null; }
    }
    public Padding? sectionViewerPadding {
      get { return null; }
    }
    public void openProblemPage(Problem problem)
    {
      // If no solution data is loaded, no page is pushed; only a debug assertion fires.
      if (DocManager.loadProblemSolution(problem) is var data1 && data1 != null) {
        var page = new ProblemPage(problem, data1);
        Navigation.PushAsync(page, animated: true);
      } else { Assert.DebugFalse(); }
    }
  }


  public class SectionContentView : MathModelFocusView
  {
    private SectionPage sectionPage { get; }
    private Section section { get { return sectionPage.section; } }

    public SectionContentView(SectionPage sectionPage) : base(sectionPage.section, null, null, sectionPage.sectionViewerBound, sectionPage.sectionViewerPadding)
    {
      this.sectionPage = sectionPage;
    }

    protected override void onDraw(DrawContext context, Rect rect)
    {
      base.onDraw(context, rect);
    }

    private View? focusedView { get { return contentFocusWindow.focusedView; } }
    private Problem? focusedProblem { get { return contentFocusWindow.focusedView is Problem.__View v ? v.problem : null; } }
    private bool __focusedClicked = false;

    /// <summary>
    /// The flag is cleared before the base dispatch and read after it. So only a tap that reaches
    /// onFocusedClick during that dispatch opens anything.
    /// </summary>
    public override void dispatchTapEvent(Position position)
    {
      __focusedClicked = false;
      base.dispatchTapEvent(position);

      if (__focusedClicked)
      {
        if (focusedProblem is var problem && problem != null)
        {

          if (UserAccount.isPaidServiceEnabled || !problem.isPremiumContent)
          {
            sectionPage.openProblemPage(problem);
          }
          else
          {
            // promptPurchase is not awaited. After a successful purchase the problem is not
            // opened, so the user taps again.
            Purchaser.promptPurchase(sectionPage, "To view the solution of the problem, need "+Product.data.info.name+" premium pack.");
          }
        }
        else { Assert.DebugFalse(); }
      }
    }

    public override void onFocusedClick(View focusView)
    {
      __focusedClicked = true;
    }

  }
}
