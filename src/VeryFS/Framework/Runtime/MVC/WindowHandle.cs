using System;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>A popup shown by its type (<see cref="VeryFacade.ShowWindow{T}"/>): its view name, its result, and a call when it has gone.</summary>
    public abstract class WindowHandle
    {
        private Action _onDispose;
        private readonly FSTaskCompletionSource<int> _result = new FSTaskCompletionSource<int>();

        /// <summary>The popup's view name ("Resource.Package").</summary>
        public abstract string ViewName { get; }

        /// <summary>True once the popup has gone.</summary>
        public bool IsDisposed { get; private set; }

        /// <summary>The popup's result when it hid (-1 when it could not be opened).</summary>
        public int Result { get; private set; }

        /// <summary>Completes with the popup's result when it has gone.</summary>
        public FSTask<int> ResultTask
        {
            get { return _result.Task; }
        }

        /// <summary>Calls <paramref name="onDispose"/> when the popup has gone (at once if it has).</summary>
        public void SetOnDispose(Action onDispose)
        {
            if (IsDisposed)
            {
                onDispose?.Invoke();
                return;
            }
            _onDispose = onDispose;
        }

        internal async void Open(VeryFacade facade, object[] args)
        {
            Result = await facade.ShowWindowAsync(ViewName, args != null && args.Length > 0 ? args : null, true);
            IsDisposed = true;
            Action onDispose = _onDispose;
            _onDispose = null;
            onDispose?.Invoke();
            _result.TrySetResult(Result);
        }
    }
}
