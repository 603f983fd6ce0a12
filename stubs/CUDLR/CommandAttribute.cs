// Stand-in for the CUDLR remote console's CommandAttribute: src only keeps it in a queued command.
using System;

namespace CUDLR
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
    }
}
