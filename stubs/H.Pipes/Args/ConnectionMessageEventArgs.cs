// Stand-in for the H.Pipes package (not served here): only what this program calls.
namespace H.Pipes.Args;

public class ConnectionMessageEventArgs<T>(T message) : EventArgs
{
    public T Message { get; } = message;
}
