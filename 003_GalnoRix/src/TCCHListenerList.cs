using System.Collections;
using System.Collections.Generic;

namespace GalnoRix
{
    /// <summary>Listeners, told in the order they were added; the name helps tracing.</summary>
    public class TCCHListenerList<T> : IEnumerable<T>
    {
        private readonly List<T> FListeners = new List<T>();

        public TCCHListenerList() : this("")
        {
        }

        public TCCHListenerList(string aName)
        {
            Name = aName;
        }

        public string Name { get; }

        public int Count => FListeners.Count;

        public void Add(T aListener)
        {
            if (!FListeners.Contains(aListener)) FListeners.Add(aListener);
        }

        public void Remove(object aListener)
        {
            if (aListener is T listener) FListeners.Remove(listener);
        }

        /// <summary>Walks a copy, so a listener may add or remove listeners while told.</summary>
        public IEnumerator<T> GetEnumerator()
        {
            return new List<T>(FListeners).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
