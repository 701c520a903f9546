// What the XAML build generates for App.xaml.
namespace FXFront {
    public partial class App { void InitializeComponent() { Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(App)); } }
}
