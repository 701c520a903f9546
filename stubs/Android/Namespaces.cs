// Stand-in for Mono.Android: namespaces that FXFront's Android files import but take nothing from.
// A namespace exists for the compiler only when it holds a type, so each holds an empty one.
namespace Android.Widget { static class Namespace { } }
namespace Android.Net { static class Namespace { } }
namespace Android.Text { static class Namespace { } }
namespace Android.Runtime { static class Namespace { } }
namespace Android.Hardware { static class Namespace { } }
