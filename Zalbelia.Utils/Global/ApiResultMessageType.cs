namespace Zalbelia.Utils.Global;

/// <summary>
/// Message result types that should accompany every API result
/// </summary>
public enum ApiResultMessageType
{
  /// <summary>
  /// Error type, signifies that an error occurred and the request was not able to complete successfully
  /// </summary>
  Error,
  /// <summary>
  /// Success type, signifies that there was no error and the request satisfied all criteria
  /// </summary>
  Success,
  /// <summary>
  /// Warning type, signifies that there was no error, but something odd occurred during the request
  /// that it might not have been as expected. That being said no error occurred.
  /// </summary>
  Warning,
  /// <summary>
  /// Other type, used by implementers for other meanings, should be clearly defined
  /// </summary>
  Other,
  /// <summary>
  /// Information type, is a more neutral piece that typically only adds additional information to the request, but this is ok
  /// and expected
  /// </summary>
  Information,
  /// <summary>
  /// Inquiry type is the most nuetral and is just a statement or question typically, even asking for a confirmation to proceed.
  /// </summary>
  Inquiry,
  /// <summary>
  /// ErrorOccurred type, an error was met and reported while the request still completed; read like a warning
  /// </summary>
  ErrorOccurred
}
