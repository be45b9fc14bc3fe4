/*
 * Flags enum of time units with one bit each, Decade 0x1 to Microsecond 0x400, so units combine
 * with OR; Root is zero and sets no bit. None is Root's other name; Millennium, Undefined and
 * Error lie above every unit bit (Millennium starts a search for the smallest unit).
 */
using System;

namespace ComponentArt.Win.DataVisualization.Common
{
    [Flags]
    public enum TimeUnit
    {
        Root = 0x00000,
        None = Root,
        Decade = 0x00001,
        Year = 0x00002,
        Quarter = 0x00004,
        Month = 0x00008,
        Week = 0x00010,
        Day = 0x00020,
        Hour = 0x00040,
        Minute = 0x00080,
        Second = 0x00100,
        Millisecond = 0x00200,
        Microsecond = 0x00400,
        Millennium = 0x00800,
        Undefined = 0x01000,
        Error = 0x02000
    }
}
