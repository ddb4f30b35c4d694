/*
 * Codes the play modes: none, once, repeat and stop, numbered zero to three.
 */
using System;

namespace Enum
{
   public enum PlayMode
    {
        None = 0,
        OneTime = 1,
        Repeat = 2,
        Stop = 3
    }
}
