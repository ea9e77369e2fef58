/*
 * Exception type that carries only a message, handed unchanged to System.Exception.
 */
using System;

namespace Zaldalin.Solsavan.DataGridPlayList
{
    public class DataGridPlaylistException : System.Exception
    {
        public DataGridPlaylistException(string message)
            : base(message)
        {
        }
    }
}
