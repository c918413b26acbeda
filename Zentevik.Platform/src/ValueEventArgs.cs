/*
 * Three event argument types, each carrying a single value: a string, a bool or an int. The value
 * is set in the constructor and is read-only afterwards.
 */
using System;

namespace Zentevik.Platform
{
    public class StringEventArgs : EventArgs
    {
        public StringEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class BoolEventArgs : EventArgs
    {
        public BoolEventArgs(bool isSet)
        {
            IsSet = isSet;
        }

        public bool IsSet { get; }
    }

    public class IntEventArgs : EventArgs
    {
        public IntEventArgs(int integer)
        {
            Integer = integer;
        }

        public int Integer { get; }
    }
}
