/*
 * Stand-in for Windows' kernel32 (kernel32.dll), built into libkernel32.so: only
 * SetThreadExecutionState, which keeps each thread's execution state as Windows does.
 */
#include <stdint.h>

#define ES_CONTINUOUS 0x80000000u

static __thread uint32_t execution_state = ES_CONTINUOUS;

/* Flags with ES_CONTINUOUS stay until the next such call; without it only the idle timers are
 * reset and the state is left as it was. Returns the previous state. */
uint32_t SetThreadExecutionState(uint32_t flags)
{
    uint32_t previous = execution_state;

    if (flags & ES_CONTINUOUS)
        execution_state = flags;
    return previous;
}
