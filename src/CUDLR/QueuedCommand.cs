/*
 * Pairs a command attribute with its argument strings, held by value as a struct.
 */
namespace CUDLR
{
    internal struct QueuedCommand
    {
        public CommandAttribute command;
        public string[] args;
    }
}
