/*
 * Two plain exception types, each built from a message string alone.
 */
namespace Zalbelia.DataStructure;

public class UnknownStateException(string msg) : Exception(msg);

public class UnknownTypeException(string message) : Exception(message);
