using Xamarin.Forms;

namespace FXCore {
}
