/*
 * Declares GetMessagesBuffer, a delegate type that any method taking no arguments and returning
 * void can fill.
 */
namespace Evrivik.RCTM.Utils
{
    public delegate void GetMessagesBuffer();
}
