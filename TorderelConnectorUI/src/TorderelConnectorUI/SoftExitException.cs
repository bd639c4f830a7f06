using System;

namespace TorderelConnectorUI
{
    /// <summary>
    /// A deliberate stop after the user has been told (not licensed, configuration shown); OnStartup
    /// logs it as a normal end.
    /// </summary>
    public class SoftExitException : Exception
    {
    }
}
