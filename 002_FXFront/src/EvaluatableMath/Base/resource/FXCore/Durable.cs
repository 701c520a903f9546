/*
 * Contract for objects that report a duration as a double.
 */
namespace FXCore
{
    public interface Durable
    {
        double getDuration { get; }
    }
}
