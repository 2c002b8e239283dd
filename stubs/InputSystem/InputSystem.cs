// Stand-in for the Input System's static InputSystem class: the any-button-press observable.
using System;

namespace UnityEngine.InputSystem
{
    /// <summary>System-wide input events: onAnyButtonPress fires at the start of a frame for each button pressed since the last.</summary>
    public static class InputSystem
    {
        public static IObservable<InputControl> onAnyButtonPress { get; } = new AnyButtonPress();

        /// <summary>Adds observers to the host's list; disposing the subscription removes them.</summary>
        sealed class AnyButtonPress : IObservable<InputControl>
        {
            public IDisposable Subscribe(IObserver<InputControl> observer)
            {
                InputHost.anyButtonObservers.Add(observer);
                return new Subscription(() => InputHost.anyButtonObservers.Remove(observer));
            }
        }

        /// <summary>Runs an action once, on Dispose.</summary>
        sealed class Subscription : IDisposable
        {
            Action dispose;

            public Subscription(Action onDispose) => dispose = onDispose;

            public void Dispose()
            {
                dispose?.Invoke();
                dispose = null;
            }
        }
    }

    /// <summary>Extensions for the Input System's observables.</summary>
    public static class InputObservableExtensions
    {
        public static IDisposable Call<TValue>(this IObservable<TValue> source, Action<TValue> action) =>
            source.Subscribe(new CallObserver<TValue>(action));

        /// <summary>An observer that passes each value to an action.</summary>
        sealed class CallObserver<TValue> : IObserver<TValue>
        {
            readonly Action<TValue> action;

            public CallObserver(Action<TValue> onNext) => action = onNext;

            public void OnNext(TValue value) => action(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
