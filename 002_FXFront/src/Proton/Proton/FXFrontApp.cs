using Xamarin.Forms;

namespace FXFront {
    public partial class App : Application {
        public App() {
            InitializeComponent();

            // The root page is wrapped in a NavigationPage so that later pages can be pushed onto
            // its navigation stack.
            MainPage = new NavigationPage(new MainDocumentPage());

        }

        protected override void OnStart() {
            // Handle when your app starts
        }

        protected override void OnSleep() {
            // Handle when your app sleeps
        }

        protected override void OnResume() {
            // Handle when your app resumes
        }
    }
}
