/*
 * Exception thrown when logon finds no server, with or without a message.
 */
using System;

namespace GalnoRix
{
    public class ENetworkServerNotFoundException : Exception
    {
        public ENetworkServerNotFoundException() : base() { }

        public ENetworkServerNotFoundException(String message) : base(message) { }
    }
}
