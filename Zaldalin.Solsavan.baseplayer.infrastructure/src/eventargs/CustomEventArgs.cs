/*
 * Event arguments that carry one read-only value of any type, set once in the constructor.
 */
using System;

namespace Zaldalin.Solsavan.baseplayer.infrastructure.eventargs
{
    public class CustomEventArgs<T> : EventArgs
    {
        private readonly T m_value;

        public CustomEventArgs(T value)
        {
            this.m_value = value;
        }

        public T Value
        {
            get { return this.m_value; }
        }
    }
}
