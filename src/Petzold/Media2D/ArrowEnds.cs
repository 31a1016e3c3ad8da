/*
 * Flag values for arrow ends, where Both equals Start combined with End.
 */
using System;

namespace Petzold.Media2D {
    [Flags]
    public enum ArrowEnds {
        None = 0,
        Start = 1,
        End = 2,
        Both = 3,
    }
}
