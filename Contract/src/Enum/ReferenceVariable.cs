/*
 * Selects the reference variable: none, speed or demand speed, coded zero to two.
 */
using System;

namespace Enum
{
   public enum ReferenceVariable
    {
        None = 0,
        Speed = 1,
        DemandSpeed = 2
    }
}
