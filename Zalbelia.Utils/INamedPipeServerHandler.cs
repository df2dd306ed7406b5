/*
 * Contract for an asynchronous handler that is given a Guid and a named-pipe server stream.
 */
using System.IO.Pipes;

namespace Zalbelia.Utils;

public interface INamedPipeServerHandler
{
    Task Run(Guid id, NamedPipeServerStream pipe);
}
