// Stand-in for the platform's in-process message bus (Solribex.Framework.Aplicacao.Messaging): a
// command or query goes to the one handler registered for its type, events go to every handler.
namespace Solribex.Framework.Aplicacao.Messaging;

/// <summary>A message whose handler answers with a TResposta.</summary>
public interface IComando<TResposta> { }

public class Bus
{
    private readonly Dictionary<Type, Func<object, CancellationToken, Task<object>>> handlers = new();
    private readonly Dictionary<Type, List<Func<object, CancellationToken, Task>>> eventHandlers = new();

    /// <summary>Registers the handler for TMensagem, replacing any earlier one.</summary>
    public void RegisterHandler<TMensagem, TResposta>(Func<TMensagem, CancellationToken, Task<TResposta>> handler) =>
        handlers[typeof(TMensagem)] = async (message, token) => await handler((TMensagem)message, token);

    public IDisposable RegisterEventHandler<TEvento>(Func<TEvento, CancellationToken, Task> handler)
    {
        Func<object, CancellationToken, Task> entry = (evento, token) => handler((TEvento)evento, token);
        if (!eventHandlers.TryGetValue(typeof(TEvento), out var list)) eventHandlers[typeof(TEvento)] = list = new();
        list.Add(entry);
        return new Registration(() => list.Remove(entry));
    }

    public async Task<TResposta> Send<TResposta>(IComando<TResposta> comando, CancellationToken cancellationToken = default) =>
        (TResposta)await Dispatch(comando, cancellationToken);

    /// <summary>Sends a message and wraps the answer; any answer other than the default one is invalid.</summary>
    public async Task<PublishResult<TResposta>> Publish<TMensagem, TResposta>(TMensagem mensagem,
        CancellationToken cancellationToken = default) =>
        new((TResposta)await Dispatch(mensagem, cancellationToken));

    /// <summary>Hands the event to every handler registered for its type.</summary>
    public async Task Publish<TEvento>(TEvento evento, CancellationToken cancellationToken = default)
    {
        if (!eventHandlers.TryGetValue(typeof(TEvento), out var list)) return;
        foreach (var handler in list.ToArray()) await handler(evento, cancellationToken);
    }

    private Task<object> Dispatch(object message, CancellationToken cancellationToken) =>
        handlers.TryGetValue(message.GetType(), out var handler)
            ? handler(message, cancellationToken)
            : throw new InvalidOperationException($"No handler for {message.GetType().Name}");

    private sealed class Registration(Action remove) : IDisposable
    {
        public void Dispose() => remove();
    }
}

/// <summary>The answer to a published message.</summary>
public sealed class PublishResult<T>(T value)
{
    public T Value { get; } = value;

    public bool Invalid => !EqualityComparer<T>.Default.Equals(Value, default);

    public override string ToString() => Value?.ToString();
}

/// <summary>Either a value or an error.</summary>
public readonly struct Result<TValue, TError>
{
    private readonly bool success;
    private readonly TValue value;
    private readonly TError error;

    private Result(bool success, TValue value, TError error)
    {
        this.success = success;
        this.value = value;
        this.error = error;
    }

    public static Result<TValue, TError> Success(TValue value) => new(true, value, default);

    public static Result<TValue, TError> Failure(TError error) => new(false, default, error);

    public bool TryGetValue(out TValue value, out TError error)
    {
        value = this.value;
        error = this.error;
        return success;
    }
}

/// <summary>Disposes every registration it holds at once.</summary>
public sealed class DisposableContainer(params IDisposable[] items) : IDisposable
{
    public void Dispose()
    {
        foreach (var item in items) item.Dispose();
    }
}
