/*
 * Lists the value kinds a capability attribute may hold, coded zero through three.
 */
using System;

namespace Contract.Enum
{
   public enum CapabilityAttributeType
    {
        Integer = 0,
        Double = 1,
        String = 2,
        Bool = 3
    }
}
