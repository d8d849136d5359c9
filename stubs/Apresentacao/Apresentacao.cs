// Stand-in for the terminal's presentation framework (Solribex.Presentation): screen models,
// presenters, factories, the navigation stack, message dialogs and commands that the views bind to.
// The terminal's real views are not part of this repository; this keeps the models runnable.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Presentation.View.UseCase
{
    /// <summary>Screen model: Run starts it with its input, Finish ends it with its output.</summary>
    public abstract class PresentationModelBase<TIn, TOut> : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; protected set; }

        public Task Run(TIn input) => OnRunStarting(input);

        public Task Finish(TOut output) => OnRunFinishing();

        protected virtual Task OnRunStarting(TIn input) => Task.CompletedTask;

        protected virtual Task OnRunFinishing() => Task.CompletedTask;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Solribex.Presentation.View
{
    /// <summary>Holds the screen model that a view shows.</summary>
    public class PresenterBase<TModel, TIn, TOut> where TModel : PresentationModelBase<TIn, TOut>
    {
        public PresenterBase(TModel model) => Model = model;

        public TModel Model { get; }
    }

    /// <summary>Creates a T from the container each time Create is called.</summary>
    public class Factory<T>
    {
        private readonly IServiceProvider provider;

        public Factory(IServiceProvider provider) => this.provider = provider;

        public T Create() => provider.GetRequiredService<T>();
    }

    /// <summary>The stack of screens: a push runs the model with its input and stacks it.</summary>
    public class NavigationController
    {
        private readonly List<object> stack = new();

        /// <summary>The models on the stack, bottom first.</summary>
        public IReadOnlyList<object> Stack => stack;

        public Task PushAsync<TModel, TOut>(PresenterBase<TModel, Void, TOut> presenter)
            where TModel : PresentationModelBase<Void, TOut> => PushAsync(presenter, Void.Value);

        public Task PushAsync<TModel, TIn, TOut>(PresenterBase<TModel, TIn, TOut> presenter, TIn input)
            where TModel : PresentationModelBase<TIn, TOut>
        {
            stack.Add(presenter.Model);
            return presenter.Model.Run(input);
        }

        /// <summary>Removes the topmost occurrence of the model.</summary>
        public Task PopAsync(object model)
        {
            var indice = stack.LastIndexOf(model);
            if (indice >= 0) stack.RemoveAt(indice);
            return Task.CompletedTask;
        }
    }

    public enum EventLevel { Information, Error, Critical }

    public enum MessageDialogResult { Ok }

    public sealed record MessageDialogMessage(string Text, string Title, EventLevel Level);

    /// <summary>Shows messages on the console and keeps the last one shown.</summary>
    public class MessageDialog
    {
        public MessageDialogMessage LastMessage { get; private set; }

        public Task<MessageDialogResult> ShowAsync(object message, string title, EventLevel level,
            MessageDialogResult buttons = MessageDialogResult.Ok)
        {
            LastMessage = new MessageDialogMessage(message?.ToString(), title, level);
            Console.WriteLine($"[{level}] {title}: {message}");
            return Task.FromResult(buttons);
        }
    }

    public enum SynchronizationBehavior { Default, ComplexComputation, Ignore, Discard, Render }

    /// <summary>A command over an action or a task; Ignore and Discard drop a press while one runs.</summary>
    public class SynchronizedCommand : ICommand
    {
        private readonly Func<Task> acao;
        private readonly SynchronizationBehavior comportamento;
        private bool executando;

        public SynchronizedCommand(Action acao, SynchronizationBehavior comportamento = SynchronizationBehavior.Default,
            bool assincrono = false)
            : this(() => { acao(); return Task.CompletedTask; }, comportamento, assincrono) { }

        public SynchronizedCommand(Func<Task> acao, SynchronizationBehavior comportamento = SynchronizationBehavior.Default,
            bool assincrono = false)
        {
            this.acao = acao;
            this.comportamento = comportamento;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) =>
            !executando || comportamento is not (SynchronizationBehavior.Ignore or SynchronizationBehavior.Discard);

        public void Execute(object parameter) => _ = ExecuteAsync();

        /// <summary>Runs the command and completes when its task does.</summary>
        public async Task ExecuteAsync()
        {
            if (!CanExecute(null)) return;
            executando = true;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            try { await acao(); }
            finally
            {
                executando = false;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public static class SynchronizationExtensions
    {
        /// <summary>Continues on the captured synchronization context.</summary>
        public static ConfiguredTaskAwaitable WithSync(this Task task) => task.ConfigureAwait(true);

        public static ConfiguredTaskAwaitable<T> WithSync<T>(this Task<T> task) => task.ConfigureAwait(true);

        /// <summary>Continues on any thread.</summary>
        public static ConfiguredTaskAwaitable NoSync(this Task task) => task.ConfigureAwait(false);

        public static ConfiguredTaskAwaitable<T> NoSync<T>(this Task<T> task) => task.ConfigureAwait(false);
    }
}
