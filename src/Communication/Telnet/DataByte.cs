namespace Evdenia.Communication.Telnet;

/// <summary>
/// Telnet command bytes read outside the telnet parser.
/// </summary>
internal static class DataByte
{
    /// <summary>
    /// Interpret As Command: starts every telnet command.
    /// </summary>
    public const byte IAC = 255;
}
