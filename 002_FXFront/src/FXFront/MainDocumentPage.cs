/*
 * Builds the top-level table of contents. The main document's chapters become grouped ListView
 * sections with custom header and row cells, and tapping a row pushes a SectionPage for that
 * section. The constructor also logs the user's solved problem count, requests a screen
 * orientation through Platform and adds a toolbar button that opens the problem editor.
 * OnAppearing recolours the navigation bar each time the page is shown.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace FXFront
{
    using FXCore;
    using ListView = Xamarin.Forms.ListView;
	using CSExtension;

	public class MainDocumentPage : ContentPage
    {
		readonly ListView listView;
		readonly MainDocument mainDocument = DocManager.mainDocument;

		public MainDocumentPage()
		{
			Title = Product.data.info.titleForDialog;
			listView = new ListView
			{
				IsGroupingEnabled = true,
				GroupDisplayBinding = new Binding("title"),

				GroupHeaderTemplate = new DataTemplate(typeof(ChapterCell)),

				ItemTemplate = new DataTemplate(typeof(SectionCell))
				{
					Bindings = { { TextCell.TextProperty, new Binding("title") } }
				},

				HasUnevenRows = true
			};
			// Each DocChapter is wrapped in a Chapter list, so the grouped ListView reads a
			// group's title and its DocSection rows from the same object.
			listView.ItemsSource = this.mainDocument.chapters.Map<DocChapter, Chapter>(ch => new Chapter(ch));

			listView.ItemTapped += (sender, e) =>
			{
				DocSection docSection;
				// The handler reads SelectedItem, not e.Item. If the selection is not a
				// DocSection, or the section yields no Section, only a debug assertion fires and
				// no page is pushed.
				if ((docSection = ((ListView)sender).SelectedItem as DocSection) != null)
				{
					Console.WriteLine("Tapped section " + docSection.title);
					Section section;
					if ((section = docSection.getSection()) != null)
					{
						this.Navigation.PushAsync(new SectionPage(section), true);
					}
					else
					{
						Assert.DebugFalse();
					}
				}
				else
				{
					Assert.DebugFalse();
				}
			};

			Content = listView;

			int count = UserAccount.accountManager.solvedProblemCount;
			Console.WriteLine ("Problem count: {0}", count);

			Platform.setScreenOrientation (true);

			string fileName = (Platform.isAndroid) ? "ic_keyboard_white_36dp.png" : "ic_create_white.png";

			ToolbarItems.Add (new ToolbarItem ("Edit", fileName, async () => await ProblemEditPage.openProblemEditor(this, null)));
		}
			
		protected override void OnAppearing()
		{
			// The bar colours are set after the base call. The cast means the app's MainPage must
			// be a NavigationPage, otherwise this throws.
			base.OnAppearing();
			((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Utility.xfColor (StyleSpec.Color.themeColor);
			((NavigationPage)Application.Current.MainPage).BarTextColor = Xamarin.Forms.Color.White;
		}

		/** 章 */
		public class Chapter : List<DocSection>
		{
			/** 見出し */
			public string title { get; private set; }

			/** コンストラクタ */
			public Chapter(DocChapter chapter)
			{
				// Sections are copied into the list when the Chapter is built, so later changes to
				// chapter.sections do not show up here.
				this.title = chapter.title;
				foreach (DocSection section in chapter.sections)
				{
					this.Add(section);
				}
			}
		}

		public class ChapterCell : ViewCell
		{
			/** コンストラクタ */
			public ChapterCell()
			{
				this.Height = 32;
				// Headers are disabled so they cannot be selected; only SectionCell rows are
				// enabled.
				this.IsEnabled = false;
				Label label = new Label { FontSize = 16, TextColor = Xamarin.Forms.Color.White, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.CenterAndExpand };
				label.SetBinding(Label.TextProperty, "title");
				StackLayout view = new StackLayout {
					HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 32, BackgroundColor = Utility.xfColor(StyleSpec.Color.themeColor),
					Padding = new Thickness(24, 0, 0, 0),
					Orientation = StackOrientation.Horizontal,
					Children = { label }
				};
				this.View = view;
			}
		}

		public class SectionCell : ViewCell
		{
			/** コンストラクタ */
			public SectionCell()
			{
				this.Height = 44;
				this.IsEnabled = true;
				Label label = new Label { FontSize = 18, TextColor = Xamarin.Forms.Color.Black, VerticalOptions = LayoutOptions.CenterAndExpand };
				label.SetBinding(Label.TextProperty, "title");
				StackLayout view = new StackLayout()
				{
					HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 44, BackgroundColor = Xamarin.Forms.Color.White,
					Padding = new Thickness(24, 0, 0, 0),
					Orientation = StackOrientation.Horizontal,
					Children = { label }
				};
				this.View = view;
			}
		}
    }
}
