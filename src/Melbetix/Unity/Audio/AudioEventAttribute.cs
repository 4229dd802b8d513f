using System;

namespace Melbetix.Unity.Audio
{
    // Marks a string field as the name of an audio event (picked from the sound bank in the editor).
    [AttributeUsage(AttributeTargets.Field)]
    public class AudioEventAttribute : Attribute
    {
    }
}
