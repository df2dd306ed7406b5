/*
 * Contract for an asynchronous handler that works on a named-pipe client stream.
 */
using System.IO.Pipes;

namespace Zalbelia.Utils;

public interface INamedPipeClientHandler
{
    Task Run(NamedPipeClientStream pipe);
}
