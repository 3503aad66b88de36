/* Stand-in for kernel32's SetThreadExecutionState (Windows power management), which Program.Main
 * calls to keep the system awake. Mono looks kernel32.dll entries up in its own process, so the
 * start command preloads this library with LD_PRELOAD. Like the real call it keeps the thread's
 * state while ES_CONTINUOUS is given and returns the state before the call. */
#include <stdint.h>

#define ES_CONTINUOUS 0x80000000u

static __thread uint32_t state = ES_CONTINUOUS;

uint32_t SetThreadExecutionState(uint32_t flags)
{
    uint32_t previous = state;
    if (flags & ES_CONTINUOUS)
        state = flags;
    return previous;
}
