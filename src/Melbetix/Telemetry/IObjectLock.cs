// Anything that can hold an object locked; ObjectLock combines several.
namespace Melbetix.Telemetry
{
    public interface IObjectLock
    {
        /// <summary>
        /// True while this lock holds the object.
        /// </summary>
        bool IsLocked { get; }
    }
}
