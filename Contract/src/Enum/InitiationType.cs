/*
 * Codes the initiation kinds: none, two speed-threshold directions, and non-zero speed.
 */
using System;

namespace Enum
{
   public enum InitiationType
    {
        None = 0,
        SpeedThresholdIncreasing = 1,
        SpeedThresholdDecreasing = 2,
        SpeedNonZero = 3
    }
}
